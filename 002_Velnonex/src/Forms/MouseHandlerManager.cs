using System.Windows.Forms;

namespace Velnonex.Forms {
	/// <summary>
	/// Mouse input of a VelnonexDefaultControl. A child control that covers the pane hands its
	/// mouse moves on through BypassMouseMove, so the pane still sees them.
	/// </summary>
	public class MouseHandlerManager {
		private VelnonexDefaultControl _owner;

		public MouseHandlerManager(VelnonexDefaultControl owner) {
			_owner = owner;
		}

		public void BypassMouseMove(MouseEventArgs e) {
			if(!_owner.IsDisposed)
				_owner.ProcessBypassedMouseMove(e);
		}
	}
}
