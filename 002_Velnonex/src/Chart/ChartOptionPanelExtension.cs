using Poderosa.Usability;
using Poderosa.Preferences;

namespace Velnonex.Chart {
	/// <summary>オプションダイアログの「フォントと色の設定」。ChartOptionPanelを載せる</summary>
	public class ChartOptionPanelExtension : IOptionPanelExtension {
		private ChartOptionPanel _panel;

		public string Caption {
			get { return "フォントと色の設定"; }
		}
		public System.Drawing.Image Icon {
			get { return VelnonexRoot.CommonIcons.OptionDialogButtons.GetBitmap(0); }
		}
		public string[] PreferenceFolderIDsToEdit {
			get { return new string[] { "cyritia.chart", "cyritia.chart.chartDrawing", "cyritia.chart.currentPriceInfoDrawing" }; }
		}
		public System.Windows.Forms.Panel ContentPanel {
			get { return _panel; }
		}
		public void InitiUI(IPreferenceFolder[] values) {
			if (_panel == null) _panel = new ChartOptionPanel();
			_panel.InitUI(values[0], values[1], values[2]);
		}
		public bool Commit(IPreferenceFolder[] values) {
			return _panel.Commit(values[0], values[1], values[2]);
		}
		public void Dispose() {
			if (_panel != null) {
				_panel.Dispose();
				_panel = null;
			}
		}
	}
}
