/*
 * Renders a candlestick chart onto a control. The control is split into time-label, price-label,
 * oscillator, volume and chart-body rectangles. BuildScaleInfo runs FillPriceRange to gather
 * price, volume and oscillator ranges over the columns that fit, turns them into LinearTranslators
 * kept in ChartScaleInfo, and lays out sticky leaves. Paint then uses those translators to draw
 * grid lines, candles, indicators, time delimiters, the mouse tracking line, figures and stickies.
 * Columns are walked right to left from _displayPosition, candlePitch pixels at a time, through
 * ChartSectionInfo.MovePrev. Most drawing reads _data without a null check, so SetChartDataSource
 * supplies a data source before painting.
 */
using Velnonex.Chart;
using Poderosa;
using Velnonex.Values;
using Brarevan.LocationOperation;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Velnonex.Data;
using Velnonex.Forms;
using Sansa.Runtime;
using Brarevan;
using Velnonex.Drawing;
using System.Collections.Generic;
using Poderosa.Util;

namespace Velnonex.Chart {
	/// <summary>
	/// Subclass of ViewContentGraphics: the constructor hands _scaleInfo to base.Init, and Paint,
	/// BuildScaleInfo, InvalidateForDataAnimationTick and Dispose override base members.
	/// </summary>
	public class ChartDrawing : ViewContentGraphics {

		private ChartDrawingSettings _settings;

		/// <summary>
		/// Switches brushes and candle routines between screen and printer output;
		/// ReloadCandleSettings reads it to pick colors, and the setter does not call it.
		/// </summary>
		private ChartDrawingMode _drawingMode;

		/// <summary>
		/// Null until SetChartDataSource is called; all painting and hit testing read it.
		/// </summary>
		private IChartDataSource _data;

		/// <summary>
		/// Built once per data source in SetChartDataSource and drawn as the header text when
		/// drawHeader is set.
		/// </summary>
		private string _detailedStockDescription;
		
		/// <summary>
		/// _candleDrawing and _highlightCandleDrawing draw normal and highlighted candles;
		/// _volumeDrawing draws volume bars; ReloadCandleSettings resets the colors of all three.
		/// </summary>
		private CandleDrawing _candleDrawing;
		private CandleDrawing _highlightCandleDrawing;
		private CandleDrawing _volumeDrawing;
		/// <summary>
		/// Scratch object reused by DrawCandle and DrawChartExtra; each use first loads it with
		/// Let, so no value carries over between candles.
		/// </summary>
		private FXCandle _fxCandle = new FXCandle();

		private IndicatorFigureDrawing _figureDrawing;

		/// <summary>
		/// Holds the price, volume and oscillator translators that BuildScaleInfo writes and every
		/// drawing method reads.
		/// </summary>
		private ChartScaleInfo _scaleInfo;
		
        /// <summary>
        /// Chart position of the rightmost column; every right-to-left walk over columns starts
        /// here.
        /// </summary>
        private CHARTPOSITION _displayPosition;

		private IndicatorFigureDrawingPosition _figureDrawingPosition;

		/// <summary>
		/// These BRect objects are handed to ProbeBRect in the constructor and are never replaced,
		/// so their bounds always reflect the latest layout.
		/// </summary>
		private BRect _timeLabelLocation;
		private BRect _priceLabelLocation, _mainLocation, _oscillatorLocation, _volumeLocation, _chartBodyLocation;

		//pictures boundary frame
		private BRect _outBoundRect;

		/// <summary>
		/// Screen positions of the horizontal price line and vertical time line, with -1 meaning no
		/// line.
		/// </summary>
		private MouseTrackingLinePosition _mousePriceLine, _mouseTimeLine;

		private LocalSettings _localSettings;
		public ChartDrawing(Control control, IPlatformBridge platform, ChartDrawingSettings settings) : base(platform, control) {
			_settings = settings;
			_drawingMode = ChartDrawingMode.Display;
			_localSettings = new LocalSettings();
			_scaleInfo = new ChartScaleInfo(this);
			_figureDrawing = new IndicatorFigureDrawing();
			_figureDrawingPosition = new IndicatorFigureDrawingPosition();
			_timeLabelLocation = new BRect();
			_priceLabelLocation = new BRect();
			_mainLocation = new BRect();
			_oscillatorLocation = new BRect();
			_volumeLocation = new BRect();
			_chartBodyLocation = new BRect();
			_outBoundRect = new BRect();

			_mousePriceLine = new MouseTrackingLinePosition();
			_mouseTimeLine = new MouseTrackingLinePosition();

			_candleDrawing = new CandleDrawing();
			_highlightCandleDrawing = new CandleDrawing();
			_volumeDrawing = new CandleDrawing();

			// Layout order: a timeLabelHeight strip comes off the bottom, then a priceLabelWidth
			// strip off the right, and the rest is the main area. The oscillator strip comes off
			// the bottom of main, then the volume strip, and what is left is the chart body. The
			// RuntimeInt lambdas are read at layout time, so changes to oscillator areas or
			// volumeAreaHeight take effect on the next layout.
			_rectangleOperator = new RectangleOperatorBuilder().
				SplitFixed(SplitDir.Bottom, _settings.timeLabelHeight.V, 0).ProbeBRect(_timeLabelLocation).CloseBranch().
				SplitFixed(SplitDir.Right, _settings.priceLabelWidth.V, 80).ProbeBRect(_priceLabelLocation).CloseBranch().
				ProbeBRect(_mainLocation).
				SplitFixed(SplitDir.Bottom, new RectOp.RuntimeInt(() => TotalOscillatorHeight()), new RectOp.RuntimeInt(() => TotalOscillatorHeight() * 2)).ProbeBRect(_oscillatorLocation).CloseBranch().
				SplitFixed(SplitDir.Bottom, new RectOp.RuntimeInt(() => _localSettings.volumeAreaHeight), new RectOp.RuntimeInt(() => _localSettings.volumeAreaHeight * 2)).ProbeBRect(_volumeLocation).CloseBranch().
				ProbeBRect(_chartBodyLocation).
				Finish();

			// Runs after every field is built, because the base class is given _scaleInfo here.
			base.Init(_scaleInfo);
			
			
		}

		public ChartScaleInfo ChartScaleInfo {
			get {
				return _scaleInfo;
			}
		}

		public ChartDrawingSettings ChartDrawingSettings {
			get {
				return _settings;
			}
		}

		public IndicatorFigureDrawingPosition FigureDrawingPosition {
			get {
				return _figureDrawingPosition;
			}
		}

		/// <summary>
		/// With figure drawing on, the rectangle is sized from the settings width and the height of
		/// the last figure paint, placed by _figureDrawingPosition inside _outBoundRect. With it
		/// off, it is a fixed 20-pixel-high strip, the same spot DrawIndicatorFigures uses for the
		/// minimized state.
		/// </summary>
		public Rectangle FigureAreaRect {
			get {
				if (_localSettings.enableFigureDrawing) {
					Size size = new Size(_figureDrawing.Settings.width.V, _figureDrawing.LastPaintHeight);
					return new Rectangle(_figureDrawingPosition.GetDrawPoint(_outBoundRect, size), size);
				} else {
					return new Rectangle(new Point(_outBoundRect.Left + 284, 4), new Size(_figureDrawing.Settings.width.V, 20));
				}
			}
		}

		public BRect MainLocation {
			get {
				return _mainLocation;
			}
		}

		public BRect OutBoundRect {
			get {
				return _outBoundRect;
			}
		}

		public LocalSettings ChartLocalSettings {
			get {
				return _localSettings;
			}
		}
		
		public CHARTPOSITION DisplayPosition {
			get {
				return _displayPosition;
			}
			set {
				_displayPosition = value;
			}
		}

        /// <summary>
        /// Counts how many columns fit. Example: body width 600, priceLabelWidth 80 and pitch 8
        /// give (600 - 80) / 8 + 1 = 66. An empty body or a non-positive result gives 1.
        /// </summary>
        public int GetMaxCandleCount() {
			if (_chartBodyLocation.IsEmpty)
				return 1;

			return Math.Max(1, (_chartBodyLocation.Width  - _settings.priceLabelWidth.V)/_settings.candlePitch  + 1);
        }

		public IChartDataSource ChartDataSource {
			get {
				return _data;
			}
		}

		/// <summary>
		/// Sums the heights of visible oscillator areas only; the layout lambda uses this as the
		/// oscillator strip height. Example: areas of 60 (visible) and 40 (hidden) give 60.
		/// </summary>
		public int TotalOscillatorHeight() {
			int r = 0;
			foreach (OscillatorArea osc in _localSettings.oscillatorArea) {
				if (osc.visible)
					r += osc.height;
			}
			return r;
		}

		public int VisibleOscillatorGroupCount {
			get {
				int r = 0;
				for (int i = 0; i < _localSettings.oscillatorArea.Count; i++) {
					if (_localSettings.oscillatorArea[i].visible)
						r++;
				}

				return r;
			}
		}

		public ChartDrawingMode DrawingMode {
			get {
				return _drawingMode;
			}
			set {
				_drawingMode = value;
			}
		}

		



