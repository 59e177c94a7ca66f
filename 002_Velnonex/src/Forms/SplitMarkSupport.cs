using System.Drawing;
using System.Windows.Forms;

namespace Velnonex.Forms {
	/// <summary>
	/// The split mark of a pane: a bar at its bottom edge (Below, the pane splits into upper and
	/// lower) or at its right edge (Right, left and right). A content that covers the pane with a
	/// child control keeps a strip of the mark's size free at both ends while the mark is shown.
	/// The main window of this platform has a single pane, so nothing raises the mark and it
	/// stays None.
	/// </summary>
	public class SplitMarkSupport {
		public enum MarkState {
			None,
			Below,
			Right
		}

		// the mark's thickness at 96 dpi
		private const int MARK_THICKNESS = 8;
		private const int MARK_LENGTH = 24;

		private static bool _markSizeChecked;
		private static Size _markSizeTopBottom = new Size(MARK_LENGTH, MARK_THICKNESS);
		private static Size _markSizeLeftRight = new Size(MARK_THICKNESS, MARK_LENGTH);

		private Control _owner;
		private MarkState _state;

		public SplitMarkSupport(Control owner) {
			_owner = owner;
			_state = MarkState.None;
		}

		public bool IsSplitMarkVisible {
			get {
				return _state!=MarkState.None;
			}
		}
		public MarkState CurrentMarkState {
			get {
				return _state;
			}
		}

		public void ClearMark() {
			if(_state==MarkState.None)
				return;
			_state = MarkState.None;
			if(!_owner.IsDisposed)
				_owner.Invalidate();
		}

		/// <summary>
		/// Size of the mark at the top or bottom edge; valid after AssureMarkSizeChecked.
		/// </summary>
		public static Size MarkSizeTopBottom {
			get {
				return _markSizeTopBottom;
			}
		}
		/// <summary>
		/// Size of the mark at the left or right edge; valid after AssureMarkSizeChecked.
		/// </summary>
		public static Size MarkSizeLeftRight {
			get {
				return _markSizeLeftRight;
			}
		}

		/// <summary>
		/// Scales the mark sizes to the screen resolution of the control, once.
		/// </summary>
		public static void AssureMarkSizeChecked(Control c) {
			if(_markSizeChecked)
				return;
			using(Graphics g = c.CreateGraphics()) {
				float sx = g.DpiX / 96, sy = g.DpiY / 96;
				_markSizeTopBottom = new Size((int)(MARK_LENGTH * sx), (int)(MARK_THICKNESS * sy));
				_markSizeLeftRight = new Size((int)(MARK_THICKNESS * sx), (int)(MARK_LENGTH * sy));
			}
			_markSizeChecked = true;
		}
	}
}
