/*
 * Holds the persisted drawing settings for the current-price information panel: style choices,
 * fonts, colors, a delimiter pen and layout sizes. Each setting is a DS* element created in
 * CreateElements under a string key with a default value. The three style enums are stored as
 * ints, and typed properties convert them in both directions.
 */
namespace Velnonex.Chart 
{
	using System.Drawing;
	using Poderosa;
	using Poderosa.Preferences;
	using Velnonex.Drawing;

	public class CurrentPriceInfoGraphicsSettings : DrawingSettingsBase {
		public DSInt layoutStyleI;
		public DSInt fxfbFlagAndCaptionStyleI;
		public DSInt priceAnimationStyleI;
		public DSFont labelFont;
		public DSFont valueFont;
		public DSFont largeValueFont;
		public DSBrush borderColor;
		public DSPenStyle delimiterPen;
		public DSBrush plusColor, minusColor, swapColor;
		public DSBrush labelColor, valueColor, timeColor;
		public DSBrush highLowValueColor, highLowTimeColor;
		public DSBrush priceColor, askPriceColor, bidPriceColor;
		public DSInt rowPitch;
		public DSInt margin;
		public DSInt timeAreaWidth;
		public DSInt bestBidAskVolumeAreaWidth;

		/// <summary>
		/// The getter casts the stored int to the enum. The setter writes through the underlying
		/// preference item, so the new value goes to the stored setting itself.
		/// </summary>
		public LayoutStyle layoutStyle {
			get {
				return (LayoutStyle)layoutStyleI.V;
			}
			set {
				layoutStyleI.UnderlyingItem.AsInt().Value = (int)value;
			}
		}
		public FXFBCaptionStyle fxfbFlagAndCaptionStyle {
			get {
				return (FXFBCaptionStyle)fxfbFlagAndCaptionStyleI.V;
			}
			set {
				fxfbFlagAndCaptionStyleI.UnderlyingItem.AsInt().Value = (int)value;
			}
		}
		public PriceAnimationStyle priceAnimationStyle {
			get {
				return (PriceAnimationStyle)priceAnimationStyleI.V;
			}
			set {
				priceAnimationStyleI.UnderlyingItem.AsInt().Value = (int)value;
			}
		}

		public CurrentPriceInfoGraphicsSettings(string id) : base(id) {
		}
		/// <summary>
		/// Every public DS* field stays null until this runs. The first argument of each Define
		/// call is the key the value is stored under, and the second is its default.
		/// </summary>
		protected override void CreateElements() {
			layoutStyleI = DefineInt("layoutStyle",  (int)LayoutStyle.Normal);
			fxfbFlagAndCaptionStyleI = DefineInt("fxfbFlagAndCaptionStyle",  (int)FXFBCaptionStyle.FlagAndCaption);
			priceAnimationStyleI = DefineInt("priceAnimationStyle",  (int)PriceAnimationStyle.Slide);
			labelFont = DefineFont("labelFont", "ＭＳ ゴシック", 9.0f); 
			valueFont = DefineFont("valueFont", "ＭＳ ゴシック", 9.0f); 
			largeValueFont = DefineFont("largeValueFont", "OCR A Std", 18.0f, System.Drawing.FontStyle.Bold); //←見つからない可能性あり最後に選択
			borderColor = DefineBrush("borderColor", Color.Ivory);
			plusColor = DefineBrush("plusColor", Color.LightBlue); 
			minusColor = DefineBrush("minusColor", Color.Red); 
			swapColor = DefineBrush("swapColor", Color.White); 
			labelColor = DefineBrush("labelColor", Color.White); 
			valueColor = DefineBrush("valueColor", Color.LightCyan); 
			timeColor = DefineBrush("timeColor", Color.Yellow); 
			highLowValueColor = DefineBrush("highLowValueColor", Color.LightCyan); 
			highLowTimeColor = DefineBrush("highLowTimeColor", Color.Yellow); 
			priceColor = DefineBrush("priceColor", Color.Gold); 
			askPriceColor = DefineBrush("askPriceColor", Color.Gold);
			bidPriceColor = DefineBrush("bidPriceColor", Color.Peru);
			delimiterPen = DefinePenStyle("delimiterPen", Color.Ivory, BPenStyle.DashStyle.Dot, 1);
			// The row pitch and the two area widths use the positive-only definer, with defaults
			// of 16, 56 and 50.
			rowPitch = DefinePositiveInt("rowPitch", 16);
			// The margin is defined with plain DefineInt, unlike the pitch and widths, so it is
			// not put through the positive-only definer.
			margin = DefineInt("margin", 3);
			timeAreaWidth = DefinePositiveInt("timeAreaWidth", 56); 
			bestBidAskVolumeAreaWidth = DefinePositiveInt("bestBidAskVolumeAreaWidth", 50);
		}

		/// <summary>
		/// The members take implicit values 0, 1 and 2. A stored int maps to a member by that
		/// position, so reordering the members changes how saved settings are read.
		/// </summary>
		public enum FXFBCaptionStyle {
			FlagAndCaption,
			CaptionOnly,
			FlagOnly
		}

		/// <summary>
		/// None is 0 and Normal is 1. The default set in CreateElements is Normal.
		/// </summary>
		public enum LayoutStyle {
			None,
			Normal
		}

		public enum PriceAnimationStyle {
			Slide,
			Blink,
			/// <summary>
			/// Wipe has the same value as Blink, so both names store as 1. A stored 1 cannot tell
			/// the two apart.
			/// </summary>
			Wipe = Blink
		}
		
	}
	
}