		/// <summary>
		/// Passing null only clears _data and leaves local settings as they were. For a real
		/// source, the oscillator areas are rebuilt first and the view jumps to the section's last
		/// position. The volume height and candle appearance are then parsed from the source
		/// schema, with _settings.volumeAreaHeight and CandleAppearance.Normal passed as fallbacks.
		/// Finally, candle colors are reloaded.
		/// </summary>
		public void SetChartDataSource(IChartDataSource ds) {
			_data = ds;
			
			if (ds!=null) {
				ResetOscillatorGroups(ds.OscillatorGroupSet);
				_displayPosition = ds.SectionInfo.LastPosition;

				_detailedStockDescription = (ds.Stock == null)? "":FormatDetailedStockDescription(ds.Stock);


				_localSettings.volumeAreaHeight = Poderosa.ParseUtil.ParseInt(ds.SourceSchema.VolumeHeightInfo.Value, _settings.volumeAreaHeight.V);
				_localSettings.candleAppearance = Poderosa.ParseUtil.ParseEnum<CandleAppearance>(ds.SourceSchema.CandleAppearance.Value, CandleAppearance.Normal);
				this.ReloadCandleSettings();
			}
		}

		/// <summary>
		/// Creates one area per group in group order. DrawOscillatorLines and BuildScaleInfo rely
		/// on area i matching OscillatorGroupSet[i]. An area is visible only when its height is
		/// positive and the group has a visible member.
		/// </summary>
		public void ResetOscillatorGroups(RuntimeOscillatorGroupSet groups) {
			_localSettings.oscillatorArea.Clear();
			for (int i = 0; i < groups.Count; i++) {
				OscillatorArea area = new OscillatorArea();
				RuntimeOscillatorGroup g = groups[i];
				area.height = g.Height;
				area.visible = (area.height > 0 && g.VisibleAny);
				_localSettings.oscillatorArea.Add(area);
			}
		}

		public override void Dispose() {
			if (_candleDrawing != null)
				_candleDrawing.Dispose();
			if (_highlightCandleDrawing != null)
				_highlightCandleDrawing.Dispose();
			if(_volumeDrawing != null)
				_volumeDrawing.Dispose();
		}

		/// <summary>
		/// Invalidates only the rightmost column, full control height, which is where the latest
		/// candle's animated offset from CurrentPriceEffect is drawn. Example: body right 500 and
		/// pitch 8 give the strip x = 492, width 8.
		/// </summary>
		protected override void InvalidateForDataAnimationTick() {
			if (!_chartBodyLocation.IsEmpty && _container != null) {
				int x = _chartBodyLocation.Right - _settings.candlePitch;
				_container.Invalidate(new Rectangle(x, 0, _settings.candlePitch, _container.Height)); //get right part of picture-frame
			}
		}

		/// <summary>
		/// The sticky tag list is cleared because the first body pass refills it on every paint.
		/// Grid lines, candles and bars, then indicator lines are drawn only when the clip touches
		/// the chart body. The mouse line, time lines, figures and stickies follow, so they sit on
		/// top.
		/// </summary>
		public override void Paint(Graphics g, Rectangle clip) {
			g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.None;
			_stickyDrawingTagList.Clear();

			if (_chartBodyLocation.IntersectsWith(ref clip)) {
				DrawPriceLines(g);

				if (_localSettings.drawHeader) {
					g.DrawString(_detailedStockDescription, _settings.stockInfoFont.F, _settings.priceLabelColor.B, (float)_settings.detailedStockInfoX.V, 7);
				}

				DrawVolumeLines(g);
				DrawOscillatorLines(g);


				DrawChartBody(g, ref clip, ChartDrawPath.First_CandleAndBar);

				DrawChartBody(g, ref clip, ChartDrawPath.Second_Line);


			}
			if (_localSettings.enableMouseTrackingLine)
				DrawMouseTrackingLine(g);

			DrawTimeLines(g);//add time information under the time line

			DrawIndicatorFigures(g,ref clip); //"figure" on the left above

			// Tags were added right to left, so walking the list backwards draws the leftmost
			// first and the rightmost last, on top.
			for (int i = _stickyDrawingTagList.Count-1; i>=0; i--) {
				StickyDrawingTag tag = _stickyDrawingTagList[i];
				DrawChartSticky(g, tag.x, tag.candle, tag.leafList);
			}

			



		}

		/// <summary>
		/// Gridlines start at the largest multiple of the unit not above MinPrice and run until
		/// MaxPrice plus one unit. Example: MinPrice 1023 and unit 50 start at 1000 and step 1050,
		/// 1100 and so on. Lines outside the body's vertical span are skipped, and labels are
		/// centered on each line in the price-label column.
		/// </summary>
		private void DrawPriceLines(Graphics g) {
			if (_scaleInfo.PriceTranslator == null)
				return;

			GraphScaleUnit gum = _scaleInfo.PriceScaleUnit;
			int u = (int)gum.ToValue();
			int v = u * (int)Math.Floor(_scaleInfo.MinPrice / u);

			Pen pen = _settings.priceLineStyle.P;


			Brush br = _drawingMode==ChartDrawingMode.Display? _settings.priceLabelColor.B : _settings.defaultPrinterBrush.B;
			float fho = DrawStringUtil.GetFontHeight(_settings.priceLabelFont.F, g);
			float rx = _chartBodyLocation.Right;

			AbstractStockProfile profile = _data.Stock.Profile;
			// If the unit converted to a real price has a fractional part, labels go through
			// FormatPrice; otherwise the plain ToRealPriceD value is printed.
			bool dd =HasDecimal(profile.ToRealPriceD(_scaleInfo.PriceScaleUnit.ToValue()));
			for (; v < _scaleInfo.MaxPrice + u; v += u) {
				int y = (int)_scaleInfo.PriceTranslator.Translate(v);
				if (_chartBodyLocation.ContainsY(y)) {
					g.DrawLine(pen, _chartBodyLocation.Left, y, rx, y);
					g.DrawString((dd?profile.FormatPrice(v):profile.ToRealPriceD(v).ToString()), _settings.priceLabelFont.F, br, rx, y - fho / 2);
				}
			}
		}

		/// <summary>
		/// Example: 2.5 gives true and 3.0 gives false.
		/// </summary>
		private static bool HasDecimal(double value) {
			return (Math.Truncate(value) != value);
		}

		/// <summary>
		/// Returns early when there is no volume or no volume strip, and that check comes before
		/// the translator is used. Lines step from 0 by the unit up to MaxVolume plus one unit.
		/// Example: unit 1000 and max 3500 give 0, 1000, 2000, 3000 and 4000. The zero level gets a
		/// label but no line.
		/// </summary>
		private void DrawVolumeLines(Graphics g) {
			if (_scaleInfo.MaxVolume==0 || _volumeLocation.IsEmpty)
				return;

			double u = _scaleInfo.VolumeScaleUnit.ToValue();
			double v = 0;

			Pen pen = _settings.volumeLineStyle.P;

			Brush br = _drawingMode == ChartDrawingMode.Display ? _settings.volumeLabelColor.B : _settings.defaultPrinterBrush.B;
			float fho = DrawStringUtil.GetFontHeight(_settings.volumeLabelFont.F, g);
			float rx = _volumeLocation.Right;

			for (; v < _scaleInfo.MaxVolume + u; v += u) {
				int y = (int)_scaleInfo.VolumeTranslator.Translate(v);
				if (_volumeLocation.ContainsY(y)) {
					if (v!=0)
						g.DrawLine(pen, _volumeLocation.Left, y, rx, y);
					g.DrawString(MarketUtil.FormatUnitScale((int)v), _settings.volumeLabelFont.F, br, rx, y - fho / 2);
				}
			}
		}

		/// <summary>
		/// Each group with a translator gets three lines: the margin below its top, its middle, and
		/// the margin above its bottom. Example: top 400, height 80 and margin 5 give lines at 405,
		/// 440 and 475, with max and min labels centered 12 pixels right of the body. y0 advances
		/// only past visible areas, matching the stacking in BuildScaleInfo.
		/// </summary>
		private void DrawOscillatorLines(Graphics g) {
			if (_oscillatorLocation.IsEmpty)
				return;

			float fho = DrawStringUtil.GetFontHeight(_settings.oscillatorScaleFont.F, g);
            int y0 = _oscillatorLocation.Top;
			int m = _settings.oscillatorMargin.V ;
			for (int i = 0; i < _localSettings.oscillatorArea.Count; i++) {
				OscillatorArea a = _localSettings.oscillatorArea[i];
				LinearTranslator tr = _scaleInfo.OscillatorTranslators[i];
				if (tr != null) {
					RuntimeOscillatorGroup g0 = _data.OscillatorGroupSet[i];
					Pen pen = _settings.oscillatorScalePen.P;

					// A new brush is made for each group and disposed at the end of the group.
					Brush br = _drawingMode == ChartDrawingMode.Display? new SolidBrush(_settings.oscillatorScalePen.Color) : new SolidBrush(_settings.defaultPrinterBrush.col);
					float rx = _oscillatorLocation.Right;
					g.DrawLine(pen, _oscillatorLocation.Left, y0 + m, rx, y0 + m);
					DrawStringUtil.MiddleCenter(g, g0.MaxValueString, _settings.oscillatorScaleFont.F, br, (int)rx + 12, y0 + m);

					g.DrawLine(pen, _oscillatorLocation.Left, y0 + a.height / 2, rx, y0 + a.height / 2);

					g.DrawLine(pen, _oscillatorLocation.Left, y0 + a.height - m , rx, y0 + a.height - m);
					DrawStringUtil.MiddleCenter(g, g0.MinValueString, _settings.oscillatorScaleFont.F, br, (int)rx + 12, y0 + a.height - m);

					br.Dispose();
				}
				if (a.visible)
					y0 += a.height;

			}
		}

