/*
 * A data grid that offers each mouse-wheel delta to an optional PrivateMouseWheel handler before
 * its own scrolling.
 */
using System.Windows.Forms;

using Poderosa.Forms;
using Velnonex.Environment;
using Velnonex.Data;

namespace Velnonex.Forms {
    public class VelnonexDataGrid:DataGridView {
        public delegate bool MouseWheelDelegate(int delta);
        private MouseWheelDelegate _mouseWheel;
        public MouseWheelDelegate PrivateMouseWheel {
            get { return _mouseWheel; }
            set { _mouseWheel = value; }
        }

        protected override void OnMouseWheel(MouseEventArgs e) {
            bool res = _mouseWheel == null ? false : _mouseWheel(e.Delta);
            // The default wheel handling runs when no handler is set or the handler returns false;
            // true consumes the event.
            if (!res)
                base.OnMouseWheel(e);
        }
    }
}
