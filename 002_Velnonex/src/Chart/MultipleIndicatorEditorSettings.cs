using Velnonex.Drawing;

namespace Velnonex.Chart {
	/// <summary>テクニカル指標設定ダイアログの大きさ</summary>
	public class MultipleIndicatorEditorSettings : DrawingSettingsBase {
		public DSInt width, height;

		public MultipleIndicatorEditorSettings(string id) : base(id) {
		}
		protected override void CreateElements() {
			width = DefinePositiveInt("width", 420);
			height = DefinePositiveInt("height", 480);
		}
	}
}
