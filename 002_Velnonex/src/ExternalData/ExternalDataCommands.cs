/*
 * Registers a command that opens the external data status dialog and adds it to the tool menu as a
 * single menu item.
 */
using Poderosa.Commands;
using Poderosa.Plugins;

namespace Velnonex.ExternalData {
	public class ExternalDataCommands {
		private IGeneralCommand _showDataStatusDialogCommand;
		public void Init(ICoreServices cs, IExtensionPoint toolmenu) {
			_showDataStatusDialogCommand = new GeneralCommandImpl(
				"tactico.externalData.showStatusDialog",
				"スクリーニング用外部データの状態表示",
				cs.CommandManager.CommandCategories.Dialogs,
				new ExecuteDelegate(ShowDataStatusDialog)
			);
			cs.CommandManager.Register(_showDataStatusDialogCommand);
			toolmenu.RegisterExtension((new PoderosaMenuGroupImpl(new IPoderosaMenu[]{
				new PoderosaMenuItemImpl(_showDataStatusDialogCommand, "外部データ(&E)...")
			})));
		}
		/// <summary>
		/// Shows the dialog modally and disposes it once it closes; the command always reports
		/// success.
		/// </summary>
		private static CommandResult ShowDataStatusDialog(ICommandTarget target) {
			ExternalDataStats f = new ExternalDataStats();
			f.ShowDialog();
			f.Dispose();
			return CommandResult.Succeeded;
		}

	}
}
