// Stand-in for the Poderosa platform: window, toolbar and main-window event contracts (Poderosa.Forms).
using System;
using System.Drawing;
using System.Windows.Forms;
using Poderosa.Commands;
using Poderosa.Sessions;

namespace Poderosa.Forms {
    public enum ContextMenuFlags {
        None
    }

    public static class WindowManagerConstants {
        public static string APPLICATION_TITLE;     // the main window's title (PoderosaPluginEnv.WINDOW_CAPTION_KEY when null)
        public static Icon DEFAULT_FORM_ICON;       // the main window's icon
    }

    public interface IPoderosaForm : ICommandTarget {
        Form AsForm();
        // a context menu built from the groups like the menu bar, its items run on target
        void ShowContextMenu(IPoderosaMenuGroup[] groups, ICommandTarget target, Point screenPoint, ContextMenuFlags flags);
    }

    public interface IPoderosaMainWindow : IPoderosaForm {
        Control AsControl();
        IDocumentTabFeature DocumentTabFeature { get; }
        IStatusBar StatusBar { get; }
        IViewManager ViewManager { get; }
    }

    public interface IDocumentTabFeature {
        IPoderosaDocument ActiveDocument { get; }   // null when the window shows none
        IPoderosaDocument[] Documents { get; }      // in tab order
    }

    public interface IStatusBar {
        void SetStatusIcon(Image icon);             // null clears it
        void SetMainText(string text);
    }

    public interface IViewManager {
        // the pane a new document goes to (made by the view factory on first use)
        IPoderosaView GetCandidateViewForNewDocument();
    }

    // the WinForms side of the window manager (no members are needed)
    public interface IWinFormsService {
    }

    public interface IWindowManager : IAdaptable {
        IPoderosaMainWindow ActiveWindow { get; }   // null before the first window
        IPoderosaMainWindow[] MainWindows { get; }
        void RefreshToolBar();                      // re-reads the enabled state of every toolbar element
    }

    // registered at org.poderosa.core.window.mainWindowEventHandler
    public interface IMainWindowEventHandler : IAdaptable {
        void OnFirstMainWindowLoaded(IPoderosaMainWindow window);
        void OnMainWindowLoaded(IPoderosaMainWindow window);
        void OnMainWindowUnloaded(IPoderosaMainWindow window);
        void OnLastMainWindowUnloaded(IPoderosaMainWindow window);
        void OnStartShutdown();
        void OnAllWindowsLoaded();
        bool AskCancelClosingLastWindow(IPoderosaMainWindow window);
    }

    // ---- toolbar: one strip per component registered at org.poderosa.core.window.toolbar ----
    public interface IToolBarComponent : IAdaptable {
        IToolBarElement[] ToolBarElements { get; }
        Size BarImageSize { get; }
    }

    public interface IToolBarElement : IAdaptable {
        string ToolTipText { get; }
    }

    public interface IToolBarCommandButton : IToolBarElement {
        IPoderosaCommand Command { get; }
        Image Icon { get; }
        string Text { get; }
        ContentAlignment ImageAlign { get; }
        bool IsEnabled(ICommandTarget target);
    }

    // a button that drops down a menu: MenuGroups is read each time it opens and built like the menu bar,
    // the items running on the main window
    public interface IToolBarDropDownButton : IToolBarElement {
        Image Icon { get; }
        string Text { get; }
        bool IsEnabled(ICommandTarget target);
        IPoderosaMenuGroup[] MenuGroups { get; }
    }

    public class ToolBarCommandButtonImpl : IToolBarCommandButton {
        protected IPoderosaCommand _command;
        protected Image _icon;
        protected ContentAlignment _imageAlign = ContentAlignment.MiddleCenter;

        public ToolBarCommandButtonImpl(IPoderosaCommand command, Image icon) {
            _command = command;
            _icon = icon;
        }

        public virtual IPoderosaCommand Command {
            get { return _command; }
        }
        public virtual Image Icon {
            get { return _icon; }
        }
        public virtual string Text {
            get { return ""; }
        }
        public virtual ContentAlignment ImageAlign {
            get { return _imageAlign; }
        }
        public virtual string ToolTipText {
            get { return Text; }
        }
        public virtual bool IsEnabled(ICommandTarget target) {
            return _command == null || _command.CanExecute(target);
        }
        public virtual IAdaptable GetAdapter(Type adapter) {
            return adapter.IsInstanceOfType(this) ? this : null;
        }
    }
}
