/*
 * Draws the order-book rows of the board and quote view. StartItaMotion stores the ask and bid
 * ItaMotion sets and a dark-effect flag, refreshes data and starts the base class's animation
 * timer. Paint then draws a header line and every ask and bid row that passes PaintRequired. Each
 * row's vertical position comes from CalcTop, which blends between a row's source and destination
 * indices while the timer is active. Row colours are blended toward the chart's default back
 * colour for fades and for the dark effect. HitTest reuses the same visibility and position rules,
 * so the row it returns is the one drawn under the point.
 */
#pragma warning disable 1591

using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using Velnonex.Data;
using Velnonex.Drawing;
using Velnonex.Values;
using Velnonex.Forms;

using Sansa.Runtime;

using Brarevan;
using Brarevan.LocationOperation;

namespace Velnonex.Chart {
    /// <summary>板・時価の板部分のグラフィック描画</summary>
    public class ItaGraphics : ViewContentGraphics {
        private ItaGraphicsSettings _settings;
        /// <summary>
        /// Supplies the layout's total width and the X offsets and alignments of the price, remark,
        /// volume and volume-diff columns; every row is placed from these.
        /// </summary>
        private ItaLayoutParam _layoutParam;

        //dynamic values
        private ItaMotion _askMotion;
        /// <summary>
        /// Paired with _askMotion, but row counts and scroll-in and scroll-out positions always
        /// come from _askMotion.ItaSize, so both sides share one board size.
        /// </summary>
        private ItaMotion _bidMotion;
        /// <summary>
        /// When true, price, volume, remark and diff colours are first pulled toward the back
        /// colour by darkEffectRatio, before any fading is applied.
        /// </summary>
        private bool _darkEffect;

        //cache
        private bool _coverHoveredSashine;
        private bool _enableOrderCount;
        private BRect _bound;
        /// <summary>
        /// Reset at the start of each Paint, so at most one row per paint gets the hover outline.
        /// </summary>
        private bool _hoverEffectPainted;

        public ItaGraphics(Control control, Sansa.Runtime.IPlatformBridge platform, ItaGraphicsSettings settings, ItaLayoutParam lp) : base(platform, control) {
            _layoutParam = lp;
            _settings = settings;
            _bound = new BRect();
            // _bound is created once here and never replaced; the Bound property hands out this
            // same instance, and the operator built over it keeps it updated.
            _rectangleOperator = new RectangleOperatorBuilder().ProbeBRect(_bound).Finish(); //about updating _bound
        }

