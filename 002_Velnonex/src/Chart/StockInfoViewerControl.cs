using System;
using System.Drawing;
using System.Windows.Forms;

using Velnonex.Drawing;
using Velnonex.Environment;

using Brarevan;

namespace Velnonex.Chart {
	/// <summary>
	/// Base of the stand-alone board, price and tick controls: one document, its status painting,
	/// and dragging a price out of the control (for order entry by the host).
	/// </summary>
	public abstract class StockInfoViewerControl : UserControl {
		protected static WaitingMark _waitingMark = new WaitingMark();

		private VelnonexDocumentBase _document;
		/// <summary>
		/// The price under the left button press, or -1 when no drag is armed.
		/// </summary>
		protected int _draggingPrice;
		protected Point _dragStartPoint;

		public delegate void StartDragPriceHandler(StockInfoViewerControl sender, int price);
		/// <summary>
		/// Raised once per press when the pointer has moved far enough with a price armed.
		/// </summary>
		public event StartDragPriceHandler StartDragPrice;

		public StockInfoViewerControl(VelnonexDocumentBase document) {
			_document = document;
			_draggingPrice = -1;
		}

		protected void FireStartDragPrice(int price) {
			// Disarmed first, so further mouse moves of the same press do not start it again.
			_draggingPrice = -1;
			if (StartDragPrice != null)
				StartDragPrice(this, price);
		}

		//切断検出
		public virtual void SetDisconnectedStatus() {
			Invalidate();
		}

		/// <summary>
		/// True for every status except Complete: Loading shows the waiting mark, the others the
		/// document's status message in the middle.
		/// </summary>
		protected bool PaintIncompleteCases(PaintEventArgs args) {
			Graphics g = args.Graphics;
			switch (_document.DocumentStatus) {
				case VelnonexDocumentStatus.Complete:
					return false;
				case VelnonexDocumentStatus.Loading:
					int size = _waitingMark.Radius * 2;
					if (args.ClipRectangle.IntersectsWith(DrawingUtil.CenterPointToRect(DrawingUtil.RectCenterPoint(ClientRectangle), size, size))) {
						using (HighQualityDrawingSupport s = new HighQualityDrawingSupport(g)) {
							_waitingMark.Draw(g, DrawingUtil.RectCenterPoint(ClientRectangle), VelnonexPlugin.Instance.SansaPlatform.getRootTimer().getTick());
						}
					}
					return true;
				default:
					string msg = _document.DocumentStatusMessage;
					if (!string.IsNullOrEmpty(msg)) {
						Point c = DrawingUtil.RectCenterPoint(ClientRectangle);
						using (Brush br = new SolidBrush(ForeColor)) {
							DrawStringUtil.MiddleCenter(g, msg, Font, br, c.X, c.Y);
						}
					}
					return true;
			}
		}
	}
}
