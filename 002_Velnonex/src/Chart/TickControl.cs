/*
 * Shows a stock's intraday ticks in a black, non-selectable, double-buffered control. The assigned
 * TickGraphics does the layout and painting, and the control feeds it the document's time and
 * sales on document events and resizes. A left press on a price row followed by a short drag
 * starts a price drag.
 */
using System;
using Poderosa.Document;

using Velnonex.Data;
using Velnonex.Environment;

using System.Windows.Forms;
using System.Drawing;


namespace Velnonex.Chart {
	public class TickControl : StockInfoViewerControl {
		private TickGraphics _drawing;
		private CurrentPriceInfoDocument _document;
		private int _tickCount;
		public TickControl(CurrentPriceInfoDocument doc) : base(doc) {
			_document = doc;
			BackColor = Color.Black;
			ForeColor = Color.White;
			this.SetStyle(ControlStyles.Selectable, false);
			this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
		}

		/// <summary>
		/// Must be assigned before the control is resized, painted or gets DocumentEvent, because
		/// those use it without a null check.
		/// </summary>
		public TickGraphics TickGraphics {
			get {
				return _drawing;
			}
			set {
				_drawing = value;
			}
		}

		/// <summary>
		/// Motion restarts only when the tick count has changed, so events without new ticks do
		/// nothing; this path passes true, while a resize passes false.
		/// </summary>
		public void DocumentEvent() {
			if (_document.DocumentStatus==VelnonexDocumentStatus.Complete) {
				IntraDayTrade trade = _document.IntraDayTrade;
				if (_tickCount!=trade.TimeAndSales.Count) {
					_drawing.StartMotion(trade.TimeAndSales, trade.Stock, true);
					_tickCount = trade.TimeAndSales.Count;
				}
			}
		}

		protected override void OnResize(EventArgs e) {
			base.OnResize(e);
			// The layout is refreshed on every resize, but motion restarts only when the document
			// is Complete.
			_drawing.RectOp.Rect(ClientRectangle);
			if (_document.DocumentStatus==VelnonexDocumentStatus.Complete)
				_drawing.StartMotion(_document.IntraDayTrade.TimeAndSales, _document.IntraDayTrade.Stock, false);
		}

		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint(e);
			try {
				System.Drawing.Graphics g = e.Graphics;
				if (PaintIncompleteCases(e))
					return;
				_drawing.Paint(g, e.ClipRectangle);
			}
			catch (Exception ex) {
				Poderosa.RuntimeUtil.ReportException(ex);
			}
		}

		protected override void OnMouseDown(MouseEventArgs e) {
			base.OnMouseDown(e);
			if (e.Button==MouseButtons.Left) {
				int index = _drawing.PriceHitTest(e.Location);
				if (index!=-1) {
					_draggingPrice = index;
					_dragStartPoint = e.Location;
				}
			}
		}

		protected override void OnMouseUp(MouseEventArgs e) {
			base.OnMouseUp(e);
			if (e.Button==MouseButtons.Left)
				_draggingPrice = -1;
		}

		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);
			if (e.Button==MouseButtons.Left && _draggingPrice!=-1) {
				// A drag starts once the horizontal plus vertical distance from the press point
				// reaches 6 pixels, for example 4 right and 2 down.
				if (Math.Abs(e.X-_dragStartPoint.X)+Math.Abs(e.Y-_dragStartPoint.Y) >= 6) {
					FireStartDragPrice(_draggingPrice);
				}
			}

		}

	}


}
