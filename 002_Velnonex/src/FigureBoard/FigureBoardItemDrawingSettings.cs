/*
 * Holds the colors, fonts and metrics used by FigureBoardItemDrawing. The constructor sets fixed
 * colors, fonts and text offsets; the band heights and the sub value offset stay 0 until
 * CreateByGraphics measures text with a real Graphics, which FigureBoardContent.Attach does before
 * any drawing.
 */
using System.Drawing;
using Velnonex.Drawing;

namespace Velnonex.FigureBoard {
    public class FigureBoardItemDrawingSettings {
        public SmartColor borderColor;
        public float borderWidth = 1;

        public SmartColor labelBackColor;
        public SmartColor labelColor;
        public Font labelFont;


        public SmartColor priceBackColor;
        public SmartColor priceColor;
        public SmartColor diffPlusColor;
        public SmartColor diffMinusColor;
        public Font priceFont;
        public Font diffFont;

        //以下はCreateByGraphicsによってセットされる
        public float priceHeight;
        public float labelHeight;
        public float diffOffset;
        public float textLeft;
        public float textMoveHeight;
        public float textMargin;

        public FigureBoardItemDrawingSettings() {
            borderColor.Set(Color.Gray);

            labelBackColor.Set(Color.MediumSeaGreen);
            labelColor.Set(Color.FromArgb(208, 255, 208));
            labelFont = new Font("MS UI Gothic", 10, FontStyle.Regular);

            priceBackColor.Set(Color.FromArgb(63, 88, 75));
            priceColor.Set(Color.White);
            priceFont = new Font("Courier", 9, FontStyle.Regular);
            diffPlusColor.Set(Color.Chartreuse);
            diffMinusColor.Set(Color.Red);
            diffFont = new Font("Courier", 9, FontStyle.Bold);

            textLeft = 2;
            textMoveHeight = 4;
            textMargin = 2;
        }

        //実際のgraphicsオブジェクトを使って計算する必要がある値
        public void CreateByGraphics(Graphics g) {
            SizeF label_size = g.MeasureString("A", labelFont);
            SizeF sample_price_size = g.MeasureString("88888.00", priceFont);
            // Each band is one line of text plus textMargin above and below; a measured height of
            // 12 with margin 2 gives 16.
            labelHeight = label_size.Height + textMargin * 2;
            priceHeight = sample_price_size.Height + textMargin * 2;

            // The sub value starts 8 units past the width of a sample price, so it clears prices
            // up to that width.
            diffOffset = textLeft + sample_price_size.Width + 8;
        }
    }
}
