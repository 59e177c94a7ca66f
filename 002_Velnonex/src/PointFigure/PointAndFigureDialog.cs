/*
 * Shows a point-and-figure chart of a stock's quote in a modeless sizable dialog, with a pitch
 * selector and a horizontal scroll bar. On load and whenever the pitch changes, UpdateData
 * rebuilds the point-and-figure quote from the most recent source candles and hands it to
 * PointAndFigureControl. The scroll bar is then reset to the newest column. Scrolling moves the
 * drawing's DisplayPosition and recomputes its scale. The control wraps PFDrawing, sizes its
 * vertical scroll area from the required height, and passes the scroll offset into painting.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Velnonex.Data;
using Velnonex.Values;
using Velnonex.Drawing;
using Velnonex.Forms;
using Velnonex.Environment;
using Poderosa.Forms;
using Brarevan.Forms;

namespace Velnonex.PointFigure {
	public class PointAndFigureDialog : Form {
		PointAndFigureControl _view;
		BrarevanHScrollBar _scrollBar;
		Label _pitchLabel;
		ComboBox _pitchBox;
		Stock _stock;
		Quote _originalQuote;
		Quote _pointAndFigureQuote;

		public PointAndFigureDialog(Stock stock, Quote quote) {
			FormUtil.AdjustStyleForModelessSizableDialog(this, VelnonexPlugin.Instance.ActivePoderosaWindow.AsForm());
			_stock = stock;
			_originalQuote = quote;

			ClientSize = new Size(640, 640);
			Text = String.Format("ポイント＆フィギュア - {0} {1}足", stock.Profile.Name, quote.UnitAsString );

			_scrollBar = new BrarevanHScrollBar();
			_scrollBar.ScrollValueUIChanged += new EventHandler(OnScrollBarChanged);
			_scrollBar.AsControl.Dock = DockStyle.Bottom;
			_view = new PointAndFigureControl();
			_view.Dock = DockStyle.Fill;
			_view.Location = new Point(0, 24);
			_view.Size =  new Size(ClientSize.Width, ClientSize.Height - 24 - _scrollBar.AsControl.Height);
			_view.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			_pitchLabel = FormUtil.CreateLabel("ピッチ(&P)");
			_pitchLabel.Location = new Point(8, 2);
			_pitchLabel.Size = new Size(60, 19);
			_pitchBox = FormUtil.CreateComboBox(ListPitchCandidates(stock, quote));
			_pitchBox.Location = new Point(68, 2);
			_pitchBox.Size = new Size(48, 19);
			// The selection is set before the handler is attached, so no rebuild happens here; the
			// first one runs in OnLoad. Index 3 is ten times the base pitch.
			_pitchBox.SelectedIndex = 3; //悩ましい値
			_pitchBox.SelectedIndexChanged += delegate(object sender, EventArgs args) {
				UpdateData();
				};

			Controls.Add(_view);
			Controls.Add(_scrollBar.AsControl);
			Controls.Add(_pitchLabel);
			Controls.Add(_pitchBox);
			}

		/// <summary>
		/// A market index uses a base of 1, which UpdateData later multiplies by 100. Otherwise the
		/// base is the difference between MarketUtil.YobineIncrement for the lowest low and that
		/// low. Candidates are 1, 3, 5, 10, 25, 50 and 100 times the base, for example 5, 15, 25,
		/// 50, 125, 250 and 500 for a base of 5.
		/// </summary>
		static string[] ListPitchCandidates(Stock stock, Quote quote) {
			int min;
			if(stock.Profile is MarketIndex) min = 1;
			else {
				int min0 = Int32.MaxValue;
				for(int i = 0; i < quote.Count; i++) {
					min0 = Math.Min(min0, quote.CandleAt(i).Low);
					}
				min = MarketUtil.YobineIncrement(stock, min0) - min0;
				}
			return new string[]{min.ToString(), (min*3).ToString(), (min*5).ToString(), (min*10).ToString(), (min*25).ToString(), (min*50).ToString(), (min*100).ToString()};
			}

		private void UpdateData() {
			Quote src = _originalQuote;
			// Up to 1000 trailing candles are converted. Capping at Count - 1 keeps one earlier
			// candle, whose close decides the starting direction. Example: 1500 candles convert
			// 500..1499 and compare 500 with 499.
			int target = Math.Min(1000, src.Count-1);
			int pitch = Int32.Parse(_pitchBox.SelectedItem as String);
			if(_stock.Profile is MarketIndex) pitch *= 100;
			_pointAndFigureQuote = PFQuoteGenerator.GeneratePointAndFigure(new SubseqQuote(src, src.Count - target, target), pitch, src.CandleAt(src.Count - target).Close > src.CandleAt(src.Count - target - 1).Close);
			_view.SetData(_stock, _pointAndFigureQuote, pitch);
			AdjustScrollBar();
			}

		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);
			UpdateData();
			}

		protected override void OnResize(EventArgs e) {
			base.OnResize(e);
			AdjustScrollBar();
			}

		/// <summary>
		/// The range is the number of whole columns that fit in the view width against the column
		/// count. Jumping to the maximum fires the change event, which shows the newest columns.
		/// </summary>
		void AdjustScrollBar() {
			if(_pointAndFigureQuote == null) return;
			_scrollBar.SetRange(_view.Width/VelnonexRoot.FixedPreferences.Chart.PointAndFigureDrawingSettings.cellWidth.V, _pointAndFigureQuote.Count);
			_scrollBar.SetValueToMaximumWithEvent();
			}

		void OnScrollBarChanged(object sender, EventArgs args) {
			_view.PFDrawing.DisplayPosition = _scrollBar.ScrollEndPosition;
			_view.ManualResize();
			}
		}

	public class PointAndFigureControl : UserControl {
		private PFDrawing _drawing;
		private PFDrawingSettings _settings;

		public PointAndFigureControl() { 
			_settings = VelnonexRoot.FixedPreferences.Chart.PointAndFigureDrawingSettings;
			_drawing = new PFDrawing(this, null, _settings);
			
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			BackColor = VelnonexRoot.FixedPreferences.Chart.DefaultBackColor;
			VScroll = true;
			AutoScroll = true;
			}

		public PFDrawing PFDrawing { get {return _drawing;} }

		/// <summary>
		/// The newest column is placed at the right edge before the scale is rebuilt.
		/// </summary>
		public void SetData(Stock stock, Quote quote, int pitch) {
			_drawing.SetChartData(stock, quote, pitch);
			_drawing.DisplayPosition = quote.Count - 1;
			ManualResize();
			}

		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
			if(disposing) _drawing.Dispose(); //スタティックなグラッフィック要素しか持っていないのでキャッシュクリアは不要
			}

		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint(e);
			// AutoScrollPosition.Y is zero or negative when scrolled, so negating it gives the
			// positive offset that the drawing subtracts from every y.
			_drawing.ScrollOffsetY = - AutoScrollPosition.Y;
			_drawing.Paint(e.Graphics, e.ClipRectangle);
			}

		protected override void OnResize(EventArgs e) {
			base.OnResize(e);
			// The split rectangles are refreshed on every resize, even before any data is set.
			_drawing.RectOp.Rect(ClientRectangle);
			if(_drawing.Quote == null) return; //まだ作成中
			ManualResize();
			}

		public void ManualResize() {
			_drawing.DataUpdateDirect();
			// RequiredHeight is read after DataUpdateDirect, and only the height sets the scroll
			// size; the width stays equal to the client, so there is no horizontal auto-scroll.
			AutoScrollMinSize = new Size(ClientSize.Width, _drawing.ScaleInfo.RequiredHeight);
			}

		}


	}
