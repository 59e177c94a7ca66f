/*
 * Paints one board item at a given position: a bordered label band with the item's label, and
 * below it a bordered price band with the current value and, when present, the signed sub value. A
 * progress from 0 to 1 animates the value text, which slides down into place while its color is
 * computed from the band's background toward its final color.
 */
using System.Drawing;

using Velnonex.Drawing;

namespace Velnonex.FigureBoard {
    public class FigureBoardItemDrawing {
        private FigureBoardItemDrawingSettings _settings;
        public FigureBoardItemDrawing() {
            _settings = new FigureBoardItemDrawingSettings();
        }
        public FigureBoardItemDrawingSettings Settings {
            get { return _settings; }
        }

        public void Draw(Graphics g, FigureBoardItem value, PointF pos, float width, float progress) { //変化的な描画はprogressで制御
            Pen pen_border = new Pen(_settings.borderColor.col, _settings.borderWidth);
            // Fills are inset by one pixel so the border drawn next stays visible.
            g.FillRectangle(_settings.labelBackColor.B, new RectangleF(pos.X + 1, pos.Y + 1, width - 1, _settings.labelHeight - 1));
            g.DrawRectangle(pen_border, pos.X, pos.Y, width, _settings.labelHeight);
            g.DrawString(value.Label, _settings.labelFont, _settings.labelColor.B, pos.X + _settings.textLeft, pos.Y + _settings.textMargin);
            g.FillRectangle(_settings.priceBackColor.B, new RectangleF(pos.X + 1, pos.Y + _settings.labelHeight + 1, width - 1, _settings.priceHeight - 1));
            g.DrawRectangle(pen_border, pos.X, pos.Y + _settings.labelHeight, width, _settings.priceHeight);
            pen_border.Dispose();

            double v = value.CurrentValue;
            // NaN shows as a dash; otherwise the value has two decimals with group separators,
            // right-aligned to width 8.
            string price_str = double.IsNaN(v) ? "-" : string.Format("{0,8:N2}", v);

            // At progress 0 the text sits textMoveHeight above its rest position (4 with default
            // settings) and at 1 it rests; progress 0.5 gives dy = 2.
            float dy = (1 - progress) * _settings.textMoveHeight;

            Color prc_col = DrawingUtil.ProportionalColor(_settings.priceBackColor.col, _settings.priceColor.col, progress);
            SolidBrush prc_br = new SolidBrush(prc_col);
            g.DrawString(price_str, _settings.priceFont, prc_br, pos.X + _settings.textLeft, pos.Y + _settings.labelHeight + _settings.textMargin - dy);
            prc_br.Dispose();

            double subv = value.CurrentSubValue;
            if (!double.IsNaN(subv)) {
                Color diff_col = DrawingUtil.ProportionalColor(_settings.priceBackColor.col, subv >= 0 ? _settings.diffPlusColor.col : _settings.diffMinusColor.col, progress);
                SolidBrush diff_br = new SolidBrush(diff_col);
                // Zero and positive values get an explicit plus sign, negative ones carry the
                // minus from the number format; the whole sub value is skipped when NaN.
                string format = subv < 0 ? "{0:N2}" : "+{0:N2}";
                g.DrawString(string.Format(format, subv), _settings.diffFont, diff_br, pos.X + _settings.diffOffset, pos.Y + _settings.labelHeight + _settings.textMargin - dy);
                diff_br.Dispose();
            }
        }

    }
}
