/*
 * Paints a floating panel inside a chart that lists figures for the candle under the cursor. The
 * panel shows the time, the four prices, then volume and the two credit figures for non-currency
 * stocks, then the value of each visible indicator. `Paint` first computes the full height with
 * `CalcHeight`, which also stores it in `LastPaintHeight`. It then reuses one `BRect` for
 * successive bands from top to bottom and draws a band only when it meets the clip rectangle.
 * `PaintMinimizedState` draws a one-row bar with a title instead. Settings default to the fixed
 * chart preferences.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Velnonex.Data;
using Velnonex.Values;

using Poderosa.Preferences;

using Brarevan;
using Brarevan.LocationOperation;
using Poderosa.Document;

namespace Velnonex.Chart {

    /// <summary>
    /// IndicatorFigureDrawingクラスはチャートウィンドウ内に組込み、
    /// マウカーソル位置の指標を表示したり、指標を非表示にしたりする
    /// コントロールを提供します。
    /// </summary>

    public class IndicatorFigureDrawing {
        
        /// <summary>
        /// Gap in pixels between the 16-pixel icon and the panel's top-right corner.
        /// </summary>
        private const int ICON_MARGIN = 2;
        private const int IMAGE_SIZE = 16;
        private const int MINIMIZED_CORNER_MARGIN = 4;
        private IndicatorFigureDrawingSettings _settings;
        /// <summary>
        /// Height from the most recent `CalcHeight`, kept for callers that need the panel size
        /// outside painting.
        /// </summary>
        private int _lastPaintHeight;
        /// <summary>
        /// Reused scratch candle that converts mid prices to the configured ask or bid side.
        /// </summary>
        private FXCandle _fxCandle = new FXCandle();
        
        public IndicatorFigureDrawing()
        {
            _settings = VelnonexRoot.FixedPreferences.Chart.IndicatorFigureDrawingSettings;
        }

        public IndicatorFigureDrawingSettings Settings {
            get {
                return _settings;
            }
            set {
                _settings = value;
            }
        }

        public int LastPaintHeight {
            get {
                return _lastPaintHeight;
            }
        }

        private int VolumeAndMiscsCount(AbstractStockProfile prof) {
            // Currencies have no volume rows. Other stocks get one volume row, plus two credit
            // rows when credit is enabled.
            if (prof.IsCurrency)
                return 0;
            else
                return 1 + (_settings.enableCredit ? 2 : 0);
        }

        /// <summary>表示要素に応じて高さを計算</summary>
        private int CalcHeight(Graphics g, AbstractStockProfile prof, RuntimeIndicatorSet indset) {
            int fontheight = DrawStringUtil.GetFontHeightAsInt(_settings.font.F, g);
            // Rows are 5 (time plus four prices), the volume and credit rows, and the visible
            // indicators, each one font height tall, plus top and bottom margins. Example:
            // non-currency with credit on, 4 visible indicators, font height 12, margin 3 gives
            // (5+3+4)*12 + 6 = 150.
            _lastPaintHeight = (5 + VolumeAndMiscsCount(prof) + indset.VisibleElementCount) * fontheight + _settings.margin.V * 2;
            return _lastPaintHeight;
        }

        /// <summary>パネルの右上から、アイコンのセット位置を計算する</summary>
        public static Rectangle TopRightToIconRect(int x, int y) {
            // Example: a top-right of (200, 10) gives (182, 12, 16, 16).
            return new Rectangle(x - ICON_MARGIN - IMAGE_SIZE, y + ICON_MARGIN, IMAGE_SIZE, IMAGE_SIZE);
        }

        /// <summary>アイコンとリスト表示用のBevelBox</summary>
        public void Paint(Graphics g, Point location, bool dragging, ref Rectangle clip, IChartDataSource data, ref CHARTPOSITION position) {
            BRect r = new BRect();

            int fontheight = DrawStringUtil.GetFontHeightAsInt(this._settings.font.F, g);

            int totalheight = CalcHeight(g, data.Stock.Profile, data.Indicators);

            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            //3D扁平の外周
            r.Set(location.X, location.Y, _settings.width.V, totalheight);
            // The border, background and icon are drawn only when the outer panel meets the clip.
            if (r.IntersectsWith(ref clip)) {
                ControlPaint.DrawBorder3D(g, r.Value, Border3DStyle.Sunken);
                // A different background marks the panel while it is being dragged.
                Brush br = dragging ? _settings.draggingBackColor.B : _settings.backColor.B;
                g.FillRectangle(br, r.Value);
                g.DrawImage(GetIcon(true), r.Right - IMAGE_SIZE - ICON_MARGIN, r.Top + ICON_MARGIN); //アイコン
            }

            Font font = this._settings.font.F;
            Brush textbr = this._settings.textColor.B;
            // Null when the cursor position does not point at data; the candle band is then
            // skipped.
            Candle y = position.IndicatesData ? data.GetCandleAt(position) : null;

            // Inner band inside the margins, tall enough for the time row, the four price rows and
            // the volume and credit rows.
            r.Set(r.Left + _settings.margin.V, r.Top + _settings.margin.V, r.Width - _settings.margin.V * 2, fontheight * (5 + VolumeAndMiscsCount(data.Stock.Profile)));
            if (y != null && r.IntersectsWith(ref clip)) {
                string text;
                // In the FX edition on daily charts, a month and day prefix is added in front of
                // the time label.
                if (VelnonexVersionInfo.IsFXEdition && data.SourceSchema.ChartUnit == Values.Quote.QuoteUnit.Daily) {
                    BDate bd = data.QuoteDateMap.DateAt(y.DateIndex);
                    text = string.Format("{0}月{1}日 {2}", bd.Month, bd.Day, data.GetTimeLabel(y.RawTime));
                } else {
                    text = data.GetTimeLabel(y.RawTime);
                }
                DrawStringUtil.Clipped(g, text, font, textbr, r.Value, r.Left, r.Top);

                // Price and volume rows are drawn at offsets pitch*1 onward, below the time row at
                // offset 0.
                DrawCandleFigures(g, data, y, textbr, r, fontheight);
            }

            //指標の値のリスト
            r.Set(r.Left, r.Bottom, r.Width, fontheight * data.Indicators.ElementCount);
            foreach (RuntimeIndicatorElement elem in data.Indicators.Elements) {
                // Hidden elements are skipped without advancing the row, so the visible ones stay
                // contiguous.
                if (!elem.Visible) continue;
                if (r.IntersectsWith(ref clip)) {
                    // Each label and value uses the element's pen color; the brush is disposed
                    // after each row.
                    SolidBrush br = new SolidBrush(elem.BPenStyle.color);
                    g.DrawString(elem.Label, font, br, r.Left, r.Top);
                    DrawStringUtil.OnCorner(g, FormatIndicatorValue(data, elem, ref position), font, br, r.Right, r.Top, Corners.TopRight);
                    br.Dispose();
                }

                r.Top += fontheight;
            }

            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
        }

        private void DrawCandleFigures(Graphics g, IChartDataSource data, Candle y, Brush br, BRect r, int pitch) {
            AbstractStockProfile ap = data.Stock.Profile;
            AskBid ask_bid = VelnonexRoot.FixedPreferences.Chart.AskBidPriceMode;
            // Loads the scratch candle so that the prices below are converted for the configured
            // ask or bid mode.
            _fxCandle.Let(y);

            string NULL = "*";

            // A nil candle shows "*" in every row instead of numbers.
            DrawCandleFiguresItem(g, "始値", y.IsNil ? NULL : ap.FormatPrice(_fxCandle.MidToValue(y.Open, ask_bid)), br, r.Left, r.Right, r.Top + pitch * 1);
            DrawCandleFiguresItem(g, "高値", y.IsNil ? NULL : ap.FormatPrice(_fxCandle.MidToValue(y.High, ask_bid)), br, r.Left, r.Right, r.Top + pitch * 2);
            DrawCandleFiguresItem(g, "安値", y.IsNil ? NULL : ap.FormatPrice(_fxCandle.MidToValue(y.Low, ask_bid)), br, r.Left, r.Right, r.Top + pitch * 3);
            DrawCandleFiguresItem(g, "終値", y.IsNil ? NULL : ap.FormatPrice(_fxCandle.MidToValue(y.Close, ask_bid)), br, r.Left, r.Right, r.Top + pitch * 4);

            // Same condition as `VolumeAndMiscsCount`, so the drawn rows match the height computed
            // earlier.
            if (!data.Stock.Profile.IsCurrency) {
                DrawCandleFiguresItem(g, "出来高", y.IsNil ? NULL : y.Volume.ToString(), br, r.Left, r.Right, r.Top + pitch * 5);
                if (_settings.enableCredit) {
                    DrawCandleFiguresItem(g, "信用買残", y.IsNil ? NULL : y.CreditLong.ToString(), br, r.Left, r.Right, r.Top + pitch * 6);
                    DrawCandleFiguresItem(g, "信用売残", y.IsNil ? NULL : y.CreditShort.ToString(), br, r.Left, r.Right, r.Top + pitch * 7);
                }
            }
        }

        private void DrawCandleFiguresItem(Graphics g, string label, string text, Brush br, int left, int right, int y) {
            g.DrawString(label, this._settings.font.F, br, left, y);
            DrawStringUtil.OnCorner(g, text, this._settings.font.F, br, right, y, Corners.TopRight);
        }

        private string FormatIndicatorValue(IChartDataSource data, RuntimeIndicatorElement elem, ref CHARTPOSITION pos) {
            // "*" is shown when the cursor is off the data and the element has no future length,
            // or when the value is NaN.
            if (!pos.IndicatesData && elem.FutureLength <= 0)
                return "*";

            double v = data.GetIndicatorValue(elem, pos);
            if (double.IsNaN(v))
                return "*";
            else
                return elem.Container.Location.FormatForFigure(v, data.Stock.Profile);
            
        }

        //カーソル位置の銘柄情報を表示するコントロールの最小化状態
        public void PaintMinimizedState(Graphics g, Point location_lefttop, ref Rectangle clip) {
            BRect r = new BRect();

            int fontheight = DrawStringUtil.GetFontHeightAsInt(this._settings.font.F, g);

            //フォント高さ
            int fh = DrawStringUtil.GetFontHeightAsInt(_settings.font.F, g);
            // The minimized bar is one font row plus the margins, placed 4 pixels in from the
            // given corner.
            int totalheight = fh + _settings.margin.V * 2;

            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            r.Set(location_lefttop.X + MINIMIZED_CORNER_MARGIN, location_lefttop.Y + MINIMIZED_CORNER_MARGIN, _settings.width.V, totalheight);
            if (r.IntersectsWith(ref clip)) {
                ControlPaint.DrawBorder3D(g, r.Value, Border3DStyle.Sunken);

                Brush br = _settings.backColor.B;
                g.FillRectangle(br, r.Value);
                g.DrawImage(GetIcon(false), r.Right - IMAGE_SIZE - ICON_MARGIN, r.Top + ICON_MARGIN); //アイコン

                Brush textbr = _settings.textColor.B;
                DrawStringUtil.Clipped(g, "チャート内指標リスト", this._settings.font.F, textbr, r.Value, r.Left, r.Top + _settings.margin.V);
            }

            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
        }

        private static Image GetIcon(bool enable_figures) {
            // Column 0 of the control-box strip; row 0 for the expanded panel, row 1 for the
            // minimized bar.
            return VelnonexRoot.CommonIcons.ControlBoxes16.GetBitmap(0, enable_figures ? 0 : 1);
        }
    }
}
