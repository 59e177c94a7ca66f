using System;
using System.Diagnostics;
using System.Windows.Forms;
using Poderosa;
using Poderosa.Commands;
using Poderosa.Plugins;
using Poderosa.Sessions;
using Velnonex.Forms;

namespace Velnonex.Environment {
	/// <summary>
	/// The core plugin's commands.
	/// </summary>
	public class VelnonexCommandCollection {
		private const string TACTICO_PAGE_URL = "http://vendor.example/tactico/";

		private ICommandManager _commandManager;
		private GeneralCommandImpl _login;
		private GeneralCommandImpl _reloadExtensions;
		private GeneralCommandImpl _extensionKitList;
		private GeneralCommandImpl _aboutBox;
		private GeneralCommandImpl _openTacticoPage;
		private ReloadPreferenceCommand _reloadPreference;

		public VelnonexCommandCollection(ICommandManager cm) {
			_commandManager = cm;
			ICommandCategory dialogs = cm.CommandCategories.Dialogs;
			_login = new GeneralCommandImpl("tactico.login", "接続", cm.CommandCategories.File, new ExecuteDelegate(ExecLogin),
				delegate(ICommandTarget target) { return VelnonexRoot.DataSourceHost.ExternalEnvironment!=null && !VelnonexRoot.DataSourceHost.IsConnected; });
			_reloadExtensions = new GeneralCommandImpl("tactico.reloadExtensions", "拡張キットのリロード", cm.CommandCategories.File, new ExecuteDelegate(ExecReloadExtensions));
			_extensionKitList = new GeneralCommandImpl("tactico.extensionKitList", "拡張キットの一覧", dialogs, new ExecuteDelegate(ExecExtensionKitList));
			_aboutBox = new GeneralCommandImpl("tactico.aboutBox", "バージョン情報", dialogs, new ExecuteDelegate(ExecAboutBox));
			_openTacticoPage = new GeneralCommandImpl("tactico.openTacticoPage", "TacticoのWebサイトを開く", dialogs, new ExecuteDelegate(ExecOpenTacticoPage));
			_reloadPreference = new ReloadPreferenceCommand();
		}

		public void Register() {
			_commandManager.Register(_login);
			_commandManager.Register(_reloadExtensions);
			_commandManager.Register(_extensionKitList);
			_commandManager.Register(_aboutBox);
			_commandManager.Register(_openTacticoPage);
		}

		public IPoderosaCommand LoginCommand {
			get { return _login; }
		}
		public IPoderosaCommand ReloadExtensionsCommand {
			get { return _reloadExtensions; }
		}
		public IPoderosaCommand ExtensionKitListDialog {
			get { return _extensionKitList; }
		}
		public IPoderosaCommand AboutBox {
			get { return _aboutBox; }
		}
		public IPoderosaCommand OpenTacticoPage {
			get { return _openTacticoPage; }
		}
		/// <summary>
		/// InternalExecute(target, arg) passes arg (e.g. a ChartPreferenceUpdateInfo) to every
		/// session's ReloadPreference.
		/// </summary>
		public IPoderosaCommand ReloadPreference {
			get { return _reloadPreference; }
		}

		private static CommandResult ExecLogin(ICommandTarget target) {
			return VelnonexRoot.DataSourceHost.LoginOrResume();
		}

		/// <summary>
		/// Reads the kit files again into a new SchemaRoot and puts it in place of the current one.
		/// The parameter values are carried over to the reloaded kits; failures are shown like
		/// the boot errors.
		/// </summary>
		private static CommandResult ExecReloadExtensions(ICommandTarget target) {
			VelnonexLoadingLog log = new VelnonexLoadingLog(VelnonexPlugin.Instance.PoderosaWorld);
			SchemaRoot root = new ExtensionFileLoader().Reload(log);
			DynamicPreference pref = VelnonexRoot.ExtensionKitPreference;
			Poderosa.StructuredText values = new Poderosa.StructuredText("content");
			pref.SaveTo(values);
			VelnonexRoot.SchemaRoot.Unload();
			foreach(ExtensionKit kit in root.EnumExtensionKits()) {
				try {
					kit.Load();
				}
				catch(Exception ex) {
					root.RemoveExtensionKitDirect(kit);
					log.Add(ex.Message);
				}
			}
			pref.LoadFrom(values);
			VelnonexRoot.ReplaceSchemaRoot(root);
			if(log.HasError)
				ShowLog(String.Format("{0} - 拡張キットのエラー", VelnonexVersionInfo.APPLICATION_CAPTION), log.GetMessagesAsStringArray());
			return CommandResult.Succeeded;
		}

		private static CommandResult ExecExtensionKitList(ICommandTarget target) {
			System.Collections.Generic.List<string> lines = new System.Collections.Generic.List<string>();
			foreach(ExtensionKit kit in VelnonexRoot.SchemaRoot.EnumExtensionKits())
				lines.Add(String.Format("{0}\t{1}", kit.id.ParseOptionalString(""), kit.FileName));
			ShowLog(String.Format("{0} - 拡張キットの一覧", VelnonexVersionInfo.APPLICATION_CAPTION), lines.ToArray());
			return CommandResult.Succeeded;
		}

		private static void ShowLog(string caption, string[] lines) {
			SimpleLogViewer dlg = new SimpleLogViewer();
			dlg.Text = caption;
			dlg.SetMultiLineText(lines);
			dlg.ShowDialog(VelnonexPlugin.Instance.MainWindow);
			dlg.Dispose();
		}

		/// <summary>
		/// The edition plugin shows its own about box; without one a plain message is shown.
		/// </summary>
		private static CommandResult ExecAboutBox(ICommandTarget target) {
			IExtensionPoint ep = VelnonexPlugin.Instance.PoderosaWorld.PluginManager.FindExtensionPoint("jp.co.dravavan.tactico.editionSpecificInfo");
			IVelnonexEditionSpecificInfo[] infos = (IVelnonexEditionSpecificInfo[])ep.GetExtensions();
			if(infos.Length>0)
				infos[0].ShowAboutBox(VelnonexPlugin.Instance.MainWindow);
			else
				MessageBox.Show(VelnonexPlugin.Instance.MainWindow, String.Format("{0}\nVersion {1}", VelnonexVersionInfo.PUBLIC_PRODUCT_NAME, VelnonexVersionInfo.VELNONEX_VERSION), VelnonexVersionInfo.APPLICATION_CAPTION);
			return CommandResult.Succeeded;
		}

		private static CommandResult ExecOpenTacticoPage(ICommandTarget target) {
			try {
				Process.Start(TACTICO_PAGE_URL);
			}
			catch(Exception ex) {
				BUtil.ShowWarningMessageBox(String.Format("{0} を開けませんでした: {1}", TACTICO_PAGE_URL, ex.Message));
				return CommandResult.Failed;
			}
			return CommandResult.Succeeded;
		}

		private class ReloadPreferenceCommand : PoderosaCommandImpl {
			public override CommandResult InternalExecute(ICommandTarget target, params IAdaptable[] args) {
				IAdaptable arg = args.Length>0? args[0] : null;
				foreach(ISession s in VelnonexPlugin.Instance.SessionManager.AllSessions) {
					VelnonexSessionBase vs = s as VelnonexSessionBase;
					if(vs!=null)
						vs.ReloadPreference(arg);
				}
				return CommandResult.Succeeded;
			}
		}
	}
}
