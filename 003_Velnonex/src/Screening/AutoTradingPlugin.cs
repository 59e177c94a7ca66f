/*
 * Hosts the auto-trading verification feature as a plugin. On initialization it keeps a static
 * instance, links itself to the screening plugin, registers as a boot procedure, and creates the
 * editor's indicator and schema collections, which Join later loads. The Open methods show modal
 * dialogs; the strategy editor and auto-trading dialog first pass an expert-warning gate, and a
 * non-empty auto-trading result is shown in a modeless pane. CreateInitialExtensionKit builds a
 * default kit from an embedded XML resource for some builds.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Resources;
using Poderosa.Plugins;
using Poderosa.Commands;
using Poderosa.Forms;
using Velnonex.Environment;
using Velnonex.Forms;


using Brarevan.ORT;

namespace Velnonex.Screening {
	/// <summary>
	/// オプションプラグイン "jp.co.dravavan.tactico.autotrading"。自動売買検証機能。
	/// </summary>
	[PluginInfo(
		ID="jp.co.dravavan.tactico.autotrading", 
		Version="1.0.0",
		Author="Dravavan Technology, Inc.",
		Dependencies="jp.co.dravavan.tactico.screening")]
	internal class AutoTradingPlugin : PluginBase, IAutoTradingFeature, IVelnonexBootProcedure {
		public const string PLUGIN_ID="jp.co.dravavan.tactico.autotrading";

		public AutoTradingPlugin() {
		}

		/// <summary>
		/// Set in InitializePlugin, so Instance returns null until the host has initialized this
		/// plugin.
		/// </summary>
		private static AutoTradingPlugin _instance;

		private IVelnonexEnvironment _velnonexEnv;
		private ICoreServices _coreServices;
		private Editor.StEditorIndicators _indicatorsForEditor;
		private Editor.StEditorSchemaCollection _schemasForEditor;

		public override void InitializePlugin(IPoderosaWorld poderosa) {
			base.InitializePlugin(poderosa);
			_instance = this;
			this._coreServices = (ICoreServices)poderosa.GetAdapter(typeof(ICoreServices));

			//スクリーニングプラグインとの連携
			IScreeningPlugin target = (IScreeningPlugin)poderosa.PluginManager.FindPlugin("jp.co.dravavan.tactico.screening", typeof(IScreeningPlugin));		
			// Hands this object to the screening plugin, declared as a dependency above, as its
			// auto-trading feature.
			target.RegisterAutoTrading(this);
			this._velnonexEnv = (IVelnonexEnvironment)poderosa.PluginManager.FindPlugin("jp.co.dravavan.tactico", typeof(IVelnonexEnvironment)); 

			poderosa.PluginManager.FindExtensionPoint("jp.co.dravavan.tactico.bootProcedure").RegisterExtension(this);

			this._indicatorsForEditor = new Velnonex.Screening.Editor.StEditorIndicators();
			this._schemasForEditor = new Velnonex.Screening.Editor.StEditorSchemaCollection();

			// Static hook shared by all editor nodes, pointed at this plugin's indicator
			// collection, the same object Join fills.
			Velnonex.Screening.Editor.StEditorNodeBase._conditionFinder = this._indicatorsForEditor;
		}

		public static AutoTradingPlugin Instance {
			get { return _instance; }
		}

		public Editor.StEditorIndicators IndicatorsForEditor { get { return this._indicatorsForEditor; } }
		public Editor.StEditorSchemaCollection SchemasForEditor { get { return this._schemasForEditor; } }

		public IVelnonexEnvironment VelnonexEnvironment { get {return this._velnonexEnv;} }

		public Form MainWindow { get {
			// Null when no host window is active, so callers must handle a null form.
			IPoderosaMainWindow window = _coreServices.WindowManager.ActiveWindow;
			if(window==null)
				return null;
			return window.AsForm();
	} }

		public override void TerminatePlugin() {
			base.TerminatePlugin();
		}
		
		public CommandResult OpenAutoTradingDialog(Form parentForm) {
			if(!CheckForExperts())
				return CommandResult.Cancelled;

			AutoTradingDialog dlg = new AutoTradingDialog();
			// The result pane opens only on OK with at least one result; cancelling or an empty
			// result still returns Succeeded.
			if(dlg.ShowDialog(parentForm)==DialogResult.OK) {
				if(dlg.Result.Count>0) {
					//さあ表示を
					AutoTradingResult result = dlg.Result;
					result.Sort();
					AutoTradingResultPane pane = new AutoTradingResultPane(result);
					// The pane is modeless, so it outlives this method while the dialog is
					// disposed right after.
					FormUtil.AdjustStyleForModelessSizableDialog(pane, parentForm);
					pane.Show();
				}
			}
			dlg.Dispose();
			return CommandResult.Succeeded;
		}

		public CommandResult OpenJaldelioAutoTradingDialog(Form parentForm) {
			JaldelioScreeningDialog dlg = new JaldelioScreeningDialog();
			dlg.ShowDialog(parentForm);
			dlg.Dispose();
			return CommandResult.Succeeded;
		}

		public CommandResult OpenAutoTradingPilotDialog(Form parentForm) {
			PilotAutoTradingDialog dlg = new PilotAutoTradingDialog();
			DialogResult dr = dlg.ShowDialog(parentForm);
			dlg.Dispose();

			// Unlike the other Open methods, anything but OK is reported as Failed.
			if(dr != DialogResult.OK)
				return CommandResult.Failed;
			return CommandResult.Succeeded;
		}
		

		public CommandResult OpenStrategyEditorDialog() {
			if(!CheckForExperts()) 
				return CommandResult.Cancelled;

			Editor.StEditorListDialog dlg = new Editor.StEditorListDialog();
			dlg.ShowDialog();
			dlg.Dispose();
			return CommandResult.Succeeded;
		}

		/// <summary>
		/// The warning is shown only for the IsCytaDexGroup build while the preference is on.
		/// Otherwise the check passes without asking.
		/// </summary>
		private bool CheckForExperts() {
			if(!VelnonexVersionInfo.IsCytaDexGroup)
				return true;
			if(!ScreeningPlugin.Instance.Preferences.ShowAutoTradingIsForExperts)
				return true;

			Velnonex.Forms.WarningWithDisableOption dlg = new Velnonex.Forms.WarningWithDisableOption(
				"自動売買検証について",
				"自動売買検証は、売買条件を指定して過去のデータにあてはめて成績を検証・集計する機能です。\n\n条件の指定を行うにはある程度予備知識が必要なため、中上級者向けの機能になっています。\n\n実行を続けますか？",
				"次回にもこのメッセージを表示",
				MessageBoxButtons.OKCancel
				);
			// The checkbox starts from the current preference, and its final state is written back
			// whether the user pressed OK or Cancel, so unchecking it turns the warning off for
			// later calls.
			dlg.CheckBoxChecked = ScreeningPlugin.Instance.Preferences.ShowAutoTradingIsForExperts;
			dlg.AddMessageLabelHeight(80);

			bool b = dlg.ShowDialog()==DialogResult.OK;

			ScreeningPlugin.Instance.Preferences.ShowAutoTradingIsForExperts = dlg.CheckBoxChecked;

			dlg.Dispose();

			// True only on OK; false makes the calling Open method return Cancelled.
			return b;
		}

		/// <summary>
		/// Nothing runs at boot; the collections are filled in Join instead.
		/// </summary>
		public void RunBootProcedure(Poderosa.IAdaptable server, IVelnonexLoadingLog log) {
		}

		public void Join() {
			// Fills the collections created in InitializePlugin, so it must come after it.
			this._schemasForEditor.Load();
			this._indicatorsForEditor.Load();
		}


		public ExtensionKit CreateInitialExtensionKit() {
			// Returns null for builds that are neither IsCytaDexGroup nor Demonstration, so no
			// initial kit is created.
			if(!VelnonexVersionInfo.IsCytaDexGroup && !VelnonexVersionInfo.IsDemonstration)
				return null;
			
			// The default editor kit is read as a string resource, parsed with the extension-kit
			// schema into a fresh kit, and loaded before being returned.
			ResourceManager resource = new ResourceManager("Velnonex.Images", typeof(AutoTradingPlugin).Assembly);
			String xml = (String)resource.GetObject("DefaultATEditor");

			XmlORReader reader = new XmlORReader("", new StringReader(xml));
			ExtensionKit newKit = new ExtensionKit("");
			reader.Read(VelnonexRoot.SchemaRoot.ExtensionKitSchema, newKit);
			newKit.Load();

			return newKit;
		}
	}
}