		/// <summary>
		/// Columns are drawn right to left, and each delimiter line sits at the left edge of its
		/// column.
		/// </summary>
		private void DrawTimeLines(Graphics g) {
			ChartSectionInfo chartSecInfo = _data.SectionInfo;
			CHARTPOSITION pos = _displayPosition;
			if (chartSecInfo.IsEmpty || pos.IsEmpty)
				return;

			int dateOrTime;
			int dataIndex;
			string time;
			int x = _chartBodyLocation.Right; //start x (coordinate value) in the graph (chart body) part
			Pen pen = _settings.timeLineStyle.P;
			Brush br = _drawingMode == ChartDrawingMode.Display ? _settings.timeLabelColor.B : _settings.defaultPrinterBrush.B;

			dataIndex = pos.ToDataIndexSoft();

			// When the rightmost column is the last data index, the next period's time is checked.
			// If it needs a delimiter, that delimiter is drawn at the body's right edge, the left
			// edge of the column after the data.
			if (dataIndex == _data.SectionInfo.GetDataLength() - 1) {
				dateOrTime = _data.GetNextDateOrTimeAt(pos);
				if (dateOrTime != -1) {
					if (_data.IsTimeDelimiterRequired(dataIndex + 1, out time)) {
						DrawTimeLineAndLabel(g, pen, br, x, time);
					}
				}
					
			}

			// x is decremented before drawing, so the column for pos spans x to x + pitch. The
			// walk continues one column past the left edge so a partly visible column is still
			// labeled.
			while (true) {
				x -= _settings.candlePitch;
				if (x < _chartBodyLocation.Left - _settings.candlePitch)
					break;

				dateOrTime = _data.GetDateOrTimeAt(pos);
				dataIndex = pos.ToDataIndexSoft();
				if (dateOrTime != -1 && dataIndex != -1) {
					if (_data.IsTimeDelimiterRequired(dataIndex, out time)) {
						DrawTimeLineAndLabel(g, pen, br, x, time);

					}
				}


				if (!chartSecInfo.MovePrev(ref pos))
					break;
			}


		}

		/// <summary>
		/// The line spans the whole main area, covering the chart body plus the volume and
		/// oscillator strips, and the label sits at the top of the time-label strip.
		/// </summary>
		private void DrawTimeLineAndLabel(Graphics g, Pen pen, Brush br, int x, string time) {

			g.DrawLine(pen, x, _mainLocation.Top, x, _mainLocation.Bottom);
			g.DrawString(time, _settings.timeLabelFont.F, br, x, _timeLabelLocation.Top);
			
		}

		

		/// <summary>
		/// Shared column walk for both drawing passes. The path argument selects candles and bars,
		/// or indicator lines.
		/// </summary>
		private void DrawChartBody(Graphics g, ref Rectangle clip, ChartDrawPath path) {
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
			int x = _chartBodyLocation.Right;

			ChartSectionInfo chartSecInfo = _data.SectionInfo;
			if (chartSecInfo.IsEmpty)
				return;
			CHARTPOSITION pos = _displayPosition;
			if (pos.IsEmpty)
				return;

			// True only for the first column, and only when the view is at the section's last
			// position; it is passed on as the latest flag that turns on the price animation
			// offset.
			bool is_first_time = chartSecInfo.LastPosition.FastEq(ref pos);

			while (true) {
				x -= _settings.candlePitch;

				// leftTick is a copy moved one step back, so the drawer can connect this column to
				// the previous one without disturbing pos.
				CHARTPOSITION leftTick = pos;
				chartSecInfo.MovePrev(ref leftTick);

				if (x <= _chartBodyLocation.Left)
					break;

				// Stops once the column is more than five pitches left of the clip. Example: pitch
				// 8 and clip.Left 200 stop at x < 160. Columns right of clip.Right are walked but
				// not drawn.
				if (x + _settings.candlePitch*5 < clip.Left)
					break;
				if (x <= clip.Right) {
					switch(path) {
						case ChartDrawPath.First_CandleAndBar:
							DrawChartUnit_First_CandlePart(g, ref pos, ref leftTick, x, is_first_time);
							break;
						case ChartDrawPath.Second_Line:
							DrawChartUnit_Second_LinePart(g, ref pos, ref leftTick, x, is_first_time);
							break;
					}

				}
				is_first_time = false;

				// 1st loop: pos is the right most position and leftTick is the left position of the pos.
				// 2nd loop: pos is the left position whereas leftTick is the left one for the pos. 

				if (!chartSecInfo.MovePrev(ref pos)) //pos: previous timing in the chart
					break;
			}
		}

		/// <summary>
		/// pitch_h is half the pitch rounded up; for example, pitch 7 gives 4. Nothing is drawn
		/// when both this column and the one to its left are Space sections.
		/// </summary>
		private void DrawChartUnit_First_CandlePart(Graphics g, ref CHARTPOSITION position, ref CHARTPOSITION position_left, int x, bool latest) {
			AbstractStockProfile profile = _data.Stock.Profile;
			Candle candle;

			int pitch_h = (_settings.candlePitch + 1) / 2;

			ChartSectionInfo sec = _data.SectionInfo;
			ChartSectionType sect_type1 = position.ToChartSectionType();
			ChartSectionType sect_type2 = position_left.IsEmpty ? ChartSectionType.Space : position_left.ToChartSectionType();

			RuntimeIndicatorSet set = _data.Indicators;
			if (sect_type1 == ChartSectionType.Space && sect_type2 == ChartSectionType.Space)
				return;
			// Special indicator painters draw every processed column before the candle, so the
			// candle overlays them.
			foreach (ISpecialIndicatorPaint sp in set.GetSpecialIndicatorPaints()) {
				sp.Draw(_data, this, g, ref position, ref position_left, x);
			}
	
			if (sect_type1 == ChartSectionType.Data) {
				candle = _data.GetCandleAt(position);
				if (!candle.IsNil) {
					CandleExtraChart chartExtra = _data.GetCandleExtraChart(position);
					RuntimeStickyLeafList stickies = _data.GetRuntimeStickyLeafList(position);
					DrawCandle(g, x, candle, chartExtra, latest);
					if (chartExtra != null)
						DrawChartExtra(g, x, candle, chartExtra);
					// Stickies are only queued here; Paint draws them after everything else.
					if (stickies != null && stickies.Count > 0) {
						_stickyDrawingTagList.Add(new StickyDrawingTag(x, candle, stickies));
					}
					if (!_volumeLocation.IsEmpty) {
						LinearTranslator tr_volume = _scaleInfo.VolumeTranslator;
						if (tr_volume != null) {
							Candle candle2 = _data.GetCandleAt(position_left);
							if (candle2 != null && !candle2.IsNil) {
								int credit_long_prev = candle2.CreditLong;
								int credit_long_now = candle.CreditLong;
								int credit_short_prev = candle2.CreditShort;
								int credit_short_now = candle.CreditShort;

								// Credit lines join the previous column's center to this one's on
								// the volume scale, and are drawn only when both values are
								// nonzero, so zero values leave a gap.
								if (credit_long_prev != 0 && credit_long_now != 0) {
									g.DrawLine(_settings.creditLongPen.P, x - _settings.candlePitch + pitch_h, (int)tr_volume.Translate(credit_long_prev), x + pitch_h, (int)tr_volume.Translate(credit_long_now));
								}
								if (credit_short_prev != 0 && credit_short_now != 0) {
									g.DrawLine(_settings.creditShortPen.P, x - _settings.candlePitch + pitch_h, (int)tr_volume.Translate(credit_short_prev), x + pitch_h, (int)tr_volume.Translate(credit_short_now));
								}
							}
						}
					}


				}
			}

			// Draws bar-style indicators only. Elements that are hidden, owned by a special
			// painter, or without a translator are skipped, as are NaN values. Each bar runs from
			// the value down to the translated zero level, using a temporary CandleDrawing in the
			// element's color that is disposed after the bar.
			for (int i = 0; i < set.ElementCount; i++) {
				RuntimeIndicatorElement elem = set.GetElementAt(i);
				RuntimeIndicator ind = elem.Container;
				if (!elem.Visible)
					continue;
				if (ind.SpecialIndicatorPaint != null && ind.SpecialIndicatorPaint.IsAssociated(elem))
					continue;
				LinearTranslator tr = GetIndicatorTranslator(elem);
				if (tr == null || elem.GraphStyle != IndicatorElementGraphStyle.Bar)
					continue;
				double y = _data.GetIndicatorValue(elem, position);
				if (double.IsNaN(y))
					continue;

				Color col = elem.BPenStyle.color;
				using (CandleDrawing c = new CandleDrawing(col, VelnonexRoot.FixedPreferences.Chart.DefaultBackColor, col, _settings.candleWidth.V))
					c.DrawUpBar(g, x+pitch_h, (int)tr.Translate(y), (int)tr.Translate(0));
			}


			
		}

