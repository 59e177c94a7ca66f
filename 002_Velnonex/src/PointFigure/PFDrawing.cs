/*
 * Draws a point-and-figure chart from a quote whose candles are columns, with Open and Close as
 * box boundaries. PFDrawingSettings supplies the cell size, colours and label strip width. Before
 * painting, BuildScaleInfo scans the visible columns for a price range and stores it, together
 * with a price-to-pixel translator and a label step, in PFScaleInfo. Paint then draws the price
 * lines and labels first and the columns over them. Columns are laid out right to left from
 * DisplayPosition, and ScrollOffsetY shifts every y so that a chart taller than the view can
 * scroll.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

using Sansa.Runtime;
using Brarevan;
using Brarevan.LocationOperation;
using Brarevan.ConfigProperty;
using Velnonex.Drawing;
using Velnonex.Data;
using Velnonex.Values;
using Velnonex.Forms;
using Velnonex.Chart;

namespace Velnonex.PointFigure {
public class PFDrawingSettings : DrawingSettingsBase {

	public DSInt cellWidth, cellHeight, priceScaleUnitInPixel; 
	public DSPenStyle yosenPen;
	public DSBrush insenColor;
	public DSInt priceLabelWidth;
	public DSBrush priceLabelColor;
	public DSPenStyle priceLineStyle;
	public DSFont priceLabelFont;

	public PFDrawingSettings(string id) : base(id) {}
	protected override void CreateElements() {
		cellHeight = DefineInt("cellHeight", 12);
		cellWidth = DefineInt("cellWidth", 12);
		priceScaleUnitInPixel = DefineInt("priceScaleUnitInPixel", 60);
		yosenPen = DefinePenStyle("yosenPen", Color.Gold, BPenStyle.DashStyle.Dot, 1);
		insenColor = DefineBrush("insenColor", Color.LightBlue);
		priceLabelWidth = DefineInt("priceLabelWidth", 60);
		priceLabelColor = DefineBrush("priceLabelColor", Color.White);
		priceLineStyle = DefinePenStyle("priceLineStyle", Color.DarkOliveGreen, BPenStyle.DashStyle.Dot, 1);
		priceLabelFont = DefineFont("priceLabelFont", "ＭＳ ゴシック", 8);
		}
	}

/// <summary>
/// Shared result of BuildScaleInfo. The price range comes from FillPriceRange, the translator and
/// scale unit come from UpdateScale, and RequiredHeight is the pixel height the owning control uses
/// for its scroll area.
/// </summary>
public class PFScaleInfo {

	private int _minPrice, _maxPrice;
	private LinearTranslator _priceTranslator;
	private GraphScaleUnit _priceScaleUnit;
	private int _requiredHeight;

	public void UpdateScale(GraphScaleUnit price_scale, LinearTranslator price_tr) {
			_priceScaleUnit = price_scale;
			_priceTranslator = price_tr;
			}

	public LinearTranslator PriceTranslator { get {return _priceTranslator; } }
	public GraphScaleUnit PriceScaleUnit { get { return _priceScaleUnit; } }

	public int MaxPrice { get {return _maxPrice;} }
	public int MinPrice { get {return _minPrice;} }
	public int RequiredHeight {get {return _requiredHeight;} set {_requiredHeight = value;} }
	
	public void SetPriceRange(int max_price, int min_price){
		_maxPrice = max_price;
		_minPrice = min_price;
		}
	}

public class PFDrawing : ViewContentGraphics {
	
	private PFScaleInfo _scaleInfo;
	private PFDrawingSettings _settings;

	private Quote _quote;
	private Stock _stock;
	private int _pitch;
	private BRect _chartBodyLocation;
	private BRect _priceLabelLocation; //priceLine or 右側にPF本体からはみ出た物
	private int _displayPosition;
	private int _cellHeight;

	private int _scrollOffsetY;

	public PFDrawing(Control control, IPlatformBridge platform, PFDrawingSettings settings) : base(platform, control) {
		_settings = settings;
		_priceLabelLocation = new BRect();
		_chartBodyLocation = new BRect();
		_scaleInfo = new PFScaleInfo();
		// The label strip of priceLabelWidth is split off the right edge into _priceLabelLocation,
		// and the remainder becomes _chartBodyLocation; both rectangles are filled when the
		// operator is given a rectangle.
		_rectangleOperator = new RectangleOperatorBuilder().SplitFixed(SplitDir.Right, _settings.priceLabelWidth.V, 80).
			ProbeBRect(_priceLabelLocation).CloseBranch().
			ProbeBRect(_chartBodyLocation).
			Finish();
		}

	public int DisplayPosition {get {return _displayPosition;} set {_displayPosition = value;} }
	public int ScrollOffsetY { set {_scrollOffsetY = value;} get {return _scrollOffsetY;} }

	public PFScaleInfo ScaleInfo { get {return _scaleInfo;} }
	public Quote Quote { get {return _quote;} }

	public override void Dispose() {}	//スタティックなグラッフィック要素しか持っていないのでキャッシュクリアは不要

	protected override void InvalidateForDataAnimationTick() {
		_container.Invalidate();
		}

	public void SetChartData(Stock stock, Quote quote, int pitch) { 
		_stock = stock;
		_quote = quote;
		_pitch = pitch;
		}

	/// <summary>
	/// Walks columns leftward from the body's right edge while stepping DisplayPosition back. The
	/// walk stops one cell past the left edge, so a partly visible column still counts. It collects
	/// the highest and lowest Open/Close among non-nil candles. A span under five pitches is
	/// widened evenly: pitch 10, max 130, min 111 gives w = (50 - 19) / 2 = 15, so the range
	/// becomes 96..145.
	/// </summary>
	private void FillPriceRange(out int first_chart_position) {
		bool initialized = false;
		int max = int.MinValue, min = int.MaxValue;
		int px = _chartBodyLocation.Right;
		int pp = _displayPosition;
		first_chart_position = pp;
		do {
			px -= _settings.cellWidth.V;
			if(px < _chartBodyLocation.Left - _settings.cellWidth.V) break;
			Candle c = _quote.CandleAt(pp);
			if(!c.IsNil) {
				max = Math.Max(Math.Max(c.Open, c.Close), max);
				min = Math.Min(Math.Min(c.Open, c.Close), min);
				initialized = true;
				}
			pp--;
			} while(px >= 0 && pp >= 0);

		if(initialized && max - min < _pitch*5) {
			int w = (_pitch*5 - (max - min))/2;
			max += w;
			min -= w;
			}
		_scaleInfo.SetPriceRange(max, min);
		}
	

	/// <summary>
	/// Min - 1 is used because column bottoms sit one above a pitch multiple, so (max - (min - 1))
	/// / pitch counts boxes. If the body's rows cover the span, the range is centred and fills
	/// exactly the body height. Example: height 240, cell 12 and pitch 10 give 200 &gt; 50, so mid
	/// 120 and range 110 map 10..230 to bottom..top. Otherwise the height grows to one cell per box
	/// and the view scrolls.
	/// </summary>
	protected override void BuildScaleInfo() {
		int firstPosition;
		FillPriceRange(out firstPosition);
		
		GraphScaleUnit pricescale_u  = new GraphScaleUnit();
		LinearTranslator ptrans = null;

		_cellHeight = _settings.cellHeight.V;
		if(_chartBodyLocation.Height/_cellHeight*_pitch > _scaleInfo.MaxPrice - (_scaleInfo.MinPrice - 1)) {
			// Label step in price units is one label per priceScaleUnitInPixel pixels: 60 / 12 *
			// 10 = 50 with the defaults and a pitch of 10.
			pricescale_u = AdjustGraphScaleUnit(GraphScaleUnit.FromFloor(_settings.priceScaleUnitInPixel.V * 1.0 / _cellHeight * _pitch));
			int mid = (_scaleInfo.MaxPrice + (_scaleInfo.MinPrice - 1))/2; 
			int range = (_chartBodyLocation.Height/_cellHeight/2 + 1)*_pitch;
			_scaleInfo.RequiredHeight = _chartBodyLocation.Height;
			ptrans = LinearTranslator.Solve(mid - range , _chartBodyLocation.Bottom, mid + range , 0);
			}
		else {
			pricescale_u = AdjustGraphScaleUnit(GraphScaleUnit.FromFloor(_settings.priceScaleUnitInPixel.V * 1.0 / _cellHeight * _pitch));
			_scaleInfo.RequiredHeight = (_scaleInfo.MaxPrice - (_scaleInfo.MinPrice - 1))/_pitch * _cellHeight;
			ptrans = LinearTranslator.Solve(_scaleInfo.MinPrice - 1, _scaleInfo.RequiredHeight, _scaleInfo.MaxPrice, 0);
			}
		_scaleInfo.UpdateScale(pricescale_u, ptrans);
		}

	public override void Paint(Graphics g, Rectangle clip) {
		DrawPriceLines(g);
		DrawChartBody(g, ref clip);
		}

	/// <summary>
	/// Nothing is drawn until BuildScaleInfo has set a translator. Lines start at the largest step
	/// multiple at or below MinPrice and stop one step above MaxPrice. Each label sits in the
	/// right-hand strip, vertically centred on its line.
	/// </summary>
	private void DrawPriceLines(Graphics g) {
		if(_scaleInfo.PriceTranslator == null) return;
		GraphScaleUnit su = _scaleInfo.PriceScaleUnit;

		double valueDiff = su.ToValue();
		double scaleTop = valueDiff * Math.Floor(((double)_scaleInfo.MinPrice)/valueDiff);
		Pen p = _settings.priceLineStyle.P;
		Brush b = _settings.priceLabelColor.B;
		float fh = DrawStringUtil.GetFontHeight(_settings.priceLabelFont.F, g);
		float rightx = _chartBodyLocation.Right;

		// Two decimals are shown only when one scale step, converted to a real price, has a
		// fractional part; otherwise labels are whole numbers.
		bool has_decimal = HasDecimal(_stock.Profile.ToRealPriceD(_scaleInfo.PriceScaleUnit.ToValue()));
		for(double val = scaleTop; val < _scaleInfo.MaxPrice + valueDiff; val += valueDiff) {
			int y = (int)_scaleInfo.PriceTranslator.Translate(val) - _scrollOffsetY ;
			g.DrawLine(p, _chartBodyLocation.Left, (float)y, rightx, (float)y);
			g.DrawString(_stock.Profile.ToRealPriceD(val).ToString(has_decimal ? "F2" : "F0"), _settings.priceLabelFont.F, b, rightx, y - fh/2);
			}
		}

	private static bool HasDecimal(double value) {
		return System.Math.Truncate(value) != value;
		}

	/// <summary>
	/// A DisplayPosition of -1, which SetData sets for an empty quote, draws nothing. The newest
	/// column takes the rightmost cell. Drawing stops once a cell lies wholly left of the clip, and
	/// cells beginning right of the clip are skipped.
	/// </summary>
	private void DrawChartBody(Graphics g, ref Rectangle clip) {
		g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
		int px = _chartBodyLocation.Right;
		int pp = _displayPosition;
		if(pp == -1) return;
		do {
			px -= _settings.cellWidth.V;
			if(px + _settings.cellWidth.V < clip.Left) return; 
			if(px <= clip.Right) DrawChartUnit(g, pp, px);	
			pp--;
			} while(pp >= 0);
		}

	private void DrawChartUnit(Graphics g, int position, int x) {
		Candle c = _quote.CandleAt(position);		
		DrawCandle(g, x , c);
		}

	/// <summary>
	/// Marks one box per pitch from the higher bound down, while above the lower bound. Open 101
	/// and close 130 with pitch 10 give boxes at 130, 120 and 110. Rising columns get two crossing
	/// lines, and falling ones get filled ellipses, each inset one pixel inside the cell.
	/// </summary>
	private void DrawCandle(Graphics g, int x , Candle c) {
		bool is_yosen = c.Open < c.Close; //PFに自身がいれた順説なので
		int width = _settings.cellWidth.V - 2;
		int height = _cellHeight - 2;
		for(int p = Math.Max(c.Open, c.Close); p > Math.Min(c.Open, c.Close); p -= _pitch) {
			float y = (float)_scaleInfo.PriceTranslator.Translate(p) - _scrollOffsetY;
			if(is_yosen) {
				g.DrawLine(_settings.yosenPen.P, x +1, y + 1, x + width + 1, y + height + 1);
				g.DrawLine(_settings.yosenPen.P, x + width, y + 1, x + 1 , y + height + 1);
				}
			else  g.FillEllipse(_settings.insenColor.B, x + 1, y + 1, width, height);
			}
		}

	/// <summary>
	/// When the step is 2.5 or less and the stock is not a currency, it is replaced with a fixed
	/// ScaleType._5 unit.
	/// </summary>
	private GraphScaleUnit AdjustGraphScaleUnit(GraphScaleUnit gu) {
		if(gu.ToValue() <= 2.5 && !_stock.Profile.IsCurrency) return new GraphScaleUnit(ScaleType._5, 0);
		return gu;
		}

	}


}
