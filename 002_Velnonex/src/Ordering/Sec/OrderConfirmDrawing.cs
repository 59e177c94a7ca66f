/*
 * Paints a fixed eight-row confirmation card for one trade order, each row pairing a label cell on
 * the left with a value cell on the right. The constructor reads the drawing settings and item
 * formatter from VelnonexRoot. Draw then moves both cell rectangles down row by row, drawing
 * delimiters and text, with FormatTradeType building the first row's value. TorihikiSuffix must be
 * set before Draw for it to appear.
 */
using Velnonex.Data;
using System.Text;
using System.Drawing;


namespace Velnonex.Ordering.Sec {
  public class OrderConfirmDrawing {

    OrderConfirmDrawingSettings _settings;
    TradeOrderItem _order;
    IOrderItemFormatter _formatter;
    string _torihikiSuffix;

    public OrderConfirmDrawing(TradeOrderItem order) {
      _order = order;
      _settings = VelnonexRoot.FixedPreferences.Ordering.OrderConfirmDrawingSettings;
      _formatter = VelnonexRoot.OrderDataProvider.OrderItemFormatter;
    }

    public int TotalHeight {
      get {
        // Eight rows, matching those Draw paints; a rowHeight of 20 gives 160 pixels, below a
        // 2-pixel top margin.
        return _settings.rowHeight.V * 8;
      }
    }

    /// <summary>
    /// Optional text appended after a space to the trade row; null or empty adds nothing.
    /// </summary>
    public string TorihikiSuffix {
      get {
        return _torihikiSuffix;
      }
      set {
        _torihikiSuffix = value;
      }
    }

    public void Draw(Graphics g) {
      int x = 2;
      int y = 2;
      // The value cell starts 5 pixels right of the label cell and is 5 narrower, so its text
      // clears the vertical delimiter; both cells start at the 2-pixel margin.
      Rectangle rH = new Rectangle(x, y, _settings.headerWidth.V, _settings.rowHeight.V);
      Rectangle rB = new Rectangle(x + _settings.headerWidth.V + 5, y, _settings.bodyWidth.V - 5, _settings.rowHeight.V);

      Pen p = _settings.framePen.P;
      Velnonex.Drawing.RoundRectUtil.Draw(g, p, new Rectangle(x, y, _settings.totalWidth, TotalHeight), 4);

      // Each row draws a line under itself and a line between its two cells before its text.
      DrawHDelimiter(g, rH.Left, rH.Bottom, _settings.totalWidth);
      DrawVDelimiter(g, rH.Right, rH.Top, _settings.rowHeight.V);
      Brarevan.DrawStringUtil.MiddleLeft(g, " 取引", _settings.labelFont.F, _settings.labelColor.B, rH);
      Brarevan.DrawStringUtil.MiddleLeft(g, FormatTradeType(), _settings.labelFont.F, _order.IsBuying ? _settings.buyColor.B : _settings.sellColor.B, rB);

      NextRow(ref rH, ref rB);
      DrawHDelimiter(g, rH.Left, rH.Bottom, _settings.totalWidth);
      DrawVDelimiter(g, rH.Right, rH.Top, _settings.rowHeight.V);
      Brarevan.DrawStringUtil.MiddleLeft(g, " 銘柄", _settings.labelFont.F, _settings.labelColor.B, rH);
      Brarevan.DrawStringUtil.MiddleLeft(g, string.Format("{0} {1}", _order.Stock.Profile.Code, _order.Stock.Profile.Name)
                                    , _settings.labelFont.F, _settings.labelColor.B, rB);

      NextRow(ref rH, ref rB);
      DrawHDelimiter(g, rH.Left, rH.Bottom, _settings.totalWidth);
      DrawVDelimiter(g, rH.Right, rH.Top, _settings.rowHeight.V);
      Brarevan.DrawStringUtil.MiddleLeft(g, " 市場", _settings.labelFont.F, _settings.labelColor.B, rH);
      Brarevan.DrawStringUtil.MiddleLeft(g, _formatter.FormatStockExchange(_order.Stock.Market), _settings.labelFont.F, _settings.labelColor.B, rB);

      NextRow(ref rH, ref rB);
      DrawHDelimiter(g, rH.Left, rH.Bottom, _settings.totalWidth);
      DrawVDelimiter(g, rH.Right, rH.Top, _settings.rowHeight.V);
      Brarevan.DrawStringUtil.MiddleLeft(g, " 数量", _settings.labelFont.F, _settings.labelColor.B, rH);
      // x is passed by ref and advanced by each MiddleLeft call, so the volume, unit and any
      // partial-trade note follow one another. y is the row's vertical centre, and numbers are
      // shifted by numberFontYOffset to line up with the label font.
      x = rB.Left;
      y = rH.Top + rH.Height / 2;
      Brarevan.DrawStringUtil.MiddleLeft(g, _order.Volume.ToString("N0"), _settings.numberFont.F, _settings.numberColor.B, ref x, y + _settings.numberFontYOffset.V);
      Brarevan.DrawStringUtil.MiddleLeft(g, _order.Stock.Profile.VolumeUnitString, _settings.labelFont.F, _settings.labelColor.B, ref x, y);
      if (_order.IsPartialTraded) {
        PartialTradeDisplay pd = VelnonexRoot.FixedPreferences.Ordering.PartialTradeDisplay;
        Brarevan.DrawStringUtil.MiddleLeft(g, pd == PartialTradeDisplay.TradedVolume ? "(約定済 " : "(未約定 ", _settings.labelFont.F, _settings.labelColor.B, ref x, y);
        // Volume 1000 with TradedVolume 300 shows 300 in TradedVolume mode and 700 otherwise.
        int vol = (pd == PartialTradeDisplay.TradedVolume ? _order.TradedVolume : _order.Volume - _order.TradedVolume);
        Brarevan.DrawStringUtil.MiddleLeft(g, vol.ToString("N0"), _settings.numberFont.F, _settings.numberColor.B, ref x, y + _settings.numberFontYOffset.V);
        Brarevan.DrawStringUtil.MiddleLeft(g, _order.Stock.Profile.VolumeUnitString + ")", _settings.labelFont.F, _settings.labelColor.B, ref x, y);
      }

      NextRow(ref rH, ref rB);
      DrawHDelimiter(g, rH.Left, rH.Bottom, _settings.totalWidth);
      DrawVDelimiter(g, rH.Right, rH.Top, _settings.rowHeight.V);
      Brarevan.DrawStringUtil.MiddleLeft(g, " 注文条件", _settings.labelFont.F, _settings.labelColor.B, rH);
      x = rB.Left;
      y = rB.Top + rB.Height / 2;
      Brarevan.DrawStringUtil.MiddleLeft(g, _formatter.FormatOrderCondition(_order.Condition), _settings.labelFont.F, _settings.labelColor.B, ref x, y);
      // Price and currency label are drawn only when IsSashineRequired holds for the condition.
      if (OrderingUtil.IsSashineRequired(_order.Condition)) {
        Brarevan.DrawStringUtil.MiddleLeft(g, _order.AdjustPriceI(_order.Sashine).ToString("N0"), _settings.numberFont.F, _settings.numberColor.B, ref x, y + _settings.numberFontYOffset.V);
        Brarevan.DrawStringUtil.MiddleLeft(g, "円", _settings.labelFont.F, _settings.labelColor.B, ref x, y);
      }

      NextRow(ref rH, ref rB);
      DrawHDelimiter(g, rH.Left, rH.Bottom, _settings.totalWidth);
      DrawVDelimiter(g, rH.Right, rH.Top, _settings.rowHeight.V);
      Brarevan.DrawStringUtil.MiddleLeft(g, " 有効期限", _settings.labelFont.F, _settings.labelColor.B, rH);
      // Only OrderLimitDate.Week gets the week label; any other value shows the same-day label.
      Brarevan.DrawStringUtil.MiddleLeft(g, _order.LimitDate == OrderLimitDate.Week ? "週末" : "当日", _settings.labelFont.F, _settings.labelColor.B, rB);

      NextRow(ref rH, ref rB);
      DrawHDelimiter(g, rH.Left, rH.Bottom, _settings.totalWidth);
      DrawVDelimiter(g, rH.Right, rH.Top, _settings.rowHeight.V);
      Brarevan.DrawStringUtil.MiddleLeft(g, " 口座", _settings.labelFont.F, _settings.labelColor.B, rH);
      // Derivative stocks show a dash instead of a formatted account.
      string kouza = (_order.Stock.Profile.IsDerivative ? "--" : _formatter.FormatOrderKouza(_order.Kouza));
      Brarevan.DrawStringUtil.MiddleLeft(g, kouza, _settings.labelFont.F, _settings.labelColor.B, rB);

      // The last row draws no horizontal line; the outer frame closes the card below it.
      NextRow(ref rH, ref rB);
      DrawVDelimiter(g, rH.Right, rH.Top, _settings.rowHeight.V);
      Brarevan.DrawStringUtil.MiddleLeft(g, " 注文番号", _settings.labelFont.F, _settings.labelColor.B, rH);
      Brarevan.DrawStringUtil.MiddleLeft(g, string.IsNullOrEmpty(_order.UniqueStringEx) ? "--" : _order.UniqueStringEx, _settings.labelFont.F, _settings.labelColor.B, rB);

      NextRow(ref rH, ref rB);
    }