		/// <summary>
		/// Second pass, run after all candles so the indicator lines lie on top of them.
		/// </summary>
		private void DrawChartUnit_Second_LinePart(Graphics g, ref CHARTPOSITION position, ref CHARTPOSITION position_left, int x, bool latest) {
			AbstractStockProfile profile = _data.Stock.Profile;

			int pitch_h = (_settings.candlePitch + 1) / 2;

			ChartSectionInfo sec = _data.SectionInfo;
			ChartSectionType sect_type1 = position.ToChartSectionType();
			ChartSectionType sect_type2 = position_left.IsEmpty ? ChartSectionType.Space : position_left.ToChartSectionType();

			RuntimeIndicatorSet set = _data.Indicators;
			if (sect_type1 == ChartSectionType.Space && sect_type2 == ChartSectionType.Space)
				return;


			//--(Indicator painting)--//
			for (int i = 0; i < set.ElementCount; i++) {
				RuntimeIndicatorElement elem = set.GetElementAt(i);
				RuntimeIndicator ind = elem.Container;
				if (!elem.Visible)
					continue;
				if (ind.SpecialIndicatorPaint != null && ind.SpecialIndicatorPaint.IsAssociated(elem))
					continue;
				LinearTranslator tr = GetIndicatorTranslator(elem);
				if (tr == null || elem.GraphStyle == IndicatorElementGraphStyle.Bar)
					continue;

				bool is_chart = (ind.Location == IndicatorLocation.Chart);

				double y0 = _data.GetIndicatorValue(elem, position_left);
				double y1 = _data.GetIndicatorValue(elem, position);
				// Indicators in the price chart hold real prices, while the price translator works
				// in system price units, so they are converted first.
				if (is_chart) {
					y0 = profile.ToSystemPriceD(y0);
					y1 = profile.ToSystemPriceD(y1);
				}

				if (!double.IsNaN(y0) && !double.IsNaN(y1)) {
					elem.GetPenFor(this).DrawLine(g, x - pitch_h, (int)tr.Translate(y0), x + pitch_h, (int)tr.Translate(y1));
				}
			}
		}


		/// <summary>
		/// x is the column's center. If the custom painter returns true, the built-in candle is
		/// skipped, but the volume bar is still drawn.
		/// </summary>
		private void DrawCandle(Graphics g, int left, Candle values, CandleExtraChart extra, bool is_current_price) {
			int x = left + _settings.candlePitch / 2;

			LinearTranslator trans = _scaleInfo.PriceTranslator;

			if (trans == null)
				return;

			bool custom_paint = false;
			if (_data.CustomCandlePaint != null)
				custom_paint = _data.CustomCandlePaint.Draw(g, x, this, values);


			if (!custom_paint) {
				AbstractStockProfile profile = _data.Stock.Profile;

				bool paint_spread = _localSettings.candleAppearance == CandleAppearance.WithSpread;
				AskBid pm = VelnonexRoot.FixedPreferences.Chart.AskBidPriceMode;
				_fxCandle.Let(values);
				// Open and close go through MidToValue with the preferred ask/bid mode after
				// _fxCandle is loaded from the candle.
				int oy = (int)trans.Translate(_fxCandle.MidToValue(values.Open, pm));


				int cy = (int)trans.Translate(_fxCandle.MidToValue(values.Close, pm));

				// Only the latest candle's close is shifted by the animation offset; oy stays
				// fixed.
				int cy_effect = cy;
				if (is_current_price) {
					cy_effect += CurrentPriceEffect();
				}

				// With spread painting, the main wick runs from BidHigh to AskLow instead of the
				// mid high and low.
				int hy = (int)trans.Translate(paint_spread ? _fxCandle.BidHigh : _fxCandle.MidToValue(values.High, pm));
				int ly = (int)trans.Translate(paint_spread ? _fxCandle.AskLow : _fxCandle.MidToValue(values.Low, pm));
				CandleDrawing c = (extra != null && extra.highlight) ? _highlightCandleDrawing : _candleDrawing;
				if (_localSettings.candleAppearance == CandleAppearance.BarChart) {
					c.DrawBarChart(g, x, cy_effect, hy, ly);
				} else {


					// Screen y grows downward, so oy > cy_effect means the close is above the open
					// and goes to DrawYosen. Equal values go to DrawCross, and a lower close goes
					// to DrawInsen.
					switch (_drawingMode) {
						case ChartDrawingMode.Printer:
							if (oy == cy_effect)
								c.DrawCrossPrinter(g, x, oy, cy, hy, ly);
							else if (oy > cy_effect)
								c.DrawYosenPrinter(g, x, cy, oy, hy, ly);
							else
								c.DrawInsenPrinter(g, x, oy, cy_effect, hy, ly);
							break;
						default:
							if (oy == cy_effect)
								c.DrawCross(g, x, oy, cy, hy, ly);
							else if (oy > cy_effect)
								c.DrawYosen(g, x, cy_effect, oy, hy, ly);
							else
								c.DrawInsen(g, x, oy, cy_effect, hy, ly);
							break;
					}

					// Extra wick segments are drawn from AskHigh down to the highest of open,
					// close and BidHigh, and from BidLow up to the lowest of open, close and
					// AskLow.
					if (paint_spread) {
						c.DrawAdditionalHige(g, x, (int)trans.Translate(_fxCandle.AskHigh), (int)trans.Translate(Math.Max(Math.Max(values.Open, values.Close), _fxCandle.BidHigh)));
						c.DrawAdditionalHige(g, x, (int)trans.Translate(_fxCandle.BidLow), (int)trans.Translate(Math.Min(Math.Min(values.Open, values.Close), _fxCandle.AskLow)));
					}
				}
			}





			if (!_volumeLocation.IsEmpty) {

				LinearTranslator trans_volume = _scaleInfo.VolumeTranslator;
				// The volume bar runs from the translated volume down to the translated zero; zero
				// or negative volume draws nothing.
				if (trans_volume != null && values.Volume > 0) {
					int y = (int)trans_volume.Translate(values.Volume);
					int ybottom = (int)trans_volume.Translate(0);

					if (_drawingMode == ChartDrawingMode.Printer)
						_volumeDrawing.DrawUpBarPrinter(g, x, y, ybottom);
					else
						_volumeDrawing.DrawUpBar(g, x, y, ybottom);
				}
			}
		}

		/// <summary>
		/// Does nothing without a price scale, since every label position comes from the price
		/// translator.
		/// </summary>
		private void DrawChartExtra(Graphics g, int x, Candle value, CandleExtraChart extra) {
			if (_scaleInfo.PriceTranslator == null)
				return;

			if (extra.fushiHigh || extra.fushiLow) {
				AskBid pm = VelnonexRoot.FixedPreferences.Chart.AskBidPriceMode;
				int _x = x + _settings.candlePitch / 2;
				Brush br = _settings.fushiColor.B;

				_fxCandle.Let(value);
				// The high or low is converted with the ask/bid mode. The label is centered 5
				// pixels above a high (offset -5) or 5 pixels below a low.
				int priceValue = extra.fushiHigh ? value.High : value.Low;
				priceValue = _fxCandle.MidToValue(priceValue, pm);

				//inversion
				int _d = extra.fushiHigh ? -5 : 5;
				DrawStringUtil.MiddleCenter(g, _data.Stock.Profile.FormatPrice(priceValue), _settings.priceLabelFont.F, br, _x, (int)_scaleInfo.PriceTranslator.Translate(priceValue) + _d);
			}

			// For a split, a marker is drawn 5 pixels below the low, and the ratio text one font
			// height below that.
			if (extra.splitInfo != null) {
				SplitInfo split = extra.splitInfo;
				int _x = x + _settings.candlePitch / 2;
				Brush br = _settings.splitColor.B;
				int _y = (int)_scaleInfo.PriceTranslator.Translate(value.Low) + 5;
				DrawStringUtil.MiddleCenter(g, "▲", _settings.priceLabelFont.F, br, _x, _y);
				_y += (int)DrawStringUtil.GetFontHeight(_settings.priceLabelFont.F, g);
				DrawStringUtil.MiddleCenter(g, string.Format("1:{0}", split.Ratio), _settings.priceLabelFont.F, br, _x, _y);
			}
		}

		/// <summary>
		/// Each visible leaf with a non-empty bound gets a filled rounded box with radius 3. The
		/// text is title only if either the sticky or the leaf asks for it; otherwise the title is
		/// drawn, plus a body 16 pixels lower when the leaf style is TitleAndBody.
		/// </summary>
		private void DrawChartSticky(Graphics g, int left, Candle value, RuntimeStickyLeafList stickies) {
			if (_scaleInfo.PriceTranslator == null || stickies.IsEmpty)
				return;

			int _x = left + _settings.candlePitch / 2;
			for (int i = 0; i < stickies.Count; i++) {
				RuntimeStickyLeaf leaf = stickies.GetStickyLeafAt(i);
				RuntimeSticky s = leaf.Sticky;
				if (!leaf.Sticky.Visible)
					continue;
				Rectangle r = leaf.Bound;
				if (r.IsEmpty)
					continue;

				RoundRectUtil.Fill(g, _settings.stickyBackColor.B, r, 3);
				Brush br = _settings.stickyTextColor.B;
				if (s.TextStyle == StickyTextStyle.TitleOnly || leaf.TextStyle == StickyLeafTextStyle.TitleOnly) {
					DrawStringUtil.MiddleLeft(g, leaf.TitleText, _settings.stickyFont.F, br, new Rectangle(r.X + 1, r.Y, r.Width - 4, r.Height));
				} else {
					g.DrawString(leaf.TitleText, _settings.stickyFont.F, br, new Rectangle(r.X + 1, r.Y + 1, r.Width - 2, r.Height - 2));
					if (leaf.TextStyle == StickyLeafTextStyle.TitleAndBody)
						g.DrawString(leaf.BodyText, _settings.stickyFont.F, br, new Rectangle(r.X + 1, r.Y + 1 + 16, r.Width - 2, r.Height - 2));
				}

				//toggle
				if (s.TextStyle == StickyTextStyle.TitleAndBody) {
					Image img = GetStickyLeafToggleIcon(leaf.TextStyle);
					g.DrawImage(img, leaf.IconBound.Location);
				}


				Pen pen = new Pen(_settings.stickyBackColor.col, 1);
				int hh = (int)_scaleInfo.PriceTranslator.Translate(value.High);
				int ll = (int)_scaleInfo.PriceTranslator.Translate(value.Low);

				// hh is the screen y of the high and ll that of the low. If the box bottom is
				// farther from the high than the box top is from the low, the box lies below the
				// candle, and the connector runs from 15 pixels under the low to the box top.
				// Otherwise the connector runs from the box bottom to 15 pixels above the high.
				if (Math.Abs(hh - r.Bottom) > Math.Abs(r.Top-ll)) {
					g.DrawLine(pen, _x, ll + 15, _x, r.Top);
				} else {
					g.DrawLine(pen, _x, r.Bottom, _x, hh - 15);

				}
				pen.Dispose();
			}


		}

