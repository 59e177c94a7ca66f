using System.Drawing;

using Velnonex.Drawing;

namespace Velnonex.Ordering {
/// <summary>
/// Layout and colors of the position list. Each row is itemHeight pixels tall, with its frame
/// frameMargin pixels inside.
/// </summary>
public class PositionListDrawingSettings : DrawingSettingsBase {
	public DSInt itemHeight, frameMargin;
	public DSInt numberFontYOffset;
	public DSPenStyle delimiterColor, frameColor;
	public DSFont labelFont, largeLabelFont, numberFont;
	public DSBrush labelColor, numberColor, creditBuyColor, creditSellColor, plusColor, minusColor, genbutsuColor;

	public PositionListDrawingSettings(string id) : base(id) {}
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
		creditBuyColor = DefineBrush("creditBuyColor", Color.Red);
		creditSellColor = DefineBrush("creditSellColor", Color.LightBlue);
		plusColor = DefineBrush("plusColor", Color.Red);
		minusColor = DefineBrush("minusColor", Color.LightBlue);
		genbutsuColor = DefineBrush("genbutsuColor", Color.Yellow);
		}
	}
}