        ///<summary>Painting使用設定</summary>
        public ItaGraphicsSettings Settings {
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
        ///<summary>現在カーソルのある板をハイライト表示するか。取り出しやすいように一部しか表示されていない行もハイライ日表示して良いならtrue</summary>
        public bool CoverHoveredSashine {
            get {
                return _coverHoveredSashine;
            }
            set {
                _coverHoveredSashine = value;
            }
        }
        ///<summary>クオート情報に件数が含まれている時、表示できるようになったことを知らせます。ユーザ設定によります</summary>
        public bool EnableOrderCount {
            get {
                return _enableOrderCount;
            }
            set {
                _enableOrderCount = value;
            }
        }

        public ItaMotion AskMotion {
            get {
                return _askMotion;
            }
        }

        /// <summary>
        /// Derives the dark effect from the best row (index 0) of each side. A visible TokuKehai or
        /// Yorimae remark on either the best ask or the best bid turns it on.
        /// </summary>
        internal void StartItaMotion(RealtimeIta ita) {
            bool darkEffect = false;
            Sashine askPrice = ita.Ask.SashineAt(0);
            Sashine bidPrice = ita.Bid.SashineAt(0);
            darkEffect = (askPrice.Visible && (askPrice.Remark == SashineRemark.TokuKehai || askPrice.Remark == SashineRemark.Yorimae))
                      || (bidPrice.Visible && (bidPrice.Remark == SashineRemark.TokuKehai || bidPrice.Remark == SashineRemark.Yorimae));

            this.StartItaMotion(ita.AskMotion, ita.BidMotion, darkEffect);
        }
        /// <summary>
        /// The motions and the flag are stored before DataUpdateDirect and the timer start, so
        /// later painting reads this call's data.
        /// </summary>
        public void StartItaMotion(ItaMotion ask, ItaMotion bid, bool darkEffect) {
            _askMotion = ask;
            _bidMotion = bid;
            _darkEffect = darkEffect;
            //Init Graphics
            DataUpdateDirect();

            _dataAnimationTimer.Initialize();
        }

        protected override void OnEndAnimation() {
            base.OnEndAnimation();

            // Once the animation has ended, the per-price motion state is dropped, so the next
            // paint shows rows at rest.
            _askMotion.ClearPriceMotion(); //contains FadeIn
            _bidMotion.ClearPriceMotion(); //contains FadeIn
        }

        public override void Dispose() {
        }

        protected override void BuildScaleInfo() {
        }

        protected override void InvalidateForDataAnimationTick() {
            // Each animation tick repaints only this component's area, not the whole control.
            InvalidateRect(_bound);
        }
        ///<summary>
        ///指定した位置にある板のSashineMotionを返す。無い場合はnull
        ///</summary>
        public SashineMotion HitTest(Point pt) {
            // Returns null until StartItaMotion has run. The bound check is made once, then asks
            // are scanned before bids and the first row whose band holds pt.Y wins. Hidden rows,
            // such as a ScrollOut after the timer stops, cannot be hit because PaintRequired and
            // CalcTop match Paint.
            Rectangle rect = this._bound.Value;
            if (_askMotion != null) {
                if (rect.Contains(pt)) {
                    for (int i = 0; i < _askMotion.Size; i++) {
                        SashineMotion m = _askMotion.MotionAt(i);
                        if (PaintRequired(m)) {
                            int top = CalcTop(AskBid.Ask, m);
                            if (IntRange(top, this._settings.pitch.V, pt.Y)) {
                                return m;
                            }
                        }
                    }
                    for (int i = 0; i < _bidMotion.Size; i++) {
                        SashineMotion m = _bidMotion.MotionAt(i);
                        if (PaintRequired(m)) {
                            int top = CalcTop(AskBid.Bid, m);
                            if (IntRange(top, this._settings.pitch.V, pt.Y)) {
                                return m;
                            }
                        }
                    }
                }
            }
            return null;
        }
        private static bool IntRange(int a, int w, int v) {
            // Half-open range: with a=100 and w=18, values 100 through 117 are inside and 118 is
            // not, so adjacent rows never both match.
            return a <= v && v < a + w;
        }

        public override void Paint(Graphics g, Rectangle clip) {
            _settings.AssertValid();
            // Nothing is drawn until StartItaMotion has supplied motions and the bound has size.
            if (_askMotion == null || _bound.IsEmpty) return;

            PaintHeader(g);
            // Cleared before the ask rows, so the hover outline goes to the first matching row in
            // paint order, with asks checked before bids.
            _hoverEffectPainted = false;
            for (int i = 0; i < _askMotion.Size; i++) {
                SashineMotion m = _askMotion.MotionAt(i);
                if (PaintRequired(m)) PaintSashine(g, AskBid.Ask, m);
            }
            for (int i = 0; i < _bidMotion.Size; i++) {
                SashineMotion m = _bidMotion.MotionAt(i);
                if (PaintRequired(m)) PaintSashine(g, AskBid.Bid, m);
            }
        }

        private void PaintHeader(Graphics g) {
            int top = _bound.Top + 2;
            // Centres the layout's total width in the bound. With CenterX 200 and totalWidth 160,
            // baseX is 120, and each column offset is added to it.
            int baseX = _bound.CenterX - (this._layoutParam.totalWidth / 2);
            DrawStringUtil.Clipped(g, "価格", _settings.priceFont.F, _settings.priceColor.B, _bound.Value, baseX + _layoutParam.PriceAreaX(AskBid.Ask), top, LRAlign.Center);

            string str;
            // Any layout other than Plain gets separate ask and bid volume headings. Plain gets
            // one shared heading, drawn with the ask font and colour at the ask volume column.
            if (this._layoutParam.LayoutStyle != ItaGraphicsSettings.LayoutStyle.Plain) {
                str = _enableOrderCount ? "売数量(件数)" : "売数量";
                DrawStringUtil.Clipped(g, str, _settings.askVolumeFont.F, _settings.askVolumeColor.B, _bound.Value, baseX + _layoutParam.VolumeAreaX(AskBid.Ask), top, _layoutParam.VolumeAreaAlign(AskBid.Ask));
                str = _enableOrderCount ? "買数量(件数)" : "買数量";
                DrawStringUtil.Clipped(g, str, _settings.bidVolumeFont.F, _settings.bidVolumeColor.B, _bound.Value, baseX + _layoutParam.VolumeAreaX(AskBid.Bid), top, _layoutParam.VolumeAreaAlign(AskBid.Bid));
            }
            else {
                str = this._enableOrderCount ? "数量(件数)" : "数量";
                DrawStringUtil.Clipped(g, str, _settings.askVolumeFont.F, _settings.askVolumeColor.B, _bound.Value, baseX + _layoutParam.VolumeAreaX(AskBid.Ask), top, _layoutParam.VolumeAreaAlign(AskBid.Ask));
            }
        }


        //パターン:ScrollOut - Animatingにし、且つタイマが進んでいなければ描画しない
        private bool PaintRequired(SashineMotion m) {
            // ScrollOut rows are drawn only while the timer runs, because their resting index lies
            // past the board. With fadingWaitLength 0.3, FadeIn rows appear once the timer value
            // exceeds 0.3, and FadeOut rows vanish once it reaches 0.7.
            switch (m.Action) {
                case SashineAction.Move:
                    return true;
                case SashineAction.ScrollOut:
                    return (_dataAnimationTimer.IsActive());
                case SashineAction.ScrollIn:
                    return true;
                case SashineAction.FadeIn:
                    return (_dataAnimationTimer.value() > _settings.fadingWaitLength);
                case SashineAction.FadeOut:
                    return (_dataAnimationTimer.value() < 1 - _settings.fadingWaitLength);
                default:
                    return false;
            }
        }

        //ひとつの板を描画。板の色や縦位置の決定が中心
        private void PaintSashine(Graphics g, AskBid ab, SashineMotion m) {
            // The cursor is read directly on every row paint and turned into the container's
            // client coordinates, so hovering needs no mouse-event state.
            Point currentPos = this._container.PointToClient(Control.MousePosition);

            int top = CalcTop(ab, m);
            Brush brush = null;

            //Hoveredの板エフェクト
            if (this._coverHoveredSashine && !this._hoverEffectPainted && IntRange(this._bound.Left, this._bound.Width, currentPos.X) && IntRange(top, this._settings.pitch.V, currentPos.Y)) {
                using (Pen p = new Pen(this._settings.hoveredSashineColor.col)) {
                    // Outline inset 3 px on each side, starting 1 px above the row, with height
                    // pitch minus 1 and corner radius 5.
                    RoundRectUtil.Draw(g, p, new Rectangle(_bound.Left + 3, top - 1, _bound.Width - 6, this._settings.pitch.V - 1), 5);
                    this._hoverEffectPainted = true;
                }
            }

            Rectangle bound = _bound.Value;
            // The text clip drops the first pitch of the bound, where the header sits, so rows
            // moving through that band are clipped instead of overwriting the header.
            bound.Y += this._settings.pitch.V;
            bound.Height -= this._settings.pitch.V;

            int baseX = _bound.CenterX - _layoutParam.totalWidth / 2; //LayoutEngineから位置情報取得
            // A zero-width price area skips the price column entirely.
            if (this._settings.priceAreaWidth.V != 0) {
                if (m.PriceEffect == SashinePriceEffect.None) {
                    brush = new SolidBrush(CalcPriceColor(m));
                    DrawStringUtil.Clipped(g, FormatPriceString(m.Sashine.Price), _settings.priceFont.F, brush, bound, baseX + _layoutParam.PriceAreaX(ab), top, LRAlign.Center);
                } else {
                    string priceString = FormatPriceString(m.Sashine.Price);
                    SizeF fontsize = g.MeasureString(priceString, _settings.priceFont.F);
                    // A pill behind the price, 2 px wider than the text on each side and centred
                    // on the price column. For example, text 40 px wide centred at x=150 gives
                    // x=128 and width 44.
                    Rectangle backrect = new Rectangle(baseX + _layoutParam.PriceAreaX(ab) - 2 - (int)fontsize.Width / 2, top, (int)fontsize.Width + 4, this._settings.pitch.V);
                    brush = new SolidBrush(CalcPriceBackColor(m));
                    RoundRectUtil.Fill(g, brush, backrect, 3);
                    // The background brush is disposed before the variable is reused; the shared
                    // Dispose below then frees whichever text brush was created last.
                    brush.Dispose();

                    brush = new SolidBrush(CalcPriceColor(m));
                    DrawStringUtil.Clipped(g, priceString, _settings.priceFont.F, brush, bound, baseX + _layoutParam.PriceAreaX(ab), top, LRAlign.Center);
                }
                brush.Dispose();
            }
            // Remarks use the price font and are drawn only when the remark area has width and the
            // remark is not None.
            if (this._settings.remarkAreaWidth.V != 0 && m.Sashine.Remark != SashineRemark.None) {
                brush = new SolidBrush(CalcRemarkColor(m));
                DrawStringUtil.Clipped(g, FormatRemarkString(m.Sashine.Remark), _settings.priceFont.F, brush, bound, baseX + _layoutParam.RemarkAreaX(ab), top, _layoutParam.RemarkAreaAlign(ab));
                brush.Dispose();
            }
            if (this._settings.volumeAreaWidth.V != 0) {
                brush = new SolidBrush(CalcVolumeColor(ab, m));
                // While the timer runs, a row with a Tick price motion has its volume shifted
                // sideways by VibrationEffect; otherwise the offset is 0.
                int vibration = (m.PriceMotion == SashinePriceMotion.Tick) && this._dataAnimationTimer.IsActive() ? this.VibrationEffect() : 0;
                DrawStringUtil.Clipped(g, FormatVolumeString(m), ab == AskBid.Ask ? _settings.askVolumeFont.F : _settings.bidVolumeFont.F, brush, bound, baseX + vibration + _layoutParam.VolumeAreaX(ab), top, _layoutParam.VolumeAreaAlign(ab));
                brush.Dispose();

                // The volume change is shown only for rows that stay on the board (Move), during
                // animation, when it is non-zero and the preference allows it.
                if (m.Action == SashineAction.Move
                    && m.Diff != 0
                    && this._dataAnimationTimer.IsActive()
                    && VelnonexRoot.FixedPreferences.Chart.EnableItaDiff) {
                    // Positive changes get an explicit plus sign, while negative ones already
                    // carry a minus: 5 becomes "+5" and -3 stays "-3".
                    string diff = (m.Diff > 0) ? "+" + m.Diff.ToString() : m.Diff.ToString();

                    Font f = ab == AskBid.Ask ? _settings.askVolumeDiffFont.F : _settings.bidVolumeDiffFont.F;
                    // The change text drifts up to 8 px over the animation (4 px at timer value
                    // 0.5), leftward for right-aligned columns and rightward otherwise. baseX is
                    // changed only after all other columns of the row are drawn.
                    int interframeMove = (int)(_dataAnimationTimer.value() * 8);
                    if (this._layoutParam.VolumeDiffAreaAlign(ab) == LRAlign.Right) {
                        baseX -= interframeMove;
                    } else {
                        baseX += interframeMove;
                    }
                    Color c = this.CalcDiffColor(m);

                    brush = new SolidBrush(c);
                    DrawStringUtil.Clipped(g, diff, f, brush, bound, baseX + _layoutParam.VolumeDiffAreaX(ab), top, _layoutParam.VolumeDiffAreaAlign(ab));
                    brush.Dispose();
                }


            }
        }

        //板のY位置計算。アニメーション中は中間値が返る
        private int CalcTop(AskBid ab, SashineMotion m) {
            int destIndex = CalcDestSashineIndex(m);
            // At rest a row sits at its destination index. During animation, the tops of the
            // source and destination indices are blended using the timer value as the ratio.
            if (!_dataAnimationTimer.IsActive()) return IndexToTop(ab, destIndex);
            else {
                int srcIndex = CalcSrcSashineIndex(m);
                if (srcIndex == destIndex) return IndexToTop(ab, srcIndex);
                else return DrawingUtil.ProportionalInt(IndexToTop(ab, srcIndex), IndexToTop(ab, destIndex), _dataAnimationTimer.value());
            }
        }
        private int CalcSrcSashineIndex(SashineMotion m) {
            // ScrollIn rows start from index ItaSize, one slot beyond the far end of their side.
            if (m.Action == SashineAction.ScrollIn) return _askMotion.ItaSize;
            return m.SrcIndex;
        }
        private int CalcDestSashineIndex(SashineMotion m) {
            // ScrollOut rows head to index ItaSize, so they leave past the far end of their side.
            if (m.Action == SashineAction.ScrollOut) return _askMotion.ItaSize;
            return m.DestIndex;
        }
        private int IndexToTop(AskBid ab, int index) {
            int size = _askMotion.ItaSize;
            if (ab == AskBid.Ask) {
                // Asks run upward from the middle: with top 0, pitch 18, margin 4 and size 10, ask
                // index 0 is at 184, index 9 at 22, and index 10 at 4 above the top row.
                return _bound.Top + _settings.pitch.V + _settings.margin.V + (size - 1 - index) * _settings.pitch.V;
            } else {
                // Bids run downward from just below ask index 0: with the same numbers, bid index
                // 0 is at 202 and index 10 is at 382 below the last bid.
                return _bound.Top + _settings.pitch.V + _settings.margin.V + (size + index) * _settings.pitch.V;//疑似Ask + 空行 + Bid
            }
        }


        //以下の色計算には重複が多いが、板・時価の仕様は毎年変更になりきりリファクタリングしようと思いません
        private Color CalcPriceColor(SashineMotion m) {
            Color backColor = VelnonexRoot.FixedPreferences.Chart.DefaultBackColor;
            // The dark effect is applied first; a FadeIn or FadeOut then blends that result from
            // the back colour by the fade progress.
            Color colorValue = this._darkEffect ? DrawingUtil.ProportionalColor(backColor, _settings.priceColor.col, this._settings.darkEffectRatio) : _settings.priceColor.col;
            if (m.Action == SashineAction.FadeIn) {
                return DrawingUtil.ProportionalColor(backColor, colorValue, FadeInProgress());
            } else if (m.Action == SashineAction.FadeOut) {
                return DrawingUtil.ProportionalColor(backColor, colorValue, FadeOutProgress());
            } else {
                return colorValue;
            }
        }
        private Color CalcPriceBackColor(SashineMotion m) {
            Color backColor = VelnonexRoot.FixedPreferences.Chart.DefaultBackColor;
            // The highlight behind an active price shows fully for Active, fades in or out with
            // the fade progress, and otherwise matches the back colour.
            switch (m.PriceEffect) {
                case SashinePriceEffect.Active:
                    return _settings.activePriceBackColor.col;

                case SashinePriceEffect.FadeIn:
                    return DrawingUtil.ProportionalColor(backColor, _settings.activePriceBackColor.col, FadeInProgress());

                case SashinePriceEffect.FadeOut:
                    return DrawingUtil.ProportionalColor(backColor, _settings.activePriceBackColor.col, FadeOutProgress());

                default:
                    return backColor;
            }
        }
        private Color CalcVolumeColor(AskBid ab, SashineMotion m) {
            Color backColor = VelnonexRoot.FixedPreferences.Chart.DefaultBackColor;
            // Same blending as the price colour, but the base comes from the side's own volume
            // colour.
            Color colorValue = ab == AskBid.Ask ? _settings.askVolumeColor.col : _settings.bidVolumeColor.col;
            colorValue = this._darkEffect ? DrawingUtil.ProportionalColor(backColor, colorValue, this._settings.darkEffectRatio) : colorValue;

            if (m.Action == SashineAction.FadeIn) {
                return DrawingUtil.ProportionalColor(backColor, colorValue, FadeInProgress());
            } else if (m.Action == SashineAction.FadeOut) {
                return DrawingUtil.ProportionalColor(backColor, colorValue, FadeOutProgress());
            } else {
                return colorValue;
            }
        }
        private Color CalcRemarkColor(SashineMotion m) {
            Color backColor = VelnonexRoot.FixedPreferences.Chart.DefaultBackColor;
            // Same dark-effect and fade blending as the price colour, starting from the remark
            // colour.
            Color colorValue = this._darkEffect ? DrawingUtil.ProportionalColor(backColor, _settings.remarkColor.col, this._settings.darkEffectRatio) : _settings.remarkColor.col;
            if (m.Action == SashineAction.FadeIn) {
                return DrawingUtil.ProportionalColor(backColor, colorValue, FadeInProgress());
            } else if (m.Action == SashineAction.FadeOut) {
                return DrawingUtil.ProportionalColor(backColor, colorValue, FadeOutProgress());
            } else {
                return colorValue;
            }
        }

        private Color CalcDiffColor(SashineMotion m) {
            Color backColor = VelnonexRoot.FixedPreferences.Chart.DefaultBackColor;
            Color baseValue = m.Diff > 0 ? _settings.volumeDiffPositiveColor.col : _settings.volumeDiffNegativeColor.col;
            if (this._darkEffect) {
                baseValue = DrawingUtil.ProportionalColor(backColor, baseValue, this._settings.darkEffectRatio);
            }
            // The diff colour holds until timer value 0.8, then fades to the back colour over the
            // last 0.2. Multiplying by 5 maps 0.8–1 onto 0–1, so 0.9 gives a halfway blend.
            if (this._dataAnimationTimer.value() < 0.8) {
                return baseValue;
            } else if (this._dataAnimationTimer.value() < 1) {
                return DrawingUtil.ProportionalColor(baseValue, backColor, (this._dataAnimationTimer.value() - 0.8) * 5);
            } else {
                return backColor;
            }
        }
        private int VibrationEffect() {
            // Turns the timer value into a whole frame number from 0 to 16, which is passed to the
            // zig-zag helper; it is 0 when the timer is idle.
            int frameP完了CoreFrames = this._dataAnimationTimer.IsActive() ? (int)Math.Floor(this._dataAnimationTimer.value() * 16) : 0;
            return GraphicEffectUtil.LinearZigZag(8, frameP完了CoreFrames, 2);
        }
        private double FadeInProgress() {
            // Progress is 0 until the wait length, then rises linearly to 1. With wait 0.2, a
            // timer value of 0.6 gives 0.4 / 0.8 = 0.5.
            double startValue = _settings.fadingWaitLength;
            if (_dataAnimationTimer.value() < startValue) {
                return 0;
            } else {
                return (_dataAnimationTimer.value() - startValue) / (1 - startValue);
            }
        }
        private double FadeOutProgress() {
            double startValue = _settings.fadingWaitLength;
            // For timer values up to the wait length this gives 1 - value / (1 - wait); with wait
            // 0.2 and value 0.1 that is 0.875. Above the wait length it gives 0.
            if (_dataAnimationTimer.value() > startValue) {
                return 0;
            } else {
                return -(_dataAnimationTimer.value()) / (1 - startValue) + 1;
            }
        }

        private string FormatPriceString(int value) {
            return value.ToString();
        }
        private string FormatVolumeString(SashineMotion m) {
            // A zero volume shows a fixed placeholder instead of digits.
            if (m.Sashine.Volume == 0) return "      -";
            string tmp;
            StringBuilder sb = new StringBuilder();
            {
                tmp = m.Sashine.Volume.ToString();
                // Left-pads the volume with spaces to 7 characters so the columns line up: 1234
                // becomes three spaces then "1234". Longer numbers are left unpadded.
                if (tmp.Length < 7) for (int i = 0; i < 7 - tmp.Length; i++) sb.Append(' ');
                sb.Append(tmp);
            }
            // The order count is padded to 4 characters inside parentheses, so 12 becomes "(
            // 12)".
            if (this._enableOrderCount) {
                sb.Append('(');
                tmp = m.Sashine.OrderCount.ToString();
                if (tmp.Length < 4) for (int i = 0; i < 4 - tmp.Length; i++) sb.Append(' ');
                sb.Append(tmp);
                sb.Append(')');
                return sb.ToString();
            }
            return sb.ToString();
        }
        private string FormatOrderCountString(int value) {
            // Left-pads to 4 characters, the same padding as the count inside FormatVolumeString.
            string tmp = value.ToString();
            if (tmp.Length < 4) {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < 4 - tmp.Length; i++) sb.Append(' ');
                sb.Append(tmp);
                return sb.ToString();
            } else {
                return tmp;
            }
        }
        private string FormatRemarkString(SashineRemark r) {
            // Each known remark maps to a single character; None and any other value give an empty
            // string.
            switch (r) {
                case SashineRemark.Yorimae:
                    return "前";

                case SashineRemark.Hike:
                    return "引";

                case SashineRemark.Chuu:
                    return "注";

                case SashineRemark.TokuKehai:
                    return "特";

                default:
                    return "";
            }
        }
    }
}
#pragma warning restore 1591