		/// <summary>
		/// Snaps x to the center of the column under the mouse. Example: right 500, pitch 8,
		/// display index 100 and mouse column 97 give 500 - 24 - 4 = 472. Outside the body, or with
		/// no column, the time line is set to -1.
		/// </summary>
		internal void OnMouseMoveForTrackingLine(int x, int y) {

			if (!_localSettings.enableMouseTrackingLine)
				return;

			if (_chartBodyLocation.ContainsX(x)) {
				int displayIndex = GetChartDisplayIndexFromXPos(x);
				if (displayIndex < 0) {
					this._mouseTimeLine.NextPaintPosition = -1;
				} else {
					this._mouseTimeLine.NextPaintPosition = _chartBodyLocation.Right - _settings.candlePitch * (_displayPosition.ToDisplayIndex() - GetChartDisplayIndexFromXPos(x)) - _settings.candlePitch / 2;
				}
			} else {
				this._mouseTimeLine.NextPaintPosition = -1;
			}


			int r1, r2;
			this._mouseTimeLine.GetInvalidateRegion(out r1, out r2, _settings.mouseTimeLineStyle.Width);

			// Any change in the time line's column invalidates the whole control;
			// LastPaintPosition is reset to -1 until DrawMouseTrackingLine records the new x.
			if (_mouseTimeLine.LastPaintPosition != _mouseTimeLine.NextPaintPosition) {
				_container.Invalidate();
				_mouseTimeLine.LastPaintPosition = -1;
			}

			if (_chartBodyLocation.ContainsY(y)) {
				this._mousePriceLine.NextPaintPosition = y;
			} else {
				this._mousePriceLine.NextPaintPosition = -1;
			}

			// Width 16 gives a margin of 9 pixels. The band between the old and new y is
			// invalidated across the main area plus the price-label column, so the label beside
			// the line is repainted too.
			this._mousePriceLine.GetInvalidateRegion(out r1, out r2, 16);
			_container.Invalidate(new Rectangle(_mainLocation.Left, r1, _mainLocation.Width + _settings.priceLabelWidth.V, r2 - r1 + 1), false);
			_mousePriceLine.LastPaintPosition = -1;
		}
		private void DrawMouseTrackingLine(Graphics g) {
			if (_scaleInfo.PriceTranslator == null)
				return;

			//vertical time line
			if (_mouseTimeLine.NextPaintPosition != -1) {
				// The x is rebuilt from the chart position so the line lands exactly on the column
				// center.
				CHARTPOSITION p = GetChartPositionFromXPos(_mouseTimeLine.NextPaintPosition);
				if (!p.IsEmpty) {
					int x = _chartBodyLocation.Right - _settings.candlePitch / 2 - ((_displayPosition.ToDisplayIndex() - p.ToDisplayIndex()) * _settings.candlePitch);
					Pen pen = _settings.mouseTimeLineStyle.P;
					g.DrawLine(pen, x, _mainLocation.Top, x, _mainLocation.Bottom);
					_mouseTimeLine.LastPaintPosition = x;
				}
			}

			//horizontal price line
			if (_mousePriceLine.NextPaintPosition != -1) {
				int y = _mousePriceLine.NextPaintPosition;
				if (_chartBodyLocation.ContainsY(y)) {
					Pen pen = _settings.mousePriceLineStyle.P;
					g.DrawLine(pen, _chartBodyLocation.Left, y, _chartBodyLocation.Right, y);

					float fho = DrawStringUtil.GetFontHeight(_settings.priceLabelFont.F, g);

					// The price under the mouse is rounded to the nearest multiple of Yobine when
					// that is above 1. Example: 1234 with 5 gives (1234 + 2) / 5 * 5 = 1235.
					int value = (int)_scaleInfo.PriceTranslator.Inverse(y);
					int yobine = Yobine(value);
					if (yobine > 1) {
						value = (value + yobine / 2) / yobine * yobine;
					}
					g.DrawString(_data.Stock.Profile.ToRealPriceD(value).ToString(_data.Stock.Profile.PriceFormatString),
					_settings.priceLabelFont.F, _settings.priceLabelColor.B, _chartBodyLocation.Right, y - fho / 2);
					_mousePriceLine.LastPaintPosition = y;
				}
			}
		}
		/// <summary>
		/// Drawn only on screen. A locked position takes priority over the mouse column, and with
		/// figure drawing off only the minimized state is painted at FigureAreaRect.
		/// </summary>
		private void DrawIndicatorFigures(Graphics g, ref Rectangle clip) {
			if (_drawingMode != ChartDrawingMode.Display)
				return;

			if (_localSettings.enableFigureDrawing) {
				CHARTPOSITION position = _localSettings.lastLockedIndicatorFigurePos;
				if (position.IsEmpty && _mouseTimeLine.NextPaintPosition != -1)
					position = GetChartPositionFromXPos(_mouseTimeLine.NextPaintPosition);
				if (!position.IsEmpty)
					_figureDrawing.Paint(g, _figureDrawingPosition.GetDrawPoint(_outBoundRect, new Size(_figureDrawing.Settings.width.V, _figureDrawing.LastPaintHeight)), _figureDrawingPosition.IsDragging, ref clip, _data, ref position);
			} else {
				_figureDrawing.PaintMinimizedState(g, FigureAreaRect.Location , ref clip);
			}



		}

		/// <summary>
		/// Walks the same columns as DrawTimeLines. At each data position it folds the candle's
		/// high, low and volume into the price and volume extremes, and each value-checked
		/// indicator into its own group's max and min. Sticky locations are cleared and
		/// first_chart_position is updated, so the walk ends with the leftmost data position
		/// reached.
		/// </summary>
		private void FillPriceRange(out bool price_available, out bool volume_available, out CHARTPOSITION first_chart_position) {
			bool pq = false;

			RuntimeIndicatorElement[] cogel;
			RuntimeOscillatorGroup[] gr = _data.OscillatorGroupSet.GetValueCheckRequiredGroups(out cogel);


			double p_max = double.MinValue, p_min = double.MaxValue, v_max = 0;

			// Only the groups that need value checks are reset, since they are the only ones that
			// take scanned values.
			for (int i = 0; i < gr.Length; i++) {
				RuntimeOscillatorGroup g = gr[i];
				g.MaxValue = double.MinValue;
				g.MinValue = double.MaxValue;
				g.ValidValueExists = false;
			}

			int x = _chartBodyLocation.Right;

			CHARTPOSITION candidate_pos = _displayPosition;
			first_chart_position = candidate_pos;
			if (!candidate_pos.IsEmpty) {
				while (true) {
					x -= _settings.candlePitch;
					if (x < _chartBodyLocation.Left - _settings.candlePitch)
						break;
					if (candidate_pos.ToDataIndexSoft() != -1) {
						Candle data = _data.GetCandleAt(candidate_pos);
						if (!data.IsNil) {
							p_max = Math.Max(data.High, p_max); //obtain the maximal value of this data
							p_min = Math.Min(data.Low, p_min); //obtain the minimal value. 
							v_max = Math.Max(data.Volume, v_max); //obtain the biggest volume data
							pq = true; 
						}
						for (int i = 0; i < cogel.Length; i++) {
							double iv = _data.GetIndicatorValue(cogel[i], candidate_pos);
							if (!double.IsNaN(iv)) {
								RuntimeOscillatorGroup g = cogel[i].Container.OscillatorGroup;
								g.MaxValue = Math.Max(g.MaxValue, iv);
								g.MinValue = Math.Min(g.MinValue, iv);
								g.ValidValueExists = true;
							}
						}

						RuntimeStickyLeafList sticky = _data.GetRuntimeStickyLeafList(candidate_pos);
						sticky.ClearLocationSettings();

						first_chart_position = candidate_pos;
					}

					if (!_data.SectionInfo.MovePrev(ref candidate_pos))
						break;
				}
			}

			// With no price-label or volume strip, the scanned price or volume is dropped, so the
			// later scale steps treat it as absent.
			if (_priceLabelLocation.IsEmpty)
				pq = false;
			if (_volumeLocation.IsEmpty)
				v_max = 0;

			// Provide upside space 
			if (pq) {
				int ybin= Yobine((int)p_min);
				if (p_max - p_min < ybin * 5) {
					double ex = (ybin * 5 - (p_max - p_min)) / 2;
					p_max += ex;
					p_min -= ex;
				}
			}
			else {
				int clp = _data.LastClosePrice;
				int ybin = Yobine(clp);
				p_max = clp + ybin * 5;
				p_min = clp - ybin * 5;
			}



			for (int i = 0; i < gr.Length; i++) {
				RuntimeOscillatorGroup g = gr[i];
				if (!g.ValidValueExists)
					continue;

				// A symmetric group takes the larger absolute bound, maps it through
				// GraphScaleUnit.FromFloor, and uses plus and minus that value. An all-zero group
				// is marked as having no valid value, so it gets no translator.
				if (g.IndicatorLocation.IsSymmetric) {

					double mx = Math.Max(Math.Abs(g.MaxValue), Math.Abs(g.MinValue));
					if (mx == 0) {
						g.ValidValueExists = false;
						continue;
					}
					double v = GraphScaleUnit.FromFloor(mx).ToValue();
					g.MaxValue = v;
					g.MinValue = -v;

				} else {
					// Zero counts as negative here. Each bound's magnitude goes through FromFloor
					// and is stepped once with Decrement when the max is non-positive or the min
					// is positive, and then its sign is restored.
					int sign_max = g.MaxValue > 0 ? 1 : -1;
					int sign_min = g.MinValue > 0 ? 1 : -1;

					GraphScaleUnit u_max = GraphScaleUnit.FromFloor(Math.Abs(g.MaxValue));
					GraphScaleUnit u_min = GraphScaleUnit.FromFloor(Math.Abs(g.MinValue));

					if (sign_max < 0)
						u_max = u_max.Decrement();
					if (sign_min > 0)
						u_min = u_min.Decrement();

					g.MaxValue = u_max.ToValue() * sign_max;
					g.MinValue = u_min.ToValue() * sign_min;

				}

			}


			volume_available = v_max > 0;
			price_available = pq;

			_scaleInfo.SetPriceRange(p_max, p_min, v_max);
			
		}

