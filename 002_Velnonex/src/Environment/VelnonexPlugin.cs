/*
 * Sets up the Velnonex product inside the Poderosa plugin host. InitializePlugin publishes the
 * singleton Instance and wires core services, toolbars, the view factory, adapters, menus and
 * commands. It also creates the extension points that other plugins fill and initializes
 * VelnonexRoot for the current edition. InitializeExtension then picks the data source and starts
 * the boot procedures through a BootProcedureServer, and OnAllWindowsLoaded hands over to that
 * server to finish boot. On shutdown the session layout is saved to preferences, and
 * TerminatePlugin stops the Sansa timer and VelnonexRoot.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Sansa.Runtime;
using Poderosa;
using Poderosa.Plugins;
using Poderosa.Commands;
using Poderosa.Boot;
using Poderosa.Sessions;
using Poderosa.Forms;
using Poderosa.Preferences;
using Poderosa.View;
using Poderosa.Usability;
using Velnonex.FigureBoard;
using Velnonex.Screening;
using Velnonex.Data;
using Velnonex.Forms;
using Velnonex.Chart;

namespace Velnonex.Environment
{
	//Velnonexプロダクト関連の初期化
	[PluginInfo(ID=VelnonexPlugin.PLUGIN_ID,Version="1.0.0", Author="Dravavan Technology, Inc.", Dependencies = "org.poderosa.core.sessions;org.poderosa.optiondialog")]	
	public class VelnonexPlugin : PluginBase, IMainWindowEventHandler, IRootExtension, IVelnonexEnvironment, IActiveDocumentChangeListener {
		/// <summary>
		/// The bootProcedure, dailyDataProvider, editionSpecificInfo, dataSource, sessionFactory
		/// and stockInfo extension points below use this ID as their prefix.
		/// </summary>
		public const string PLUGIN_ID = "jp.co.dravavan.tactico";
		/// <summary>
		/// This is the same ID the toolbar table extension point is created with in
		/// InitializePlugin.
		/// </summary>
		public const string EPID_TOOLBAR_TABLE = "velnonex.toolbar.table";
		
		private ICoreServices _coreServices;

		private ICommandManager _commandManager;
		private ISessionManager _sessionManager;
		private IWinFormsService _winFormsService;

		private VelnonexViewFactory _viewFactory;
		private VelnonexCommandCollection _commands;
		private LoginToolBarComponent _loginBar; //ログイン系のツールバー
		private VelnonexToolBar _toolBar;

		private PaneBridgeAdapter _paneBridgeAdapter;

		private BootProcedureServer _bootProcedureServer;
		private IExtensionPoint _bootProcedurePoint;
		private IExtensionPoint _dataSourcePoint;
		private IExtensionPoint _dailyDataPoint;
		private IExtensionPoint _advancedToolPoint;
		private IExtensionPoint _editionSpecificInfo;
		private IExtensionPoint _sessionFactoryPoint;
		private IExtensionPoint _tableMenuPoint;
		private IExtensionPoint _stockInfoPoint;

		private SansaPlatform _sansaPlatform;

		/// <summary>
		/// The singleton is set at the start of InitializePlugin, so code that runs earlier sees
		/// null.
		/// </summary>
		private static VelnonexPlugin _instance;
		public static VelnonexPlugin Instance {
			get {return _instance;}
		}

		public override void InitializePlugin(IPoderosaWorld poderosa) {
			base.InitializePlugin(poderosa);
			
			_instance = this;			//Instanceはこの時点で有効
			PoderosaPluginEnv.WINDOW_CAPTION_KEY = VelnonexVersionInfo.APPLICATION_CAPTION;
			
			IPluginManager pm = poderosa.PluginManager;
			IExtensionPoint root = pm.FindExtensionPoint("org.poderosa.root");
			root.RegisterExtension(this);			//IRootExtension

			ICoreServices cs = (ICoreServices)poderosa.GetAdapter(typeof(ICoreServices));
			IPoderosaDevelop pd = (IPoderosaDevelop)cs.GetAdapter(typeof(IPoderosaDevelop));
			
			_coreServices = cs;
			_commandManager = cs.CommandManager;
			_sessionManager = cs.SessionManager;
			// Registering as a listener makes OnDocumentActivated run whenever a document becomes
			// active.
			_sessionManager.AddActiveDocumentChangeListener(this);
			_winFormsService = (IWinFormsService)cs.WindowManager.GetAdapter(typeof(IWinFormsService));
			
			//IMainWindowEventHandler
			poderosa.PluginManager.FindExtensionPoint("org.poderosa.core.window.mainWindowEventHandler").RegisterExtension(this);
			
			//データプロバイダ
			poderosa.AdapterManager.RegisterFactory(new AdapterForMarketProvider());

			//Sansa
			_sansaPlatform = new SansaPlatform();
				
			// Commands are created here but are registered later, at _commands.Register(), after
			// VelnonexRoot.Init.
			_commands = new VelnonexCommandCollection(_commandManager);

			//VelnonexToolBar
			_toolBar = new VelnonexToolBar();
			poderosa.PluginManager.FindExtensionPoint("org.poderosa.core.window.toolbar").RegisterExtension(_toolBar);
			
			//view and document
			_viewFactory = new VelnonexViewFactory();
			pm.FindExtensionPoint("org.poderosa.core.window.viewFactory").RegisterExtension(_viewFactory);
			// Every main-window content manager gets the Velnonex view factory as its default, so
			// new panes are built as Velnonex views.
			foreach(IViewManagerFactory factory in pm.FindExtensionPoint("org.poderosa.core.window.mainWindowContent").GetExtensions())
				factory.DefaultViewFactory = _viewFactory;
			
			_paneBridgeAdapter = new PaneBridgeAdapter();
			poderosa.AdapterManager.RegisterFactory(_paneBridgeAdapter);

			// These points are owned by this plugin, and other plugins register into them. The
			// "velnonex.*" points do not share the plugin ID prefix.
			_bootProcedurePoint = pm.CreateExtensionPoint("jp.co.dravavan.tactico.bootProcedure",typeof(IVelnonexBootProcedure), this);
			_dailyDataPoint = pm.CreateExtensionPoint("jp.co.dravavan.tactico.dailyDataProvider",typeof(IStaticQuoteDataLoader), this);
			_editionSpecificInfo = pm.CreateExtensionPoint("jp.co.dravavan.tactico.editionSpecificInfo", typeof(IVelnonexEditionSpecificInfo), this);
			_dataSourcePoint = pm.CreateExtensionPoint("jp.co.dravavan.tactico.dataSource", typeof(IDataSourceEnvironment), this);
			_sessionFactoryPoint = pm.CreateExtensionPoint("jp.co.dravavan.tactico.sessionFactory", typeof(IVelnonexSessionFactory), this);
			_tableMenuPoint = pm.CreateExtensionPoint("velnonex.toolbar.table", typeof(IPoderosaMenuGroup), this);
			_stockInfoPoint = pm.CreateExtensionPoint("jp.co.dravavan.tactico.stockInfo", typeof(IStockInfoExtension), this);
			
			// The login toolbar exists only in this edition; in every other edition LoginToolBar
			// returns null.
			if(VelnonexVersionInfo.EDITION==VelnonexEditions.HatchukunTX) {
				_loginBar = new LoginToolBarComponent();
				poderosa.PluginManager.FindExtensionPoint("org.poderosa.core.window.toolbar").RegisterExtension(_loginBar);			//IToolbarComponent
			}

			// The Demonstration edition registers its own data source. InitializeExtension then
			// finds it as the single registered environment, unless another plugin adds one.
			if(VelnonexVersionInfo.EDITION==VelnonexEditions.Demonstration) {
				_dataSourcePoint.RegisterExtension(DemonstrationDataSource.Instance);
			}
			
			// Demonstration builds get the demonstration settings, and all other editions get the
			// release settings.
			VelnonexEnvironmentParam envParam = new VelnonexEnvironmentParam();
			if(VelnonexVersionInfo.EDITION==VelnonexEditions.Demonstration)
				envParam.SetupForDemonstration();
			else
				envParam.SetupForRelease();
			// Must come before the preference registrations below, which read FixedPreferences,
			// ExtensionKitPreference and Bookmark from VelnonexRoot.
			VelnonexRoot.Init(envParam); 
			
			//Before InitializeExtension
			VelnonexRoot.FixedPreferences.RegisterExtension(cs.PreferenceExtensionPoint);		//Poderosa固有設定
			cs.PreferenceExtensionPoint.RegisterExtension(VelnonexRoot.ExtensionKitPreference);	//拡張キットPreference
			cs.PreferenceExtensionPoint.RegisterExtension(VelnonexRoot.Bookmark);

			_commands.Register();
			
			IExtensionPoint ep = poderosa.PluginManager.FindExtensionPoint("org.poderosa.menu.tool");

			// This point is created here rather than with the others, and the option dialog's
			// preference editor group is its first entry.
			_advancedToolPoint = pm.CreateExtensionPoint("velnonex.menu.advancedTool", typeof(IPoderosaMenuGroup), this);
			IOptionDialogPluginInfo dp = (IOptionDialogPluginInfo)poderosa.PluginManager.FindPlugin("org.poderosa.optiondialog", typeof(IOptionDialogPluginInfo));
			_advancedToolPoint.RegisterExtension(dp.PreferencEEditorMenuGroup);
			
			// Adds one Tool-menu group: the advanced folder, whose submenu lists every group on
			// the advanced-tool point, followed by the extension kit reload item.
			ep.RegisterExtension(new PoderosaMenuGroupImpl(
				new AdvancedToolMenuFolder(_advancedToolPoint),
				new PoderosaMenuItemImpl(_commands.ReloadExtensionsCommand, "拡張キットのリロード(&R)")
				));
			
			// The command calls FigureBoardPlugin.ShowScriptScratchPad. It is registered with the
			// command manager and placed in the advanced tool submenu.
			IGeneralCommand c = new GeneralCommandImpl("figureBoard.showScriptScratchPad", 
				"スクリプトスクラッチパッドの表示", 
				_commandManager.CommandCategories.Dialogs, 
				new ExecuteDelegate(FigureBoardPlugin.ShowScriptScratchPad));
			_commandManager.Register(c);	
			
			// This looks up, by its ID, the same point created above.
			poderosa.PluginManager.FindExtensionPoint("velnonex.menu.advancedTool").RegisterExtension(
				new PoderosaMenuGroupImpl(new VelnonexMenuItemImpl(c, "スクリプトのテスト(&T)..."))
				);	
			
			// Builds the Help menu group with the kit list, version info and web page items, in
			// that order.
			List<IPoderosaMenu> a = new List<IPoderosaMenu>();
			a.Add(new VelnonexMenuItemImpl(_commands.ExtensionKitListDialog, "拡張キットの一覧(&K)..."));
			a.Add(new VelnonexMenuItemImpl(_commands.AboutBox, "バージョン情報(&A)..."));
			a.Add(new VelnonexMenuItemImpl(_commands.OpenTacticoPage, "TacticoのWebサイトを開く(&W)"));
		
			poderosa.PluginManager.FindExtensionPoint("org.poderosa.menu.help").RegisterExtension(
				new PoderosaMenuGroupImpl(a.ToArray()));	
			
		}

		public override void TerminatePlugin() {
			base.TerminatePlugin();
			// Stop does nothing if the Sansa timer was never started.
			_sansaPlatform.Stop();
			VelnonexRoot.Terminate();
		}
			
		//Extensionの初期化
		public void InitializeExtension() {
			// A missing data-source point yields an empty list. The host is initialized only when
			// exactly one environment is registered; with zero or several it is left
			// uninitialized.
			IDataSourceEnvironment[] environments = (_dataSourcePoint==null)?new IDataSourceEnvironment[]{}:((IDataSourceEnvironment[])_dataSourcePoint.GetExtensions());
			if(environments.Length==1)
				VelnonexRoot.DataSourceHost.Initialize(environments[0]);
			
			// The server is created here, after InitializePlugin has set Instance, which its
			// constructor needs.
			_bootProcedureServer = new BootProcedureServer();
			_bootProcedureServer.Run(_bootProcedurePoint);
		}

		public VelnonexCommandCollection Commands {
			get {return _commands;}
		}

		public SansaPlatform SansaPlatform {
			get {return _sansaPlatform;}
		}

		public Form MainWindow {
			get {
				// Returns null when no main window is active.
				IPoderosaMainWindow w = _coreServices.WindowManager.ActiveWindow;
				return (w==null)?null:w.AsForm();
			}
		}

		public IPoderosaMainWindow ActivePoderosaWindow {
			get{ return _coreServices.WindowManager.ActiveWindow; }
		}
		
		public ISessionManager SessionManager {
			get {return _sessionManager;}
		}
		
		public ICommandManager CommandManager {
			get {return _commandManager;}
		}

		public IPreferences PoderosaPreference {
			get {
				return _coreServices.Preferences;
			}
		}
		
		public IWindowManager WindowManager {
			get {
				return _coreServices.WindowManager;
			}
		}
		
		public IWinFormsService WinFormsService {
			get {
				return _winFormsService;
			}
		}

		public IExtensionPoint BootProcedurePoint {
			get {return _bootProcedurePoint;}
		}

		public IExtensionPoint DailyDataProviderPoint {
			get {return _dailyDataPoint;}
		}
		
		public IExtensionPoint SessionFactoryPoint {
			get {return _sessionFactoryPoint;}
		}
		
		public IExtensionPoint ToolbarTablePoint {
			get {return _tableMenuPoint;}
		}

		public IStockInfoExtension StockInfoExtension {
			get {
				// The first registered extension wins, and null is returned when none is
				// registered.
				Array a = _stockInfoPoint.GetExtensions();
				return (a.Length==0)?null:(IStockInfoExtension)a.GetValue(0);
			}
		}

		public LoginToolBarComponent LoginToolBar {
			get {return _loginBar;}
		}
		
		public IPoderosaApplication PoderosaApplication {
			get {
				return (IPoderosaApplication)PoderosaWorld.GetAdapter(typeof(IPoderosaApplication));
			}
		}
		

		void IActiveDocumentChangeListener.OnDocumentDeactivated(IPoderosaMainWindow window) {
		}

		void IActiveDocumentChangeListener.OnDocumentActivated(IPoderosaMainWindow window, IPoderosaDocument document)  {
			// Each Velnonex session with a mounted view is told whether it owns the activated
			// document, so only that session reports itself active.
			IEnumerator<ISession> e = _sessionManager.AllSessions.GetEnumerator();
			while(e.MoveNext()) {
				VelnonexSessionBase s = e.Current as VelnonexSessionBase;
				if(s!=null && s.VelnonexViewContent.ContainerControl!=null) {
					s.VelnonexViewContent.AdjustActiveDocumentStatus(s.IPoderosaDocument == document);
				}
			}
		}

		public void OnFirstMainWindowLoaded(IPoderosaMainWindow window) {
		}
		
		public void OnAllWindowsLoaded() {
			// InitializeExtension must run first, because the server is created there.
			_bootProcedureServer.AllWindowsLoaded();
		}

		public void OnMainWindowLoaded(IPoderosaMainWindow window) {
			// Only the window just loaded is refreshed; the parameterless RefreshStatusBar
			// refreshes all of them.
			RefreshStatusBar(window);
		}
		
		public void OnMainWindowUnloaded(IPoderosaMainWindow window) {
		}
		
		public void OnLastMainWindowUnloaded(IPoderosaMainWindow window) {
		}

		public void OnStartShutdown() {
			StringBuilder b = new StringBuilder();
			SessionSerializing.FormatSessionLayoutToStringBuilder(b); //viewのサイズが確定するのは閉じた時
			// AllWindowsLoaded passes this string to SessionSerializing.RestoreSessions on the
			// next launch that is not the first.
			VelnonexRoot.FixedPreferences.SessionFormat = b.ToString();
		}

		/// <summary>
		/// Returns true to cancel closing. When AskQuit is set, the user confirms in a dialog whose
		/// checkbox starts checked, and unchecking it clears AskQuit so later closes go ahead
		/// without asking. OK returns false and closing continues; Cancel returns true. With
		/// AskQuit cleared, closing is never cancelled.
		/// </summary>
		public bool AskCancelClosingLastWindow(IPoderosaMainWindow window) {
			if(VelnonexRoot.FixedPreferences.AskQuit) {
				WarningWithDisableOption dialog = new WarningWithDisableOption(
							VelnonexVersionInfo.APPLICATION_CAPTION,
							String.Format("{0}を終了しますか？", VelnonexVersionInfo.APPLICATION_CAPTION),
							"終了時に常にこのメッセージを表示",
							MessageBoxButtons.OKCancel);
				dialog.CheckBoxChecked = VelnonexRoot.FixedPreferences.AskQuit;
				bool ret = dialog.ShowDialog()==DialogResult.OK;
				VelnonexRoot.FixedPreferences.AskQuit = dialog.CheckBoxChecked;
				dialog.Dispose();
				return !ret;
			}
			else
				return false;
		}

		/// <summary>
		/// Applies the per-window refresh below to every main window.
		/// </summary>
		public void RefreshStatusBar() {
			foreach(IPoderosaMainWindow w in Instance.WindowManager.MainWindows) {
				RefreshStatusBar(w);
			}
		}

		/// <summary>
		/// Only the HatchukunTX edition shows an icon: Recording while the data source host is
		/// Connected, and NoRecording in every other status. Other editions clear the icon with
		/// null.
		/// </summary>
		private void RefreshStatusBar(IPoderosaMainWindow w) {
			if(VelnonexVersionInfo.EDITION==VelnonexEditions.HatchukunTX) {
				w.StatusBar.SetStatusIcon(VelnonexRoot.CommonIcons.SmallCommandButtons.GetBitmap(VelnonexRoot.DataSourceHost.CurrentStatus==DataSourceStatus.Connected?CommonSmallCommandButton.Recording:CommonSmallCommandButton.NoRecording));
			}
			else
				w.StatusBar.SetStatusIcon(null);
		}

		#region IVelnonexEnvironment
		string IVelnonexEnvironment.DataHomeDir {get {return VelnonexRoot.PathInfo.DataHomeDir;}}
		string IVelnonexEnvironment.AppHomeDir {get {return VelnonexRoot.PathInfo.AppHomeDir;}}

		/// <summary>
		/// This works only after InitializeExtension has created the boot procedure server.
		/// </summary>
		IVelnonexLoadingLog IVelnonexEnvironment.LoadingLog {
			get {return _bootProcedureServer.LoadingLog;}
		}
		#endregion

		/// <summary>
		/// Adapts between the plugin and the data source host in both directions. The argument is
		/// ignored, and the results are always VelnonexRoot.DataSourceHost and the plugin
		/// singleton.
		/// </summary>
		private class AdapterForMarketProvider : IDualDirectionalAdapterFactory {
			public Type SourceType {
				get {return typeof(VelnonexPlugin);}
			}
			public Type AdapterType {
				get {return typeof(DataSourceHost);}
			}
			public IAdaptable GetAdapter(IAdaptable obj) {
				return VelnonexRoot.DataSourceHost;
			}
			public IAdaptable GetSource(IAdaptable obj) {
				return VelnonexPlugin.Instance;
			}
		}
	}
}
