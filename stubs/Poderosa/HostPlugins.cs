// Stand-in for the Poderosa platform: the plug-ins the host provides itself.
using System;
using System.Windows.Forms;
using Poderosa.Boot;
using Poderosa.Commands;
using Poderosa.Forms;
using Poderosa.Plugins;

namespace Poderosa.Sessions {
    // the session manager itself lives in the host (ICoreServices.SessionManager); this names it for Dependencies
    [PluginInfo(ID = SessionManagerPlugin.PLUGIN_ID, Version = "1.0", Author = "stand-in")]
    internal class SessionManagerPlugin : PluginBase {
        public const string PLUGIN_ID = "org.poderosa.core.sessions";
    }
}

namespace Poderosa.Usability {
    [PluginInfo(ID = OptionDialogPlugin.PLUGIN_ID, Version = "1.0", Author = "stand-in", Dependencies = "org.poderosa.core.sessions")]
    internal class OptionDialogPlugin : PluginBase, IOptionDialogPluginInfo {
        public const string PLUGIN_ID = "org.poderosa.optiondialog";
        public const string OPEN_COMMAND_ID = "org.poderosa.optiondialog.open";
        private IPoderosaMenuGroup _menuGroup;

        public override void InitializePlugin(IPoderosaWorld poderosa) {
            base.InitializePlugin(poderosa);
            ICoreServices cs = (ICoreServices)poderosa.GetAdapter(typeof(ICoreServices));
            GeneralCommandImpl open = new GeneralCommandImpl(OPEN_COMMAND_ID, "オプション", cs.CommandManager.CommandCategories.Dialogs, delegate(ICommandTarget target) {
                IPoderosaForm f = target == null ? null : (IPoderosaForm)target.GetAdapter(typeof(IPoderosaForm));
                IWin32Window owner = f != null ? f.AsForm() : (IWin32Window)(cs.WindowManager.ActiveWindow == null ? null : cs.WindowManager.ActiveWindow.AsForm());
                IOptionPanelExtension[] pages = (IOptionPanelExtension[])poderosa.PluginManager.FindExtensionPoint(PluginManager.OPTION_PANEL_ID).GetExtensions();
                using (OptionDialog d = new OptionDialog(pages, cs.Preferences))
                    return d.ShowDialog(owner) == DialogResult.OK ? CommandResult.Succeeded : CommandResult.Cancelled;
            });
            cs.CommandManager.Register(open);
            _menuGroup = new PoderosaMenuGroupImpl(new PoderosaMenuItemImpl(open, "オプション(&O)..."));
        }

        public IPoderosaMenuGroup PreferencEEditorMenuGroup {
            get { return _menuGroup; }
        }
    }
}
