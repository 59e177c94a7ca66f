/*
 * A label that draws its own text and, when a change is marked as rising or falling, animates from
 * the old text to the new one. SetTextWithAnimation records the old and new text and starts a 30
 * ms timer for 20 ticks; OnTick counts the ticks and invalidates, and OnPaint turns the count into
 * a 0 to 1 progress that Draw renders as a slide or a blink. With the Stable effect, or once the
 * timer stops, only the current text is drawn.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Velnonex.Drawing;

namespace Velnonex.Forms {
    public class AnimationLabel : UserControl {
        public enum AnimationStyleT {
            Slide, Blink
        }
        public enum Effect {
            Stable, Up, Down
        }
        private const int COUNTER_LENGTH = 20;

        private string _prevText;
        private string _currentText;
        private Effect _effect;
        private AnimationStyleT _animationStyle;
        private Font _fontEx;
        private ContentAlignment _alignment;

        private Timer _timer;
        private int _timeCount;

        public AnimationLabel() {
            // Double buffering paints each animation frame off-screen before it is shown.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            _timer = new Timer();
            _timer.Tick += new EventHandler(OnTick);
            _timer.Interval = 30;

            _prevText = "";
            _currentText = "";
            _alignment = ContentAlignment.MiddleLeft;
        }

        /// <summary>
        /// Drawing uses the font last set through this property (_fontEx), while text measuring
        /// uses Font.
        /// </summary>
        public override Font Font {
            get {
                return base.Font;
            }
            set {
                _fontEx = value;
                base.Font = value;
            }
        }

        public AnimationStyleT AnimationStyle {
            get {
                return _animationStyle;
            }
            set {
                _animationStyle = value;
            }
        }
        public ContentAlignment TextAlignment {
            get {
                return _alignment;
            }
            set {
                _alignment = value;
            }
        }
        public string CurrentText {
            get {
                return _currentText;
            }
        }

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            // Progress is ticks over 20, so 10 ticks give 0.5; it counts as finished (1) when the
            // effect is Stable or the timer has stopped.
            float progress = _effect == Effect.Stable || !_timer.Enabled ? 1 : (float)_timeCount / COUNTER_LENGTH;
            Draw(e.Graphics, progress);
        }

        private void OnTick(object sender, EventArgs args) {
            _timeCount++;
            // Slide repaints on every tick, but Blink only on the first tick and at the end, since
            // its inverted frame does not change in between.
            if (_animationStyle == AnimationStyleT.Slide || _timeCount == 1)
                this.Invalidate();

            if (_timeCount == COUNTER_LENGTH) {
                _timer.Stop();
                this.Invalidate();
            }
        }

        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
            if (disposing) {
                _timer.Dispose();
            }
        }

        /// <summary>
        /// Does not repaint by itself. A Stable change does not stop a running timer, but it paints
        /// as finished because _effect is Stable.
        /// </summary>
        public void SetTextWithAnimation(string currentText, Effect effect) {
            _prevText = _currentText;
            _currentText = currentText;
            _effect = effect;

            Text = _currentText;
            if (effect != Effect.Stable) {
                _timeCount = 0;
                _timer.Start();
            }
        }

        public void Draw(Graphics g, float progress) {
            SizeF prevSize = g.MeasureString(_prevText, Font);
            SizeF currentSize = g.MeasureString(_currentText, Font);

            if (_effect == Effect.Stable) {
                Brush b = new SolidBrush(ForeColor);
                // Any TextAlignment other than MiddleLeft places the text 4 pixels from the right
                // edge.
                float leftx = _alignment == ContentAlignment.MiddleLeft ? 4 : Width - 4 - currentSize.Width;
                g.DrawString(_currentText, _fontEx, b, leftx, (Height - currentSize.Height) / 2);
                b.Dispose();
            }
            else {
                // For example, height 24 at progress 0.5 gives dy 12. Up moves the old text down
                // and brings the new text in from above; Down does the reverse.
                int dy = (int)(Height * progress);
                int direction = (_effect == Effect.Up ? -1 : 1);

                if (_animationStyle == AnimationStyleT.Slide) {
                    if (progress < 1) {
                        // The outgoing text's colour mixes back and fore colour by 1 - progress,
                        // and the incoming text's colour by progress.
                        Brush now = new SolidBrush(DrawingUtil.ProportionalColor(BackColor, ForeColor, 1 - progress));
                        float leftx = _alignment == ContentAlignment.MiddleLeft ? 4 : Width - 4 - prevSize.Width;
                        g.DrawString(_prevText, _fontEx, now, leftx, (Height - prevSize.Height) / 2 - direction * dy);
                        now.Dispose();
                    }
                    if (progress > 0) {
                        Brush prev = new SolidBrush(DrawingUtil.ProportionalColor(BackColor, ForeColor, progress));
                        float leftx = _alignment == ContentAlignment.MiddleLeft ? 4 : Width - 4 - currentSize.Width;
                        g.DrawString(_currentText, _fontEx, prev, leftx, (Height - currentSize.Height) / 2 + direction * (Height - dy));
                        prev.Dispose();
                    }
                }
                else {
                    // Blink: while the animation runs, the box is filled with the fore colour and
                    // the text drawn in the back colour; at progress 1, the normal colours return.
                    Brush before = new SolidBrush(BackColor);
                    Brush current = new SolidBrush(ForeColor);
                    float leftx = _alignment == ContentAlignment.MiddleLeft ? 4 : Width - 4 - currentSize.Width;
                    g.FillRectangle(progress < 1 ? current : before, new Rectangle(Point.Empty, Size));
                    g.DrawString(_currentText, _fontEx, progress < 1 ? before : current, leftx, (Height - currentSize.Height) / 2);
                    before.Dispose();
                    current.Dispose();
                }
            }
        }
    }
}
