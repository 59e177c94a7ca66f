// Stand-in for the Poderosa platform: view factories (Poderosa.View).
using System;
using System.Windows.Forms;
using Poderosa.Forms;
using Poderosa.Sessions;

namespace Poderosa.View {
    // registered at org.poderosa.core.window.viewFactory; makes the pane a main window shows documents in
    public interface IViewFactory : IAdaptable {
        IPoderosaView CreateNew(IPoderosaForm parent);
    }

    // registered at org.poderosa.core.window.mainWindowContent (the host pre-registers one)
    public interface IViewManagerFactory : IAdaptable {
        IViewFactory DefaultViewFactory { get; set; }
    }

    internal class ViewManagerFactory : IViewManagerFactory {
        private IViewFactory _default;

        public IViewFactory DefaultViewFactory {
            get { return _default; }
            set { _default = value; }
        }
        public IAdaptable GetAdapter(Type adapter) {
            return adapter.IsInstanceOfType(this) ? this : null;
        }
    }

    // the pane used when no view factory is registered
    internal class PlainView : Panel, IPoderosaView {
        public Control AsControl() {
            return this;
        }
        public IAdaptable GetAdapter(Type adapter) {
            return adapter.IsInstanceOfType(this) ? this : null;
        }
    }
}