    /// <summary>
    /// Inset 4 pixels at each end so the line stops short of the rounded frame.
    /// </summary>
    private void DrawHDelimiter(Graphics g, int x, int y, int width) {
      Pen p = _settings.delimiterPen.P;
      g.DrawLine(p, x + 4, y, x + width - 4, y);
    }
    private void DrawVDelimiter(Graphics g, int x, int y, int height) {
      Pen p = _settings.delimiterPen.P;
      g.DrawLine(p, x, y + 4, x, y + height - 4);
    }
    /// <summary>
    /// Both cells move down one row height; ref lets Draw's own rectangles change.
    /// </summary>
    private void NextRow(ref Rectangle rh, ref Rectangle rb) {
      rh.Y += _settings.rowHeight.V;
      rb.Y += _settings.rowHeight.V;
    }

    /// <summary>
    /// Genbutsu gets its prefix before the description. Other deal types get the credit prefix and
    /// bracketed kubun only when IsShinnyo is true, so any other type yields the description alone.
    /// </summary>
    private string FormatTradeType() {
      StringBuilder b = new StringBuilder();
      OrderDealType div = _order.DealType;
      if (div == OrderDealType.Genbutsu) {
        b.Append("現物").Append(_formatter.FormatTradeDescription(div, _order.LongShort, _order.NewOrClose));
      }
      else {
        if (OrderingUtil.IsShinnyo(div)) {
          b.Append("信用");
        }
        b.Append(_formatter.FormatTradeDescription(div, _order.LongShort, _order.NewOrClose));
        if (OrderingUtil.IsShinnyo(div)) {
          b.Append(" (").Append(_formatter.FormatShinnyoKubun(div)).Append(")");
        }
      }
      if (!string.IsNullOrEmpty(_torihikiSuffix))
        b.Append(" ").Append(_torihikiSuffix);
      return b.ToString();
    }
  }
}