		/// <summary>
		/// A price scale needs the body to be at least one unit of pixels tall and of nonzero
		/// width, and the volume scale needs the same of its strip.
		/// </summary>
		protected override void BuildScaleInfo() {
			bool ps, vs;
			CHARTPOSITION first_chart_position;
			FillPriceRange(out ps, out vs, out first_chart_position);

			int yb = _volumeLocation.Bottom;
			int ybP = _chartBodyLocation.Bottom;



			if (_chartBodyLocation.Height < _settings.priceScaleUnitInPixel.V || _chartBodyLocation.Width == 0)
				ps = false;
			if (_volumeLocation.Height < _settings.volumeScaleUnitInPixel.V || _volumeLocation.Width == 0)
				vs = false;

			GraphScaleUnit gu;
			if (ps) {
				// The unit is the price range divided by the number of whole unit slots. Example:
				// 1000 to 1100 over height 400 with 40 pixels per unit gives 10 slots and
				// FromFloor(10).
				gu = AdjustGraphScaleUnit(GraphScaleUnit.FromFloor((_scaleInfo.MaxPrice - _scaleInfo.MinPrice) / (_chartBodyLocation.Height / _settings.priceScaleUnitInPixel.V)));
			} else {
				gu = new GraphScaleUnit();
			}
			GraphScaleUnit vguc;
			if (vs) {
				vguc = AdjustGraphScaleUnit(GraphScaleUnit.FromFloor(_scaleInfo.MaxVolume / (_volumeLocation.Height / _settings.volumeScaleUnitInPixel.V)));
			} else {
				vguc = new GraphScaleUnit();
			}

			LinearTranslator trans_P = null;
			if (ps) {
				double uc = gu.ToValue();
				// Padded by half a unit at each end: MinPrice - uc/2 maps to the body bottom and
				// MaxPrice + uc/2 to the body top.
				trans_P = LinearTranslator.Solve(_scaleInfo.MinPrice - (uc / 2d), ybP, _scaleInfo.MaxPrice + (uc / 2d), _chartBodyLocation.Top);
			}

			LinearTranslator trans_V = null;
			if (vs) {
				// Maps volume 0 to the strip bottom and one volume unit to volumeScaleUnitInPixel
				// pixels above it.
				trans_V = LinearTranslator.Solve(0, yb, vguc.ToValue(), yb - _settings.volumeScaleUnitInPixel.V);
			}


			




			// Areas are stacked from the oscillator top in the same way as DrawOscillatorLines. A
			// fixed-range group uses its location's min and max; a value-checked group uses the
			// scanned range, or gets no translator when nothing valid was found. The translator
			// array is sized to the area count so index i stays aligned.
			int y0 = _oscillatorLocation.Top;
			_scaleInfo.AdjustOscillatorGroupCount(_localSettings.oscillatorArea.Count);
			for (int i = 0; i < _localSettings.oscillatorArea.Count; i++) {
				OscillatorArea a = _localSettings.oscillatorArea[i];
				RuntimeOscillatorGroup g = _data.OscillatorGroupSet[i];
				int m = _settings.oscillatorMargin.V;
				LinearTranslator tr = null;
				if (!_oscillatorLocation.IsEmpty && a.visible) {
					if (!g.IndicatorLocation.ValueCheckRequired) {
						tr = LinearTranslator.Solve(g.IndicatorLocation.MinValue, y0 + a.height - m, g.IndicatorLocation.MaxValue, y0 + m);
					}
					else if (g.ValidValueExists) {
						tr = LinearTranslator.Solve(g.MinValue, y0 + a.height - m, g.MaxValue, y0 + m);
					}

					y0 += a.height;
				}
				_scaleInfo.OscillatorTranslators[i] = tr;

			}

			// The pending update reason is handed over once and then cleared. Stickies are laid
			// out only when a price scale exists, because their vertical placement uses the price
			// translator.
			_scaleInfo.UpdateScale(gu, vguc, trans_P, trans_V, _updateReason);
			if (ps) {
				LayoutStickyLeaves(first_chart_position, _displayPosition);
			}
			_updateReason = GraphUpdateReason.None;
		}

		/// <summary>
		/// On screen, candles use the settings colors over the preference background. For printing,
		/// normal candles are black and highlighted ones dark gray over white, and the spread color
		/// is used in both modes.
		/// </summary>
		public void ReloadCandleSettings() {
			Color c1 = _settings.spreadColor.col;
			if (_drawingMode == ChartDrawingMode.Display) {

				Color backColor = VelnonexRoot.FixedPreferences.Chart.DefaultBackColor;
				_candleDrawing.Reset(_settings.candleColor.col, backColor, c1, _settings.candleWidth.V);
				_highlightCandleDrawing.Reset(_settings.highlightCandleColor.col, backColor, c1, _settings.candleWidth.V);
				_volumeDrawing.Reset(_settings.volumeGraphColor.col, backColor, c1, _settings.candleWidth.V);
			} else {
				Color backColor = Color.White;
				_candleDrawing.Reset(Color.Black, backColor, c1, _settings.candleWidth.V);
				_highlightCandleDrawing.Reset(Color.DarkGray, backColor, c1, _settings.candleWidth.V);
				_volumeDrawing.Reset(_settings.volumeGraphColor.col, backColor, c1, _settings.candleWidth.V);

			}
		}

		/// <summary>
		/// Any unit whose value is at most 2.5 is replaced by new GraphScaleUnit(ScaleType._5, 0).
		/// </summary>
		private GraphScaleUnit AdjustGraphScaleUnit(GraphScaleUnit gu) {
			if (gu.ToValue() <= 2.5)
				return new GraphScaleUnit(ScaleType._5, 0);
			else
				return gu;
		}

		/// <summary>
		/// Returns the pixel offset applied to the latest close. The timer value selects a phase:
		/// below 0.33 the fraction passed to ProportionalInt is v*3 between diff and the ±3 effect;
		/// after that it is (v - 0.33)*1.5 between the effect and 0. Example: v = 0.2 gives 0.6 and
		/// v = 0.66 gives 0.495. Upticks use -3 because screen y grows downward.
		/// </summary>
		private int CurrentPriceEffect() {
			ChartScaleInfo.PriceMoveEffectT eff = _scaleInfo.PriceMoveEffect;
			if (!eff.available)
				return 0;

			LinearTranslator t = _scaleInfo.PriceTranslator;
			int yc = (int)t.Translate(eff.lastPrice);
			int diff = (int)t.Translate(eff.semiLastPrice) - yc;
			int effect = eff.isUptick ? -3 : 3;

			double v = DataAnimationTimer.value();
			if (v < 0.33) {
				return DrawingUtil.ProportionalInt(diff, effect, v * 3);
			} else {
				return DrawingUtil.ProportionalInt(effect, 0, (v - 0.33) * 1.5);
			}
		}


		/// <summary>
		/// Figure indicators get null, so every painter and the hit test skip them. Any location
		/// other than chart, volume or figure is taken as an oscillator and uses its group index.
		/// </summary>
		private LinearTranslator GetIndicatorTranslator(RuntimeIndicatorElement ind) {
			IndicatorLocation location = ind.Container.Location;
			if (location == IndicatorLocation.Chart) {
				return _scaleInfo.PriceTranslator;
			} else if (location == IndicatorLocation.Volume) {
				return _scaleInfo.VolumeTranslator;
			} else if (location == IndicatorLocation.Figure) {
				return null;
			} else {
				int group_index = ind.Container.OscillatorGroup.Index;
				return _scaleInfo.OscillatorTranslators[group_index];
			}
		}

