/*
 * Plugin entry point that connects this edition to the host. InitializePlugin records the instance
 * statically and registers the startup checker, the index-file boot procedure, the daily data
 * provider, the edition info, the preferences and the download command at their extension points.
 * It then loads the application icon. Other classes reach the data directory, preferences, core
 * services and the reload command through Instance, so they depend on InitializePlugin having run
 * first.
 */
using System;
using System.Drawing;
using System.Resources;
using Poderosa.Commands;
using Poderosa.Forms;
using Poderosa.Plugins;
using Poderosa.Preferences;
using Velnonex.Environment;
using System.Windows.Forms;
using Velnonex;

namespace Velnonex.Personal {
    /// <summary>
    /// The dependency and PLUGIN_ID declared here are read by the plugin manager.
    /// </summary>
    [Poderosa.Plugins.PluginInfo(Dependencies = "jp.co.dravavan.tactico.screening", Author = "Sample Developers", Version = "1.0", ID = PLUGIN_ID)]
    internal class PersonalPlugin : PluginBase, IVelnonexEditionSpecificInfo {

        public const string PLUGIN_ID = "welvotro.cyritia";

        private static PersonalPlugin _instance;
        private IVelnonexEnvironment _velnonexEnv;
        private IndexFile _indexFile;
        private Icon _appIcon;
        private ICoreServices _coreServices;
        private PersonalPreferences _preferences;
        private OmegaChartStyleDailyDataProvider _dailyDataProvider;

        public override void InitializePlugin(IPoderosaWorld poderosa) {
            base.InitializePlugin(poderosa);
            // Set before anything is registered, because the registered objects reach back through
            // PersonalPlugin.Instance.
            _instance = this;
            _coreServices = (ICoreServices)poderosa.GetAdapter(typeof(ICoreServices));
            
            IPluginManager mgr = poderosa.PluginManager;

            mgr.FindExtensionPoint("org.poderosa.core.window.mainWindowEventHandler").RegisterExtension(new InitialDataChecker());
            
            _indexFile = new IndexFile();
            mgr.FindExtensionPoint("jp.co.dravavan.tactico.bootProcedure").RegisterExtension(_indexFile);

            // IndexFile's background load reads VelnonexEnvironment.DataHomeDir through Instance,
            // so this must be set before that boot procedure runs.
            _velnonexEnv = (IVelnonexEnvironment)poderosa.PluginManager.FindPlugin("jp.co.dravavan.tactico", typeof(IVelnonexEnvironment));
            _dailyDataProvider = new OmegaChartStyleDailyDataProvider();
            mgr.FindExtensionPoint("jp.co.dravavan.tactico.dailyDataProvider").RegisterExtension(_dailyDataProvider);

            mgr.FindExtensionPoint("jp.co.dravavan.tactico.editionSpecificInfo").RegisterExtension(this);

            _preferences = new PersonalPreferences();
            _coreServices.PreferenceExtensionPoint.RegisterExtension(_preferences);

            DataManagementCommands.Init();
            _coreServices.CommandManager.Register(DataManagementCommands.DownloadDailyDataCommand);

            ResourceManager res = new ResourceManager("Velnonex.Personal.Images", typeof(PersonalPlugin).Assembly);
            // The same icon is exposed as AppIcon and set as the window manager's default form
            // icon.
            _appIcon = (Icon)res.GetObject("icon16");

            WindowManagerConstants.DEFAULT_FORM_ICON = _appIcon;
        }

        public static PersonalPlugin Instance {
            get {
                return _instance;
            }
        }

        public ICoreServices CoreServices {
            get {
                return _coreServices;
            }
        }

        public PersonalPreferences Preferences {
            get {
                return _preferences;
            }
        }

        public Icon AppIcon {
            get {
                return _appIcon;
            }
        }

        public IndexFile IndexFile {
            get {
                return _indexFile;
            }
        }

        public IVelnonexEnvironment VelnonexEnvironment {
            get {
                return _velnonexEnv;
            }
        }

        /// <summary>
        /// Looks up the reload command by its ID and executes it with a null target; InitDataDialog
        /// calls this after unzipping new data.
        /// </summary>
        public void ExecReloadDailyDataCommand() {
            IGeneralCommand c = _coreServices.CommandManager.Find("cyritia.chart.reloadDailyDataBasedSessions");
            _coreServices.CommandManager.Execute(c, null);
        }

        /// <summary>
        /// Shows the about box modally, owned by parent.
        /// </summary>
        public void ShowAboutBox(Form parent) {
            AboutBox abox = new AboutBox();
            abox.ShowDialog(parent);
        }

    }

}
