/*
 * Shows the live order board for one stock as a Windows Forms control. It draws the board with an
 * `ItaGraphics` object on a black, double-buffered surface. The control gives its `ItaDocument` a
 * notify delegate that wraps `RealTimeDataHandler`. When the document is Complete and its data's
 * change tag differs from the last one seen, the handler starts a graphics motion and invalidates
 * so `OnPaint` redraws. `ItaGraphics` must be assigned before resize, paint or mouse events
 * arrive, because those use it and the rectangle operator built from it. A left click on a price
 * level is reported through `SashineClick`, and dragging from it starts a price drag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

using Velnonex.Data;
using Velnonex.Drawing;
using Velnonex.Environment;

using Poderosa;

using Brarevan.LocationOperation;

namespace Velnonex.Chart {
    public class ItaControl : StockInfoViewerControl {
        private ItaDocument _document;
        private ItaGraphics _itaGraphics;
        private ItaGraphicsSettings _itaGraphicsSettings;
        private RectOp _rectangleOperator;

        public delegate void SashineClickDelegate(SashineMotion m);

        private DataThreadToMainThread _notifyDelegate;
        /// <summary>
        /// Copy of the change tag whose data was last passed to the graphics. `SetCurrentStock`
        /// replaces it with a fresh tag, so the comparison for the new stock starts over.
        /// </summary>
        private DataChangeTag _motionCount;

        private SashineClickDelegate _sashineClick;

        public ItaControl(ItaDocument document)
            : base(document) {
            // Optimized double buffering together with painting only in `WM_PAINT` avoids flicker
            // when the board is invalidated often.
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.BackColor = Color.Black;
            this.ForeColor = Color.White;

            _motionCount = new DataChangeTag();
            _notifyDelegate = new DataThreadToMainThread(this.RealTimeDataHandler);
            this._document = document;
            // Storing the delegate on the document links the data subscription back to
            // `RealTimeDataHandler`.
            this._document.NotifyDelegate = _notifyDelegate; // Velnonex.Data.IDataSubscriber

            VelnonexPlugin.Instance.SansaPlatform.AssureStart();
        }

        private void CreateRectangleOperator() {
            ItaGraphicsSettings s = _itaGraphicsSettings;
            // Eleven rows of pitch plus a margin above and below. With the default pitch 15 and
            // margin 3 this is 15*11 + 3*2 = 171 pixels.
            int graph_height = s.pitch.V * 11 + s.margin.V * 2;

            //マージンの外側でrectを縮小し、さらに上で指定したグラフ高さのエリアを切り出す
            this._rectangleOperator = new RectangleOperatorBuilder()
                .HCenter(280)
                .Shrink(5)
                .SplitFixed(SplitDir.Top, graph_height)
                .Append(this._itaGraphics.RectOp)
                .CloseBranch()
                .Finish();
        }

        public ItaDocument Document {
            get {
                return this._document;
            }
        }

        public ItaGraphics ItaGraphics {
            get {
                return _itaGraphics;
            }
            // Caches the settings and rebuilds the rectangle operator. The new operator gets an
            // actual rectangle only on the next `OnResize`.
            set {
                _itaGraphics = value;
                _itaGraphicsSettings = value.Settings;
                CreateRectangleOperator();
            }
        }

        public ItaGraphicsSettings ItaDrawingSettings {
            get {
                return _itaGraphicsSettings;
            }
        }

        public SashineClickDelegate SashineClick {
            get {
                return _sashineClick;
            }
            set {
                _sashineClick = value;
            }
        }

        /// <summary>
        /// The base is disposed first. Passing a null stock to the document then removes its
        /// realtime subscription.
        /// </summary>
        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
            if (disposing) {
                this._itaGraphics.Dispose();

                this._document.SetCurrentStock(null);
            }
        }

        public void SetCurrentStock(Stock stock) {
            // Selecting the stock already shown does nothing, which avoids resubscribing to the
            // same data.
            if (this._document.Stock == stock)
                return;
            _motionCount = new DataChangeTag();
            this._document.SetCurrentStock(stock);
            // If the data is already Complete it is shown at once; otherwise only a repaint is
            // requested, and `PaintIncompleteCases` handles the drawing.
            if (this._document.DocumentStatus == VelnonexDocumentStatus.Complete)
                this.RealTimeDataHandler();
            else
                this.Invalidate();
        }

        //切断検出
        public override void SetDisconnectedStatus() {
            // Clears the stock and unsubscribes before the base marks the control as disconnected.
            this._document.SetCurrentStock(null);
            base.SetDisconnectedStatus();
        }



        //----------------------------------------------


        protected override void OnHandleCreated(EventArgs e) {
            base.OnHandleCreated(e);
            // A notification that arrives before the handle exists is ignored by the handler, so
            // the handler runs again here to catch up.
            this.RealTimeDataHandler();
        }

        private void RealTimeDataHandler() {
            try {
                if (!this.IsHandleCreated)
                    return; //ウィンドウハンドルまだないとき，そもそもコントロールが存在したチャートウィンドウがクローズされたとき
                if (this._document.DocumentStatus != VelnonexDocumentStatus.Complete) {
                    this.Invalidate(); //クリアして再描画
                    return;
                }
                // Restarting the motion only on a changed tag keeps repeated notifications for the
                // same data from restarting the animation.
                if (!this._document.RealTimeIta.DataChangeTag.Equals(this._motionCount)) {

                    RealtimeIta itaasset = this._document.RealTimeIta;

                    this._itaGraphics.StartItaMotion(itaasset);
                    // `Let` copies the document's tag into the existing field, so the next
                    // comparison is made against the data just shown.
                    this._motionCount.Let(this._document.RealTimeIta.DataChangeTag);
                    this.Invalidate();
                }
            } catch (Exception ex)
            {
                // Exceptions are reported here so that a data notification never throws out of the
                // handler.
                RuntimeUtil.ReportException(ex);
            }
        }

        //--------------------------------
        //描画
        //--------------------------------
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Reapplies the layout chain to the new client area; the graphics' `Bound` used in
            // `OnPaint` comes from it.
            _rectangleOperator.Rect(this.ClientRectangle);
            this.Invalidate();
        }


        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            try {
                Graphics g = e.Graphics;

                // `PaintIncompleteCases` returns true when it has already drawn a state other than
                // Complete, such as empty or loading.
                if (PaintIncompleteCases(e))
                    return;

                Pen pen = new Pen(Color.LightGray, 2f);

                //縁取り
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

                // A 2-pixel light-gray rounded border with radius 5 is drawn around the graphics
                // bound. Smoothing is turned on only for this border and then reset.
                Rectangle r = _itaGraphics.Bound.Value;
                Velnonex.Drawing.RoundRectUtil.Draw(g, pen, r, 5);
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
                pen.Dispose();

                _itaGraphics.Paint(g, e.ClipRectangle);
            } catch (Exception ex) {
                RuntimeUtil.ReportException(ex);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e) {
            base.OnMouseDown(e);

            if (e.Button == MouseButtons.Left) {
                // `HitTest` yields null when no price level lies under the point, and then nothing
                // is recorded.
                SashineMotion m = _itaGraphics.HitTest(e.Location);
                if (m != null) {
                    // The price and start point recorded here are what `OnMouseMove` uses to
                    // decide when a drag begins.
                    this._draggingPrice = m.Sashine.Price;
                    this._dragStartPoint = e.Location;
                    if (this._sashineClick != null)
                        this._sashineClick(m);
                }
            }
        }

        protected override void OnMouseUp(MouseEventArgs e) {
            base.OnMouseUp(e);
            // A value of -1 means there is no drag candidate.
            if (e.Button == MouseButtons.Left)
                this._draggingPrice = -1;
        }


        //ドラッグ開始
        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);

            if (e.Button == MouseButtons.Left) {
                // Drag starts at a Manhattan distance of 6 pixels. For example, moving 4 pixels
                // right and 2 down gives 4 + 2 = 6, which starts the drag.
                if (this._draggingPrice != -1 &&
                    System.Math.Abs(e.X - this._dragStartPoint.X) + System.Math.Abs(e.Y - this._dragStartPoint.Y) >= 6
                ) {
                    this.FireStartDragPrice(this._draggingPrice);
                }
            }

            // Repaints only while the graphics report a hovered level that needs covering.
            if (_itaGraphics.CoverHoveredSashine)
                Invalidate();

        }

        


    }
}