		/// <summary>
		/// Returns the first visible element, in element order, whose value at the mouse column
		/// lies within 3 pixels of y, or null.
		/// </summary>
		internal RuntimeIndicatorElement FindRuntimeIndicatorFormMousePosition(int x, int y) {
			CHARTPOSITION pos = GetChartPositionFromXPos(x);
			if (pos.IsEmpty) 
				return null;
			foreach (RuntimeIndicatorElement ind in _data.Indicators.Elements) {
				if (!ind.Visible)
					continue;
				double value = _data.GetIndicatorValue(ind, pos);
				if (double.IsNaN(value))
					continue;
				LinearTranslator tr = GetIndicatorTranslator(ind);
				if (tr == null) 
					continue;
				if ( ind.Container.Location == IndicatorLocation.Chart )
					value = _data.Stock.Profile.ToSystemPriceD(value);
				double r = Math.Abs(y - tr.Translate(value));
				if (r < 3) {
					//hit
					return ind;
				}
			}
			return null;
		}

		/// <summary>
		/// Positions left of the body, or columns that resolve to a negative display index, give an
		/// empty position.
		/// </summary>
		public CHARTPOSITION GetChartPositionFromXPos(int x) {

			if (x < _chartBodyLocation.Left)
				return CHARTPOSITION.Empty(_data.SectionInfo);

			int displayIndex = GetChartDisplayIndexFromXPos(x);
			if (displayIndex < 0)
				return CHARTPOSITION.Empty(_data.SectionInfo);

			CHARTPOSITION p = _data.SectionInfo.GetChartPosition(displayIndex);
			return p;
		}

		/// <summary>
		/// Counts columns leftward from the body's right edge and subtracts them from the display
		/// index. Example: right 500, pitch 8 and x 470 give column 3, so the result is the display
		/// index minus 3. Division truncates toward zero, so with pitch 8 an x up to 7 pixels right
		/// of the edge still gives column 0.
		/// </summary>
		private int GetChartDisplayIndexFromXPos(int x) {
			int displayIndexPaint = (_chartBodyLocation.Right - x) / _settings.candlePitch; //the candle position
			if (displayIndexPaint < 0)
				return -1;

			if (_displayPosition.IsEmpty)
				return -1;
			int displayIndex = _displayPosition.ToDisplayIndex();



			int displayIndex2 = displayIndex - displayIndexPaint;
			if (displayIndex2 < 0)
				return -1;
			return displayIndex2;
		}

		/// <summary>
		/// Profiles that are not BasicStockProfile, and currency profiles, give an empty header.
		/// Otherwise the market, sub-market, volume unit and flag-dependent labels are joined with
		/// fixed spacing.
		/// </summary>
		private static string FormatDetailedStockDescription(Stock stock) {
			if (!(stock.Profile is BasicStockProfile))
				return "";
			if (stock.Profile.IsCurrency)
				return "";
			StringBuilder s = new StringBuilder();

			StockFlags seido_taisyaku = (stock.StockFlags & (StockFlags.Taisyaku | StockFlags.Seido));
			StockFlags ippan = (stock.StockFlags & StockFlags.Ippan);
			string s_seido_taisyaku = "";
			switch (seido_taisyaku) {
				case StockFlags.Seido:
					s_seido_taisyaku = "制度信用(買)";
					break;
				case StockFlags.Taisyaku:
					s_seido_taisyaku = "制度信用(売)";
					break;
				case StockFlags.Taisyaku | StockFlags.Seido:
					s_seido_taisyaku = "制度信用(買・売)";
					break;
				default:
					s_seido_taisyaku = "";
					break;
			}

			string market_type = (stock.MarketSubType == StockExchangeSubType.Void)? "" : EnumDescAttribute.For(typeof(StockExchangeSubType)).GetDescription(stock.MarketSubType);
			string n225 = (stock.Profile.Flags & StockProfileFlags.Nikkei225) != 0 ? "日経225採用":"";
			s.Append(EnumDescAttribute.For(typeof(StockExchange)).GetDescription(stock.Market));
			s.Append(market_type);
			s.Append("    単元株数 ");
			s.Append(stock.VolumeUnit);
			s.Append("     ");

			s.Append(s_seido_taisyaku);
			s.Append(" ");
			s.Append(ippan == StockFlags.Ippan ? "無期限(買)" : "");
			s.Append(" ");
			s.Append(n225);

			return s.ToString();
		}





		/// <summary>
		/// Leaves placed so far in the current LayoutStickyLeaves run; new leaves are checked
		/// against these for overlap.
		/// </summary>
		private List<RuntimeStickyLeaf> _recent_leaf_list = new List<RuntimeStickyLeaf>();
		private List<StickyDrawingTag> _stickyDrawingTagList = new List<StickyDrawingTag>();
		/// <summary>
		/// Records what DrawChartSticky needs for one column: its left x, its candle and its leaf
		/// list.
		/// </summary>
		private class StickyDrawingTag {
			public int x;
			public Candle candle;
			public RuntimeStickyLeafList leafList;
			public StickyDrawingTag(int x_, Candle candle_, RuntimeStickyLeafList leafList_) {
				this.x = x_;
				this.candle = candle_;
				this.leafList = leafList_;
			}

		}

		/// <summary>
		/// Walks columns from the display position back to the leftmost scanned data position,
		/// keeping x_pos at each column's center. A screen Graphics is used only to measure leaf
		/// sizes and is disposed at the end.
		/// </summary>
		private void LayoutStickyLeaves(CHARTPOSITION first_position, CHARTPOSITION last_position) {
			if (first_position.IsEmpty)
				return;

			Graphics tmpg = Graphics.FromHwnd(IntPtr.Zero);
			Font f = _settings.stickyFont.F;
			int cp = _settings.candlePitch;

			int x_pos = this._chartBodyLocation.Right - cp / 2;
			_recent_leaf_list.Clear();
			CHARTPOSITION pos = last_position;
			while (pos.ToDisplayIndex() >= first_position.ToDisplayIndex()) {
				if (pos.ToDataIndexSoft() != -1) {
					RuntimeStickyLeafList leaves = _data.GetRuntimeStickyLeafList(pos);
					if (!leaves.IsEmpty) {
						for (int i = 0; i < leaves.Count; i++) {
							RuntimeStickyLeaf leaf = leaves.GetStickyLeafAt(i);
							Size size = leaf.MeasureSize(tmpg, f);
							CHARTPOSITION left, right;
							int xx = CalcStickyLeafX(leaf, size.Width, pos, x_pos, cp, out left, out right);
							int y = CalcStickyLeafY(leaf, xx, size, pos, left, right);
							leaf.Bound = new Rectangle(xx, y, size.Width, size.Height);
							_recent_leaf_list.Add(leaf);
						}
					}
				}

				if (!_data.SectionInfo.MovePrev(ref pos) )
					break;
				x_pos -= cp;
			}

			tmpg.Dispose();
		}

		/// <summary>
		/// Returns the leaf's left x and the span of columns it covers. A Left leaf ends at the
		/// column center and covers width/cp + 1 columns to the left, clamped at 0. Example: width
		/// 50 and pitch 8 give 7 columns. Right is the mirror, clamped at the last display index.
		/// Center spans width/2/cp + 1 columns each side, 4 for the same numbers.
		/// </summary>
		private int CalcStickyLeafX(RuntimeStickyLeaf leaf, int width, CHARTPOSITION pos, int x, int cp, out CHARTPOSITION leaf_left, out CHARTPOSITION leaf_right) {
			ChartSectionInfo sec = _data.SectionInfo;
			switch (leaf.Sticky.HAlignment) {
				case StickyLeafHAlignment.Left:
					leaf_left = sec.GetChartPosition(Math.Max(pos.ToDisplayIndex() - ((width / cp) + 1), 0));
					leaf_right = pos;
					return x - width;
				case StickyLeafHAlignment.Right:
					leaf_left = pos;
					leaf_right = sec.GetChartPosition(Math.Min(pos.ToDisplayIndex() + ((width / cp) + 1), sec.GetDisplayLength() - 1));
					return x;
				case StickyLeafHAlignment.Center:
				default:
					leaf_left = sec.GetChartPosition(Math.Max(pos.ToDisplayIndex() - ((width / 2 / cp) + 1), 0));
					leaf_right = sec.GetChartPosition(Math.Min(pos.ToDisplayIndex() + ((width / 2 / cp) + 1), sec.GetDisplayLength() - 1));
					return x - width / 2;
			}


		}

		/// <summary>
		/// Auto computes both placements and picks the side with more room. space_top is the gap
		/// above the top placement and space_bottom the gap below the bottom one; a tie goes to the
		/// bottom.
		/// </summary>
		private int CalcStickyLeafY(RuntimeStickyLeaf leaf, int x_pos, Size size, CHARTPOSITION pos, CHARTPOSITION leaf_left, CHARTPOSITION leaf_right) {
			StickyLeafVAlignment v = leaf.VAlignment;
			if (v == StickyLeafVAlignment.Auto) {
				int y_top = CalcStickyLeafY_Internal(leaf, StickyLeafVAlignment.Top, x_pos, size, pos, leaf_left, leaf_right);
				int y_bottom = CalcStickyLeafY_Internal(leaf, StickyLeafVAlignment.Bottom, x_pos, size, pos, leaf_left, leaf_right);
				int space_top = y_top - _chartBodyLocation.Top;
				int space_bottom = _chartBodyLocation.Bottom - y_bottom - size.Height;
				return (space_top <= space_bottom) ? y_bottom : y_top;
			} else {
				return CalcStickyLeafY_Internal(leaf, v, x_pos, size, pos, leaf_left, leaf_right);
			}
		}

