using System;
using System.Drawing;
using System.Windows.Forms;

using Velnonex.Data;
using Velnonex.Drawing;
using Velnonex.Values;
using Velnonex.Forms;

using Brarevan;
using Brarevan.LocationOperation;

namespace Velnonex.Chart {
    /// <summary>歩み値(TICK)の描画。新しい約定が上に来る一覧で、新着分は上からスライドして現れる</summary>
    public class TickGraphics : ViewContentGraphics {
        private TickGraphicsSettings _settings;
        private TickLayoutParam _layoutParam;
        private BRect _bound;

        //dynamic values
        private TimeAndSales _timeAndSales;
        private Stock _stock;
        private int _lastCount;
        private int _newTickCount;
        private bool _drawVolume;

        public TickGraphics(Control control, Sansa.Runtime.IPlatformBridge platform, TickGraphicsSettings settings, TickLayoutParam lp) : base(platform, control) {
            _settings = settings;
            _layoutParam = lp;
            _drawVolume = true;
            _animationTimeSec = settings.animationTime;
            _bound = new BRect();
            _rectangleOperator = new RectangleOperatorBuilder().ProbeBRect(_bound).Finish();
        }

        public TickGraphicsSettings Settings {
            get {
                return _settings;
            }
        }
        ///<summary>位置・大きさ情報</summary>
        public BRect Bound {
            get {
                return _bound;
            }
        }
        ///<summary>出来高の列を描くか。FXでは出来高がないので描かない</summary>
        public bool DrawVolume {
            get {
                return _drawVolume;
            }
            set {
                _drawVolume = value;
            }
        }

        /// <summary>
        /// With animate, the ticks added since the last call slide in from the top. A different
        /// list or stock, or animate false, just redraws.
        /// </summary>
        public void StartMotion(TimeAndSales ts, Stock stock, bool animate) {
            bool same = ts == _timeAndSales && stock == _stock;
            _newTickCount = animate && same ? Math.Max(0, ts.Count - _lastCount) : 0;
            _timeAndSales = ts;
            _stock = stock;
            _lastCount = ts.Count;
            DataUpdateDirect();
            if (_newTickCount > 0)
                _dataAnimationTimer.Initialize();
        }

        protected override void OnEndAnimation() {
            base.OnEndAnimation();
            _newTickCount = 0;
        }

        public override void Dispose() {
        }

        protected override void BuildScaleInfo() {
        }

        protected override void InvalidateForDataAnimationTick() {
            InvalidateRect(_bound);
        }

        private int RowCount {
            get {
                return Math.Max(0, (_bound.Height - _settings.margin.V * 2) / _settings.pitch.V);
            }
        }

        /// <summary>
        /// Pixels the rows are still shifted up; it runs from the height of the new rows to 0.
        /// </summary>
        private int SlideOffset() {
            if (_newTickCount == 0 || !_dataAnimationTimer.IsActive()) return 0;
            return (int)((1 - _dataAnimationTimer.value()) * _newTickCount * _settings.pitch.V);
        }

        ///<summary>
        ///指定した位置にある約定の価格を返す。無い場合は-1
        ///</summary>
        public int PriceHitTest(Point pt) {
            if (_timeAndSales == null || !_bound.Value.Contains(pt)) return -1;
            int row = (pt.Y - _bound.Top - _settings.margin.V + SlideOffset()) / _settings.pitch.V;
            int index = _lastCount - 1 - row;
            if (row < 0 || index < 0 || index >= _timeAndSales.Count) return -1;
            return _timeAndSales.TickAt(index).Price;
        }

        public override void Paint(Graphics g, Rectangle clip) {
            if (_timeAndSales == null || _bound.IsEmpty || _layoutParam.LayoutStyle == TickGraphicsSettings.LayoutStyle.None) return;
            Rectangle r = _bound.Value;
            if (!clip.IntersectsWith(r)) return;

            int offset = SlideOffset();
            double progress = _dataAnimationTimer.IsActive() ? _dataAnimationTimer.value() : 1.0;
            Color back = VelnonexRoot.FixedPreferences.Chart.DefaultBackColor;
            int x_time = r.Left + _settings.margin.V;
            int x_price = x_time + _settings.timeAreaWidth.V + _settings.priceAreaWidth.V;
            int x_volume = r.Right - _settings.margin.V;
            // One extra row is drawn while sliding, so the bottom is not left blank.
            int rows = RowCount + (offset > 0 ? 1 : 0);
            for (int row = 0; row < rows; row++) {
                int index = _lastCount - 1 - row;
                if (index < 0 || index >= _timeAndSales.Count) break;
                TickData t = _timeAndSales.TickAt(index);
                int y = r.Top + _settings.margin.V + row * _settings.pitch.V - offset;
                bool is_new = row < _newTickCount;

                BTime time = new BTime(t.Time);
                string time_str = String.Format("{0:D2}:{1:D2}:{2:D2}", time.Hour, time.Minute, t.Time % 60);
                DrawStringUtil.Clipped(g, time_str, _settings.timeFont.F, _settings.timeColor.B, r, x_time, y);

                Color price_col = _settings.priceColor.col;
                if (index > 0) {
                    int prev = _timeAndSales.TickAt(index - 1).Price;
                    if (t.Price > prev) price_col = _settings.upTickColor.col;
                    else if (t.Price < prev) price_col = _settings.downTickColor.col;
                }
                if (is_new) price_col = DrawingUtil.ProportionalColor(back, price_col, progress);
                using (SolidBrush br = new SolidBrush(price_col)) {
                    DrawStringUtil.Clipped(g, _stock.Profile.FormatPrice(t.Price), _settings.priceFont.F, br, r, x_price, y, LRAlign.Right);
                }
                if (_drawVolume) {
                    DrawStringUtil.Clipped(g, t.Volume.ToString("N0"), _settings.volumeFont.F, _settings.volumeColor.B, r, x_volume, y, LRAlign.Right);
                }
            }
        }
    }
}
