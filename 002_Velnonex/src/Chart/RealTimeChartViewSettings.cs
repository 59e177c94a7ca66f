using Velnonex.Data;
using Velnonex.Drawing;

namespace Velnonex.Chart {
	//NOTICE
	//DO NOT USE ordinal id string value. 
	//or you must implemented cheking feature every build to mapping id/param
	//because these values are stored in velnonex configuration xml

	public class RealTimeChartViewSettings : DrawingSettingsBase {
		public DSInt headerHeight;
		public DSInt stockNameLeft;
		public DSFont headerFont;

		public DSInt itaWidth;
		public DSInt priceAreaHeight;
		public DSInt tickHeight;

		public RealTimeChartViewSettings(string id) : base(id) {
		}
		
		/// <summary>
		/// These keys name values stored in the configuration, so renaming one loses saved user
		/// values. Defaults depend on the edition at creation time.
		/// </summary>
		protected override void CreateElements() {
			headerFont = DefineFont("headerFont", "ＭＳ ゴシック", 11);
			headerHeight = DefinePositiveInt("headerHeight", 28);
			stockNameLeft = DefinePositiveInt("stockNameLeft", 64);

			bool is_fx = VelnonexVersionInfo.IsFXEdition;
			// The FX edition hides the order book, so its info zone defaults are smaller.
			itaWidth = DefinePositiveInt("itaWidth", is_fx ? 200 : 280);
			priceAreaHeight = DefinePositiveInt("priceAreaHeight", is_fx ? 136 : 152);
			tickHeight = DefinePositiveInt("tickHeight", 176);
		}
	}
}
