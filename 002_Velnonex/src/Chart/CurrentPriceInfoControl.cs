/*
 * Holds one stock's intraday trade data for a current-price display and draws it in a black,
 * non-focusable control. CurrentPriceInfoDocument registers itself with the data subscriber
 * manager for intraday data of the chosen stock. Its status moves from Empty to Loading to
 * Complete through the subscriber callbacks, and it sets IntraDayTrade from the provider only when
 * a subscription completes. CurrentPriceInfoControl paints through a CurrentPriceInfoGraphicsFX in
 * price-only layout. Once the document is Complete, a left press on the current price arms a price
 * drag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Velnonex.Environment;
using Velnonex.Data;
using Poderosa;

namespace Velnonex.Chart {
	public class CurrentPriceInfoDocument : VelnonexDocumentBase, IRealTimeDataSubscriber {
		private Stock _stock;
		private IntraDayTrade _intraDayTrade;
		public IntraDayTrade IntraDayTrade {
			get {
				return _intraDayTrade;
			}
		}
		/// <summary>
		/// Drops any earlier subscription before Init subscribes for the new stock, so the document
		/// is not left registered for the old one; passing null leaves it unsubscribed and Empty.
		/// </summary>
		public void SetCurrentStock(Stock stock) {
			if(_stock!=null) {
				VelnonexRoot.DataSubscriberManager.RemoveRealTimeSubscriber(this);
			}
			Init(stock);
		}
		private void Init(Stock stock) {
			_stock = stock;
			if(stock==null) {
				_intraDayTrade = null;
				_documentStatus = VelnonexDocumentStatus.Empty;
				return;
			}
			_documentStatus = VelnonexDocumentStatus.Loading;
			// Status stays Loading until SubscribeComplete or the failure callback runs;
			// IntraDayTrade keeps whatever value it had until then.
			VelnonexRoot.DataSubscriberManager.AddRealtimeSubscriber(this, new SubscribeRequest(stock , SubscribeDataKind.IntraDay));
		}

		#region IDocument インタフェース実装
		public void Dispose() {
			if(_stock!=null) {
				VelnonexRoot.DataSubscriberManager.RemoveRealTimeSubscriber(this);
			}
			_documentStatus = VelnonexDocumentStatus.Empty;
		}
		#endregion

		#region IStockBasedDataSubscriber

		void IStockBasedDataSubscriber.NotifyStartReload() {
			_documentStatus = VelnonexDocumentStatus.Loading;
		}
		void IStockBasedDataSubscriber.NotifyPartialSubscribe(Stock stock, SubscribeDataKind kind, AsyncOpResult result) {
			if(result==AsyncOpResult.Async) {
				_documentStatus = VelnonexDocumentStatus.Loading;
			}
		}
		void IStockBasedDataSubscriber.SubscribeComplete() {
			// IntraDayTrade is assigned only here, so it stays null until a subscription has
			// completed; the control dereferences it only while the status is Complete.
			_intraDayTrade = VelnonexRoot.IntraDayTradeProvider.Lookup(_stock);
			_documentStatus = VelnonexDocumentStatus.Complete;
		}
		void IStockBasedDataSubscriber.SubscribeFailed(string reason) {
			this.DefaultSubscribeFailed(reason); 
		}
		#endregion

		#region IRealTimeDataSubscriber
		//価格情報は間引かず
		int IRealTimeDataSubscriber.ThinningTime {
			get {
				return 0;
			}
		}
		void IRealTimeDataSubscriber.RealTimeProcess(DataProcessArg arg) {}
		#endregion IRealTimeDataSubscriber

	}


	public class CurrentPriceInfoControl : StockInfoViewerControl {
		private CurrentPriceInfoGraphicsFX _drawing;
		private CurrentPriceInfoDocument _document;
		

		public CurrentPriceInfoControl(CurrentPriceInfoDocument doc) : base(doc) {
			_document = doc;
			// Uses the price-only FX layout, so only the price band is laid out and painted.
			_drawing = new CurrentPriceInfoGraphicsFX(this, VelnonexPlugin.Instance.SansaPlatform, VelnonexRoot.FixedPreferences.Chart.CurrentPriceInfoGraphicsSettings , CurrentPriceInfoGraphicsFX.LayoutT.PriceOnly);

			BackColor = Color.Black;
			ForeColor = Color.White;

			SetStyle(ControlStyles.Selectable , false);
			// Double buffering with all painting done in WM_PAINT avoids flicker from the frequent
			// redraws, and turning off Selectable keeps the control from taking focus.
			SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
		}

		#region 描画
		public CurrentPriceInfoGraphicsFX Drawing {
			get {
				return _drawing;
			}
		}
		protected override void OnResize(EventArgs e) {
			base.OnResize (e);

			// Hands the new client area to the drawing's rectangle operator so its regions are
			// recomputed before the full repaint.
			_drawing.RectOp.Rect(this.ClientRectangle);
			Invalidate();
		}
		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint (e);

			try {
				Graphics g = e.Graphics;
				// When the base control has painted the not-ready case itself, the price drawing
				// is skipped.
				if(PaintIncompleteCases(e))
					return;

				_drawing.Paint(g , e.ClipRectangle);
			}catch(Exception ex) {RuntimeUtil.ReportException(ex);}

		}
		#endregion

		#region マウスイベントの処理
		protected override void OnMouseDown(MouseEventArgs e) {
			base.OnMouseDown (e);
		
			// The Complete check comes first because only then is IntraDayTrade set; an empty
			// current price arms no drag.
			if(e.Button==MouseButtons.Left && _document.DocumentStatus == VelnonexDocumentStatus.Complete) {
				CurrentPriceInfo info = _document.IntraDayTrade.CurrentPriceInfo;
				if(!info.CurrentPrice.IsEmpty) {
					_draggingPrice = info.CurrentPrice.Value;
					_dragStartPoint = e.Location;
				}
			}
		}
		protected override void OnMouseUp(MouseEventArgs e) {
			base.OnMouseUp (e);
			if(e.Button==MouseButtons.Left) {
				// -1 marks that no drag is armed.
				_draggingPrice = -1;
			}
		}

		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove (e);
			// Distance is measured as |dx| + |dy| from the press point: from (10,10) a move to
			// (13,12) gives 5 and fires the drag, while (14,12) gives 6 and does not.
			if(e.Button==MouseButtons.Left && _draggingPrice!=-1 && Math.Abs(e.X - _dragStartPoint.X) + Math.Abs(e.Y - _dragStartPoint.Y) < 6) {//ドラッグライン内での移動ならOK
				FireStartDragPrice(_draggingPrice);
			}
		}

		#endregion

	}

}
