using System.Windows.Forms;

namespace Velnonex.Forms {
	/// <summary>
	/// Double-buffered pane that a VelnonexViewContent is shown in. It passes nothing to the
	/// content itself: the pane of the main window (VelnonexViewFactory.View) derives from it and
	/// does that.
	/// </summary>
	public class VelnonexDefaultControl : Control {
		private SplitMarkSupport _splitMark;
		private MouseHandlerManager _mouseHandlerManager;

		public VelnonexDefaultControl() {
			SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
			_splitMark = new SplitMarkSupport(this);
			_mouseHandlerManager = new MouseHandlerManager(this);
		}

		public SplitMarkSupport SplitMark {
			get {
				return _splitMark;
			}
		}
		public MouseHandlerManager MouseHandlerManager {
			get {
				return _mouseHandlerManager;
			}
		}

		/// <summary>
		/// A mouse move that a child control received, handled as if the pane had received it.
		/// </summary>
		internal void ProcessBypassedMouseMove(MouseEventArgs e) {
			OnMouseMove(e);
		}
	}
}