		/// <summary>
		/// Each earlier leaf the rectangle intersects, checked in list order, pushes it 8 pixels
		/// past that leaf: above it for Top, below it otherwise.
		/// </summary>
		private int CalcStickyLeafY_Internal(RuntimeStickyLeaf leaf, StickyLeafVAlignment valign, int x_pos, Size size, CHARTPOSITION pos, CHARTPOSITION leaf_left, CHARTPOSITION leaf_right) {
			Rectangle value = new Rectangle(x_pos, CalcStickyLeafY_NoOverlappedCase(leaf, valign, size, leaf_left, leaf_right), size.Width, size.Height);
			for (int i = 0; i < _recent_leaf_list.Count; i++) {
				if (value.IntersectsWith(_recent_leaf_list[i].Bound)) {
					if (valign == StickyLeafVAlignment.Top) {
						Rectangle r = _recent_leaf_list[i].Bound;
						value.Y = r.Top - size.Height - 8;
					} else {
						value.Y = _recent_leaf_list[i].Bound.Bottom + 8;
					}
				}
			}
			return value.Y;
		}

		/// <summary>
		/// Top uses the highest High over the covered columns and places the box its height plus
		/// the sticky margin above it, never higher than y 48. Bottom uses the lowest Low and
		/// places the box the margin below it, no lower than its bottom touching the main area's
		/// bottom.
		/// </summary>
		private int CalcStickyLeafY_NoOverlappedCase(RuntimeStickyLeaf leaf, StickyLeafVAlignment valign, Size size, CHARTPOSITION leaf_left, CHARTPOSITION leaf_right) {
			AbstractStockProfile profile = _data.Stock.Profile;

			if (valign == StickyLeafVAlignment.Top) {
				int price = this.AccumuratePositionRange(leaf_left, leaf_right, 0, (int p, Candle c) => {
					return Math.Max(p, c.High);
				});

				int y = (int)_scaleInfo.PriceTranslator.Translate(price) - size.Height - leaf.Sticky.Margin;
				return Math.Max(y, 48);
			}else {
				//StickyLeafVAlignment.Bottom:
				int price = this.AccumuratePositionRange(leaf_left, leaf_right, int.MaxValue, (int p, Candle c) => {
					return Math.Min(p, c.Low);
				});

				int y = (int)_scaleInfo.PriceTranslator.Translate(price) + leaf.Sticky.Margin;
				return Math.Min(y, _mainLocation.Bottom - size.Height);
			}
		}

		/// <summary>
		/// Folds f over the candles from leaf_left to leaf_right inclusive, moving forward with
		/// MoveNext and skipping positions that are not data. It stops at an empty position or past
		/// the right end.
		/// </summary>
		private int AccumuratePositionRange(CHARTPOSITION leaf_left, CHARTPOSITION leaf_right, int p, AccumuratePositionRange_Func f) {
			CHARTPOSITION pos = leaf_left;
			while (!pos.IsEmpty) {
				if (pos.ToDisplayIndex() > leaf_right.ToDisplayIndex())
					break;
				if (pos.IndicatesData) {
					Candle data = _data.GetCandleAt(pos);
					p = f(p, data);
				}


				_data.SectionInfo.MoveNext(ref pos);
			}
			return p;
		}

		private delegate int AccumuratePositionRange_Func(int p, Candle c);

		/// <summary>
		/// Order of the two body passes in Paint: candles and bars first, then indicator lines on
		/// top.
		/// </summary>
		private enum ChartDrawPath {
			First_CandleAndBar = 0,
			Second_Line = 1
		}


		/// <summary>
		/// Creates the list only when needed, and adds a label for the oscillator or volume content
		/// when it exists but its strip got no room in the layout.
		/// </summary>
		public void GetOmittedScreenItemList(ref List<string> list) {
			if (_oscillatorLocation.IsEmpty && _data.OscillatorGroupSet.VisibleAny) {
				if (list == null)
					list = new List<string>();
				list.Add("オシレータ");
			}
			if (_volumeLocation.IsEmpty && _localSettings.volumeAreaHeight > 0) {
				if (list == null)
					list = new List<string>();
				list.Add("出来高");
			}
		}

		public class OscillatorArea {
			public int height;
			public bool visible;
			/// <summary>
			/// Used by LocalSettings.Import so two charts never share the same area objects.
			/// </summary>
			public OscillatorArea Copy() {
				return new OscillatorArea() {
					height = this.height,
					visible = this.visible
				};
			}
		}
		


		/// <summary>
		/// Per-chart view state. volumeAreaHeight and candleAppearance keep their type defaults
		/// until SetChartDataSource fills them.
		/// </summary>
		public class LocalSettings {
			public bool drawHeader;
			public bool enableFigureDrawing;
			public bool enableMouseTrackingLine;
			public List<OscillatorArea> oscillatorArea;
			public CHARTPOSITION lastLockedIndicatorFigurePos;

			public int volumeAreaHeight;
			public CandleAppearance candleAppearance;

			public LocalSettings() {
				this.drawHeader = true;
				this.enableFigureDrawing = true;
				this.enableMouseTrackingLine = true;
				this.oscillatorArea = new List<OscillatorArea>();
				this.lastLockedIndicatorFigurePos = CHARTPOSITION.Empty(null);
			}
			/// <summary>
			/// The area list is cleared and refilled with copies; the other fields are assigned
			/// directly.
			/// </summary>
			public void Import(LocalSettings src) {
				this.drawHeader = src.drawHeader;
				this.enableFigureDrawing = src.enableFigureDrawing;
				this.enableMouseTrackingLine = src.enableMouseTrackingLine;
				this.oscillatorArea.Clear();
				foreach (OscillatorArea o in src.oscillatorArea) {
					this.oscillatorArea.Add(o.Copy());
				}
				this.lastLockedIndicatorFigurePos = src.lastLockedIndicatorFigurePos;

				this.volumeAreaHeight = src.volumeAreaHeight;
				this.candleAppearance = src.candleAppearance;
			}
		}

		/// <summary>
		/// Locks figures to the column under the time line; UnlockIndicatorFigurePos stores an
		/// empty position so figures follow the mouse again.
		/// </summary>
		public void LockIndicatorFigurePos() {
			_localSettings.lastLockedIndicatorFigurePos = this.GetChartPositionFromXPos(_mouseTimeLine.NextPaintPosition);
		}
		public void UnlockIndicatorFigurePos() {
			_localSettings.lastLockedIndicatorFigurePos = CHARTPOSITION.Empty(_data.SectionInfo);
		}

		
		/// <summary>
		/// Returns the raw inverse-translated price, without the Yobine rounding used for the drawn
		/// label, or -1 when there is no line or no price scale.
		/// </summary>
		internal int GetCurrentMouseTrackingPrice() {
			int yy = _mousePriceLine.NextPaintPosition;
			if (yy == -1)
				return -1;
			if (_scaleInfo.PriceTranslator == null)
				return -1;
			return (int)_scaleInfo.PriceTranslator.Inverse(yy);
		}

		/// <summary>
		/// Derivative profiles use MarketUtil's fixed step and currencies use 1; any other profile
		/// uses the gap between YobineIncrement(value) and value.
		/// </summary>
		private int Yobine(int value) {
			AbstractStockProfile profile = _data.Stock.Profile;
			if (profile is DerivativeStockProfile) {
				return MarketUtil.GetDerivativeYobine((DerivativeStockProfile)profile);
			}
			else if (profile.IsCurrency)  //currencies always return 1.
				return 1;

			return MarketUtil.YobineIncrement(value) - value;
		}

		/// <summary>
		/// Pairs the last drawn and the next requested line position, with -1 meaning none, so
		/// redraws can cover both.
		/// </summary>
		public class MouseTrackingLinePosition {

			private int _lastPaint, _nextPaint;

			public MouseTrackingLinePosition() {
				_lastPaint = -1;
				_nextPaint = -1;
			}

			public int LastPaintPosition {
				get {
					return _lastPaint;
				}
				set {
					_lastPaint = value;
				}
			}
			public int NextPaintPosition {
				get {
					return _nextPaint;
				}
				set {
					_nextPaint = value;
				}
			}

			/// <summary>
			/// The margin is half the pen width plus 1. Example: width 16 gives 9, so last 100 and
			/// next 120 give 91 to 129. With one side -1 only the other is covered, and with both
			/// -1 the result is 0 to 0.
			/// </summary>
			public void GetInvalidateRegion(out int start, out int end, int pen_width) {
				int ex = pen_width / 2 + 1;

				if (_lastPaint == -1) {
					if (_nextPaint == -1) {
						start = 0;
						end = 0;
						return;
					} else {
						start = _nextPaint - ex;
						end = _nextPaint + ex;
						return;
					}
				}
				else {
					if (_nextPaint == -1) {
						start = _lastPaint - ex;
						end = _lastPaint + ex;
						return;
					}
					else {
						start = Math.Min(_lastPaint, _nextPaint) - ex;
						end = Math.Max(_lastPaint, _nextPaint) + ex;
						return;
					}
				}

			}

		}

		/// <summary>
		/// Picks the icon from the ControlBoxes16 image set: column 1 for a title-only leaf, 0
		/// otherwise.
		/// </summary>
		private static System.Drawing.Image GetStickyLeafToggleIcon(StickyLeafTextStyle s) {
			return VelnonexRoot.CommonIcons.ControlBoxes16.GetBitmap(0, s == StickyLeafTextStyle.TitleOnly ? 1 : 0);
		}

	}
}
