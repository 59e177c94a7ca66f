using System;
using Poderosa;
using Poderosa.Commands;
using Poderosa.Forms;
using Poderosa.Plugins;
using Poderosa.Sessions;
using Velnonex.Chart;
using Velnonex.Forms;
using Velnonex.Environment;
using Velnonex.Values;
using Poderosa.Util;

namespace Velnonex.GradientChart {
    [PluginInfo(ID = "jp.co.dravavan.tactico.gradientchart", Version = "1.0.0", Author = "Example Works", Dependencies = "jp.co.dravavan.tactico.chart")]
    class GradientChartPlugin : PluginBase, IVelnonexSessionFactory, IAdaptable {
        public const string PLUGIN_ID = "jp.co.dravavan.tactico.gradientchart";

        private static GradientChartPlugin _instance;

        private IPoderosaCommand _openSessionDaily;
        private IPoderosaCommand _openSessionHourly;

        private GradientChartPreference _preferences;

        public override void InitializePlugin(IPoderosaWorld poderosa) {
            base.InitializePlugin(poderosa);
            _instance = this;
#if !FXF
			_openSessionDaily = new OpenSessionCommand(Quote.QuoteUnit.Daily);
            _openSessionHourly = new OpenSessionCommand(Quote.QuoteUnit.Hourly);
            PoderosaMenuGroupImpl menu_table = new PoderosaMenuGroupImpl(new IPoderosaMenu[] { new PoderosaMenuItemImpl(_openSessionDaily, "階調型 日足チャート"),
                                                                                               new PoderosaMenuItemImpl(_openSessionHourly, "階調型 時間足チャート") }, true);
            poderosa.PluginManager.FindExtensionPoint(VelnonexPlugin.EPID_TOOLBAR_TABLE).RegisterExtension(menu_table);
#endif

            _preferences = new GradientChartPreference();
            ICoreServices cs = (ICoreServices)poderosa.GetAdapter(typeof(ICoreServices));
            cs.PreferenceExtensionPoint.RegisterExtension(_preferences);

            VelnonexPlugin.Instance.SessionFactoryPoint.RegisterExtension(this);
        }
        public static GradientChartPlugin Instance {
            get {
                return _instance;
            }
        }
        public GradientChartPreference Preferences {
            get {
                return _preferences;
            }
        }
        //IVelnonexSessionFactoryの実装
        public string SessionClassName {
            get {
                return typeof(GradientChartSession).FullName;
            }
        }
        public VelnonexSessionBase CreateSession(string arg) {
            Quote.QuoteUnit unit = arg == "Hourly" ? Quote.QuoteUnit.Hourly : Quote.QuoteUnit.Daily;
            return new GradientChartSession(unit);
        }

        private class OpenSessionCommand : PoderosaCommandImpl {
            private Quote.QuoteUnit _unit;
            public OpenSessionCommand(Quote.QuoteUnit unit) {
                _unit = unit;
            }
            public override CommandResult InternalExecute(ICommandTarget target, params IAdaptable[] args) {
                IPoderosaMainWindow win = (IPoderosaMainWindow)target.GetAdapter(typeof(IPoderosaMainWindow));
                if (win == null)
                    win = VelnonexPlugin.Instance.ActivePoderosaWindow;
                ISessionManager sm = VelnonexPlugin.Instance.SessionManager;
                foreach (ISession s in sm.AllSessions) {
                    GradientChartSession gs = s as GradientChartSession;
                    if (gs != null && _unit == gs.QuoteUnit) {
                        sm.ActivateDocument(gs.IPoderosaDocument, ActivateReason.UserOperation);
                        return CommandResult.Succeeded;
                    }
                }


                GradientChartSession session = new GradientChartSession(_unit);
                sm.StartNewSession(session, win.ViewManager.GetCandidateViewForNewDocument());
                sm.ActivateDocument(session.IPoderosaDocument, ActivateReason.UserOperation);
                return CommandResult.Succeeded;
            }
        }

    }
}
