using System.Drawing;

using Velnonex.Drawing;

namespace Velnonex.Ordering {
/// <summary>
/// Layout and colors of the order list. Each row is itemHeight pixels tall, with its frame
/// frameMargin pixels inside.
/// </summary>
public class TradeOrderListDrawingSettings : DrawingSettingsBase {
	public DSInt itemHeight, frameMargin;
	public DSInt numberFontYOffset;
	public DSPenStyle delimiterColor, frameColor;
	public DSFont labelFont, largeLabelFont, numberFont;
	public DSBrush labelColor, numberColor, buyColor, sellColor, reserveColor, finalStatusColor, genbutsuColor, shinnyoColor, stockColor;

	public TradeOrderListDrawingSettings(string id) : base(id) {}
	protected override void CreateElements() {
		itemHeight = DefinePositiveInt("itemHeight", 40);
		frameMargin = DefineInt("frameMargin", 2);
		// Can be negative; it nudges numbers vertically against labels.
		numberFontYOffset = DefineInt("numberFontYOffset", -1);
		delimiterColor = DefinePenStyle("delimiterColor", Color.DarkOliveGreen, BPenStyle.DashStyle.Dot, 1);
		frameColor = DefinePenStyle("frameColor", Color.DarkOliveGreen, BPenStyle.DashStyle.Solid, 1);
		labelFont = DefineFont("labelFont", "ＭＳ ゴシック", 9);
		largeLabelFont = DefineFont("largeLabelFont", "ＭＳ ゴシック", 10.5f);
		numberFont = DefineFont("numberFont", "ＭＳ ゴシック", 11);
		labelColor = DefineBrush("labelColor", Color.White);
		numberColor = DefineBrush("numberColor", Color.LightCyan);
		buyColor = DefineBrush("buyColor", Color.Red);
		sellColor = DefineBrush("sellColor", Color.LightBlue);
		reserveColor = DefineBrush("reserveColor", Color.Orange);
		finalStatusColor = DefineBrush("finalStatusColor", Color.Gray);
		genbutsuColor = DefineBrush("genbutsuColor", Color.Yellow);
		shinnyoColor = DefineBrush("shinnyoColor", Color.Violet);
		stockColor = DefineBrush("stockColor", Color.White);
		}
	}
}
