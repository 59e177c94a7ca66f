/*
 * Plugin entry point for screening and auto-trading validation. InitializePlugin stores a static
 * singleton, builds the dialog commands, registers preferences and an option panel, adds
 * edition-dependent items to the tool menu, and prepares the shared daily data cache that the
 * screening executor reads through Instance. The command handlers open modal dialogs. The
 * auto-trading handlers delegate to an IAutoTradingFeature, which another component supplies later
 * through RegisterAutoTrading. TerminatePlugin clears the cache.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Poderosa;
using Poderosa.Commands;
using Poderosa.Plugins;
using Poderosa.Forms;
using Velnonex.Environment;

namespace Velnonex.Screening {
    #region プラグイン
    /// <summary>
    /// スクリーニングのメインプラグインクラス
    /// </summary>
    [PluginInfo(
        ID="jp.co.dravavan.tactico.screening", 
        Version="1.0.0",
        Author="Dravavan Technology, Inc.",
        Dependencies="jp.co.dravavan.tactico;jp.co.dravavan.tactico.chart"
    )]
    public class ScreeningPlugin: Poderosa.Plugins.PluginBase, IScreeningPlugin {

        /// <summary>
        /// プラグインIDの定義
        /// </summary>
        public const string PLUGIN_ID = "jp.co.dravavan.tactico.screening";

        //
        // シングルトン
        //
        private static ScreeningPlugin _instance;

        //
        // Poderosa関連
        //
        private Poderosa.Commands.IGeneralCommand _createScreeningDataCommand;
        /// <summary>
        /// Each command field is exposed by a property or bound to a menu item, so it must be set
        /// before any of those is used.
        /// </summary>
        private Poderosa.Commands.IGeneralCommand _openScreeningDialogCommand;
        private Poderosa.Commands.IGeneralCommand _openAutoTradingDialogCommand;
        private Poderosa.Commands.IGeneralCommand _openJaldelioAutoTradingDialogCommand;
        private Poderosa.Commands.IGeneralCommand _openAutoTradingPilotDialogCommand;
        private Poderosa.Commands.IGeneralCommand _openStrategyEditorDialogCommand;
        /// <summary>
        /// Kept so the CommandManager property can reach the host's command manager after
        /// initialization.
        /// </summary>
        private ICoreServices _coreServices;
        private ScreeningPreferences _preferences;
        /// <summary>
        /// Shared cache handed out by DailyDataCache; it is cleared both on termination and before
        /// the screening database is rebuilt.
        /// </summary>
        private RecentDailyDataCache _dataCache;
        //自動売買を実装できているかどうか
        private IAutoTradingFeature _autoTradingFeature;

        /// <summary>
        /// The DailyDataBasePath and VelnonexEnv properties depend on this being found during
        /// initialization.
        /// </summary>
        private IVelnonexEnvironment _velnonexEnv;

        /// <summary>
        /// 起動時に行う処理
        /// </summary>
        /// <param name="poderosa"></param>
        public override void InitializePlugin(IPoderosaWorld poderosa) {
            base.InitializePlugin(poderosa);
            // Set right after base initialization so Instance is available to everything created
            // afterwards.
            _instance = this;

            Poderosa.Plugins.ICoreServices cs = (Poderosa.Plugins.ICoreServices)poderosa.GetAdapter(typeof(Poderosa.Plugins.ICoreServices));
            _coreServices = cs;

            //コマンドの登録
            _velnonexEnv = (IVelnonexEnvironment)poderosa.PluginManager.FindPlugin("jp.co.dravavan.tactico", typeof(IVelnonexEnvironment));
            // Every command built below is placed in the Dialogs category.
            ICommandCategory cc = cs.CommandManager.CommandCategories.Dialogs;
            // Each command ties an ID and caption to one of the handler methods below.
            _openScreeningDialogCommand = new GeneralCommandImpl("tactico.screening.openDialog",
                "スクリーニングダイアログ", cc, new ExecuteDelegate(OpenScreeningDialogImpl), null);
            _openAutoTradingDialogCommand = new GeneralCommandImpl("tactico.screening.openAutoTrading",
                "自動売買検証ダイアログ", cc, new ExecuteDelegate(OpenAutoTradingDialogImpl), null);
            _openJaldelioAutoTradingDialogCommand = new GeneralCommandImpl("tactico.screening.openJaldelioAutoTrading",
                "", cc, new ExecuteDelegate(OpenJaldelioAutoTradingDialogImpl), null);
            _openAutoTradingPilotDialogCommand = new GeneralCommandImpl("tactico.screening.openAutoTradingPilot",
                "パラメータ横断型自動売買検証ダイアログ", cc, new ExecuteDelegate(OpenAutoTradingPilotDialogImpl), null);
            _openStrategyEditorDialogCommand = new GeneralCommandImpl("tactico.screening.openStrategyEditor",
                "ストラテジエディタ", cc, new ExecuteDelegate(OpenStrategyEditorDialogImpl), null);

            //CreateScreeningData => スクリーニングデータベース作成
            _createScreeningDataCommand = new GeneralCommandImpl(
               "tactico.screening.createScreeningData",
               "スクリーニングデータベース作成", cc, new ExecuteDelegate(CreateScreeningDataBaseImpl), null);

            //設定ファイルの初期化
            _preferences = new ScreeningPreferences();
            // Registered with the preference extension point so its settings are loaded and saved
            // with the host's preferences.
            cs.PreferenceExtensionPoint.RegisterExtension(_preferences);


            // コマンドの登録
            cs.CommandManager.Register(_openScreeningDialogCommand);

            // Created here, but InitEnv is called only at the end of this method, once the edition
            // flags are read.
            _dataCache = new RecentDailyDataCache();

            // メニュー項目の登録
            List<IPoderosaMenu> items = new List<IPoderosaMenu>();
            // The pilot and database-creation items appear only in these two editions, and the
            // strategy editor only in the editions checked next. For any other edition the group
            // is empty but is still registered.
            if (VelnonexVersionInfo.EDITION == VelnonexEditions.WelvoTroPersonal || VelnonexVersionInfo.EDITION == VelnonexEditions.Demonstration ) {
              items.Add(new PoderosaMenuItemImpl(_openAutoTradingPilotDialogCommand, "パラメータ横断型自動売買検証(&P)..."));
              items.Add(new PoderosaMenuItemImpl(_createScreeningDataCommand, "スクリーニングデータベース作成(&D)"));
            }
            if(VelnonexVersionInfo.IsCytaDexGroup || VelnonexVersionInfo.EDITION == VelnonexEditions.FXDemo || VelnonexVersionInfo.EDITION == VelnonexEditions.Demonstration) //FX版には付けておく
              items.Add(new PoderosaMenuItemImpl(_openStrategyEditorDialogCommand, "自動売買検証 ストラテジエディタ(&E)..."));
            PoderosaMenuGroupImpl tacticoScreeningMenu = new PoderosaMenuGroupImpl(items.ToArray(), false);            
            // The group is added to the host's tool menu extension point.
            poderosa.PluginManager.FindExtensionPoint("org.poderosa.menu.tool").RegisterExtension(tacticoScreeningMenu);

            // オプションパネル読み込み
            IExtensionPoint ep_optionpanel = poderosa.PluginManager.FindExtensionPoint("org.poderosa.optionpanel");
            // Adds the screening and auto-trading options panel to the host's option dialog.
            ep_optionpanel.RegisterExtension(new ScreeningAndAutoTradingOptionPanelExtension());

            bool isFX = VelnonexVersionInfo.IsFXEdition;
            bool isCytaDexGroup = VelnonexVersionInfo.IsCytaDexGroup;
            // The first argument is true exactly when this is not an FX edition.
            _dataCache.InitEnv(!isFX, isCytaDexGroup, null);
        }

        /// <summary>
        /// Null until InitializePlugin has run.
        /// </summary>
        public static ScreeningPlugin Instance {
            get {
                return _instance;
            }
        }

        /// <summary>
        /// Until this is called, every auto-trading handler that checks for null shows a warning
        /// and returns Failed; a later call replaces the earlier feature.
        /// </summary>
        public void RegisterAutoTrading(IAutoTradingFeature at) {
            _autoTradingFeature = at;
        }

        public IAutoTradingFeature AutoTradingFeature {
            get {
                return _autoTradingFeature;
            }
        }

        public ICommandManager CommandManager {
            get {
                return _coreServices.CommandManager;
            }
        }

        public IVelnonexEnvironment VelnonexEnv {
            get {
                return _velnonexEnv;
            }
        }

        public string DailyDataBasePath {
            get {
                // Plain concatenation, so "dailyquotes" becomes a subfolder only when DataHomeDir
                // ends with a path separator.
                return _velnonexEnv.DataHomeDir + "dailyquotes";
            }
        }

        public ScreeningPreferences Preferences {
            get {
                return _preferences;
            }
        }

        public RecentDailyDataCache DailyDataCache {
            get {
                return _dataCache;
            }
        }

        public Poderosa.Commands.IGeneralCommand OpenScreeningDialogCommand {
            get {
                return _openScreeningDialogCommand;
            }
        }
        public Poderosa.Commands.IGeneralCommand OpenAutoTradingDialogCommand {
            get {
                return _openAutoTradingDialogCommand;
            }
        }

  public Poderosa.Commands.IGeneralCommand OpenJaldelioAutoTradingDialogCommand {
    get {
      return _openJaldelioAutoTradingDialogCommand;
    }
  }
  public Poderosa.Commands.IGeneralCommand OpenAutoTradingPilotDialogCommand {
    get {
      return _openAutoTradingPilotDialogCommand;
    }
  }
  public override void TerminatePlugin() {
            // The cache is cleared before the host's own termination runs.
            _dataCache.Clear();
            base.TerminatePlugin();
        }

        public Velnonex.Data.Stock GetRepresentativeStock() {
            // The representative stock depends on the edition, and its Primary is read straight
            // from the exact lookup.
            string brand = VelnonexVersionInfo.IsFXEdition ? "USDJPY" : "NK225";
            return VelnonexRoot.GlobalStockCollection.FindExact(brand).Primary;
        }

        #region コマンド実装
        #region 本体・スクリーニングデータベース作成

        /// <summary>
        /// Runs the building dialog modally and reports Succeeded whatever the dialog's outcome.
        /// </summary>
        internal CommandResult CreateScreeningDataBaseImpl(Poderosa.Commands.ICommandTarget target) {
            // The cache's open base holds the file, so it is let go first, as BuildQuoteBase does.
            _dataCache.Clear();
            MMFQuoteBaseBuildingDialog dlg = new MMFQuoteBaseBuildingDialog();
            dlg.ShowDialog();
            dlg.Dispose();
            return CommandResult.Succeeded;
        }
        #endregion

        #region 本体・スクリーニングダイアログオープン

        internal CommandResult OpenScreeningDialogImpl(Poderosa.Commands.ICommandTarget target) {
            // The command target is adapted to the host form so the dialog and the result pane get
            // an owner window.
            IPoderosaForm mywin = (IPoderosaForm)target.GetAdapter(typeof(IPoderosaForm));

            ScreeningDialog dlg = new ScreeningDialog();
            // A result pane opens only when the dialog closes with OK and the result holds at
            // least one item.
            if (dlg.ShowDialog(mywin.AsForm()) == DialogResult.OK && dlg.Result.Count > 0) {
                ScreeningResultPane res = new ScreeningResultPane(dlg.Result);
                // Styles the result pane as a sizable modeless window tied to the host form before
                // showing it.
                Velnonex.Forms.FormUtil.AdjustStyleForModelessSizableDialog(res, mywin.AsForm());
                res.Show();
            }
            // The dialog is disposed after the pane is built, so the pane holds only dlg.Result.
            dlg.Dispose();
            return CommandResult.Succeeded;
        }
        #endregion

        #region 自動売買検証機能

        /// <summary>
        /// When no feature has been registered this shows a warning and fails; otherwise the
        /// feature's own result is passed back to the caller.
        /// </summary>
        internal CommandResult OpenAutoTradingDialogImpl(Poderosa.Commands.ICommandTarget target) {
            if (_autoTradingFeature == null) {
              BUtil.ShowWarningMessageBox("自動売買検証機能の実装が見つかりません");
              return CommandResult.Failed;
            } 
            else {
                IPoderosaForm mywin = (IPoderosaForm)target.GetAdapter(typeof(IPoderosaForm));
                return _autoTradingFeature.OpenAutoTradingDialog(mywin.AsForm());
            }
        }

    /// <summary>
    /// Same guard as the auto-trading dialog, but it opens the pilot dialog with the host form as
    /// owner.
    /// </summary>
    internal CommandResult OpenAutoTradingPilotDialogImpl(Poderosa.Commands.ICommandTarget target) {
      if (_autoTradingFeature == null) {
        BUtil.ShowWarningMessageBox("自動売買検証機能の実装が見つかりません");
        return CommandResult.Failed;
      } else {
        IPoderosaForm mywin = (IPoderosaForm)target.GetAdapter(typeof(IPoderosaForm));
        return _autoTradingFeature.OpenAutoTradingPilotDialog(mywin.AsForm());
      }
    }

    internal CommandResult OpenJaldelioAutoTradingDialogImpl(Poderosa.Commands.ICommandTarget target) {
      IPoderosaForm mywin = (IPoderosaForm)target.GetAdapter(typeof(IPoderosaForm));
      return _autoTradingFeature.OpenJaldelioAutoTradingDialog(mywin.AsForm());
    }

    /// <summary>
    /// Opens the strategy editor through the registered feature, which is given no owner form.
    /// </summary>
    internal CommandResult OpenStrategyEditorDialogImpl(Poderosa.Commands.ICommandTarget target) {
      if (_autoTradingFeature == null) {
        BUtil.ShowWarningMessageBox("自動売買検証機能の実装が見つかりません");
        return CommandResult.Failed;
      } else {
        IPoderosaForm mywin = (IPoderosaForm)target.GetAdapter(typeof(IPoderosaForm));
        return _autoTradingFeature.OpenStrategyEditorDialog();
      }
    }
        #endregion
        #endregion
    }

    #endregion

    #region その他for他のプラグイン

    /// <summary>
    /// Gives other plugins toolbar images from the common large-session icon set by index.
    /// </summary>
    public class ScreeningPluginAccessor {
        public static System.Drawing.Image GetToolbarBitmap(int index) {
            return VelnonexRoot.CommonIcons.LargeSessions.GetBitmap(index);
        }
    }

    #endregion

    #region おまけ
    public static class ScreeningUtil {
        /// <summary>
        /// BDouble yields its value and BInt is widened, while any other value, null included,
        /// becomes 0.0.
        /// </summary>
        public static double BVToDouble(Velnonex.Values.BV value) {
            if (value as Velnonex.Values.BDouble != null)
                return ((Velnonex.Values.BDouble)value).Value;
            else if (value as Velnonex.Values.BInt != null)
                return ((Velnonex.Values.BInt)value).Value;
            else
                return (double)0.0;
        }

        /// <summary>
        /// Builds a left-aligned list view column header with the given caption and width.
        /// </summary>
        public static System.Windows.Forms.ColumnHeader CreateColumnHeader(string name, int width) {
            return new System.Windows.Forms.ColumnHeader() {
                Text = name,
                Width = width,
                TextAlign = System.Windows.Forms.HorizontalAlignment.Left
            };
        }

        /// <summary>
        /// Returns the first selected item, or null when nothing is selected.
        /// </summary>
        public static System.Windows.Forms.ListViewItem GetSelectedItem(System.Windows.Forms.ListView lv) {
            System.Windows.Forms.ListView.SelectedListViewItemCollection items = lv.SelectedItems;
            return items.Count <= 0 ? null : items[0];
        }

    }
    #endregion
}
