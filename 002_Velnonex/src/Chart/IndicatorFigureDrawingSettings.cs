/*
 * Defines the drawing settings for indicator figure boxes: text, background and
 * dragging-background brushes, a font, a positive width and a margin. Each one has an id and a
 * default, created through the base class's Define helpers. The credit flag is computed from the
 * edition instead.
 */
namespace Velnonex.Chart {
	using System.Drawing;

	using Velnonex.Forms;
	using Velnonex.Drawing;

	public class IndicatorFigureDrawingSettings : DrawingSettingsBase {
		public DSBrush textColor;
		public DSBrush backColor;
		public DSBrush draggingBackColor;
		public DSFont font;
		public DSInt width;
		public DSInt margin;
		public bool enableCredit;

		public IndicatorFigureDrawingSettings(string id)
			: base(id) {
		}

		protected override void CreateElements() {
			this.textColor = this.DefineBrush("textColor", Color.White);
			// Both backgrounds share RGB (24,24,48); normal uses alpha 192, partly see-through,
			// and dragging uses 255, opaque.
			this.backColor = this.DefineBrush("backColor", Color.FromArgb(192, 24, 24, 48));
			this.draggingBackColor = this.DefineBrush("draggingBackColor", Color.FromArgb(255, 24, 24, 48));
			
			this.font = this.DefineFont("font", "ＭＳ ゴシック", 9.0f);
			this.width = this.DefinePositiveInt("width", 220);
			this.margin = this.DefineInt("margin", 5);

			// False only for the HatchukunTX edition.
			this.enableCredit = !(VelnonexVersionInfo.EDITION == VelnonexEditions.HatchukunTX);
		}
	}
}
