/*
 * Builds the two data-management commands (daily data download and data initialization), adds both
 * to the file menu and adds a toolbar button for the download command. Init must run first: the
 * static fields, the two public properties and the toolbar getter all read the commands it
 * creates, and they are null before that. Each command handler finds the form behind its target,
 * shows a modal dialog over it and disposes the dialog once it closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Poderosa;
using Poderosa.Preferences;
using Poderosa.Commands;
using Poderosa.Forms;
using Velnonex.Screening;

namespace Velnonex.Personal
{
    /////////////////////////////////////////////////////////////////////
    // データ管理関連のコマンド互換クラスだったslCommand.css/slExecute.csから移行したコマンドを連ねている
    /////////////////////////////////////////////////////////////////////

    internal static class DataManagementCommands
    {
        private static GeneralCommandImpl _initDataCommand;
        private static GeneralCommandImpl _downloadDailyDataCommand;

        /// <summary>
        /// Creates both commands before registering the menu group and the toolbar, because the
        /// menu items and the toolbar element hold references to them.
        /// </summary>
        public static void Init()
        {
            _downloadDailyDataCommand = new GeneralCommandImpl("tactico.personal.downloadDailyData", "日足データダウンロード", null, DownloadDailyData);
            // Ctrl+O is set as the command's default shortcut; the (&O) in the menu caption below
            // is a separate menu mnemonic.
            _downloadDailyDataCommand.SetDefaultShortcutKey(Keys.Control | Keys.O);

            _initDataCommand = new GeneralCommandImpl("tactico.personal.initData", "データの初期化", null, InitData);

            PersonalPlugin.Instance.PoderosaWorld.PluginManager.FindExtensionPoint("org.poderosa.menu.file").RegisterExtension(new PoderosaMenuGroupImpl(
                new PoderosaMenuItemImpl(_downloadDailyDataCommand, "日足データのダウンロード(&O)..."),
                new PoderosaMenuItemImpl(_initDataCommand, "データの初期化(&I)...")));

            PersonalPlugin.Instance.PoderosaWorld.PluginManager.FindExtensionPoint("org.poderosa.core.window.toolbar").RegisterExtension(new DataDownloadToolBar());
        }

        public static IGeneralCommand InitDataCommand { get { return _initDataCommand; } }
        public static IGeneralCommand DownloadDailyDataCommand { get { return _downloadDailyDataCommand; } }

        /// <summary>
        /// Adapts the command target to IPoderosaForm so the dialog is owned by that window.
        /// Returns Succeeded whatever the user did in the dialog. InitialDataChecker also runs this
        /// command at startup.
        /// </summary>
        private static CommandResult InitData(ICommandTarget target)
        {
            IPoderosaForm parent = (IPoderosaForm)((IAdaptable)target).GetAdapter(typeof(IPoderosaForm));
            InitDataDialog dlg = new InitDataDialog();
            dlg.ShowDialog(parent.AsForm());
            dlg.Dispose();
            return CommandResult.Succeeded;
        }

        /// <summary>
        /// Follows the same pattern as InitData, but for the daily update dialog. It is reached
        /// from the menu, from Ctrl+O and from the toolbar button.
        /// </summary>
        private static CommandResult DownloadDailyData(ICommandTarget target)
        {
            IPoderosaForm parent = (IPoderosaForm)((IAdaptable)target).GetAdapter(typeof(IPoderosaForm));
            DailyDataUpdateDialog dlg = new DailyDataUpdateDialog();
            dlg.ShowDialog(parent.AsForm());
            dlg.Dispose();
            return CommandResult.Succeeded;
        }

        /// <summary>
        /// Toolbar contribution whose single button runs the download command.
        /// </summary>
        private class DataDownloadToolBar : IToolBarComponent
        {
            public IToolBarElement[] ToolBarElements
            {
                get
                {
                    // A new element array is built on every read, using image 5 of the screening
                    // plugin's toolbar images.
                    return new IToolBarElement[] {
                        new Velnonex.Forms.DialogToolBarElement("日足データ更新",  ScreeningPluginAccessor.GetToolbarBitmap(5), _downloadDailyDataCommand)
                        };
                }
            }

            /// <summary>
            /// Button images are laid out at 24 by 24 pixels.
            /// </summary>
            public Size BarImageSize { get { return new Size(24, 24); } }

            public IAdaptable GetAdapter(Type adapter)
            {
                return PUtil.DefaultGetAdapter(this, adapter);
            }
        }
    }
}
