using System.Drawing;
using System.Windows.Forms;
using Poderosa.Usability;
using Poderosa.Preferences;

namespace Velnonex.Chart {
	/// <summary>オプションダイアログの「マウスとキーボード」。チャート上のホイールと↑↓キーの動作を選ぶ</summary>
	public class MouseKBOptionPanelExtension : IOptionPanelExtension {
		private Panel _panel;
		private ComboBox _wheel, _upDown;

		public string Caption {
			get { return "マウスとキーボード"; }
		}
		public Image Icon {
			get { return VelnonexRoot.CommonIcons.OptionDialogButtons.GetBitmap(2); }
		}
		public string[] PreferenceFolderIDsToEdit {
			get { return new string[] { "cyritia.chart" }; }
		}
		public Panel ContentPanel {
			get { return _panel; }
		}
		//項目の並びは MouseWheelAction、UpDownKeyAction の順
		public void InitiUI(IPreferenceFolder[] values) {
			if (_panel == null) {
				_panel = new Panel();
				_wheel = AddRow("チャート上のマウスホイール", 8, "銘柄の切り替え", "スクロール");
				_upDown = AddRow("チャート上の↑↓キー", 40, "タブの切り替え", "銘柄の切り替え");
			}
			ChartPreferences cp = VelnonexRoot.FixedPreferences.Chart;
			_wheel.SelectedIndex = (int)cp.MouseWheelOnChart;
			_upDown.SelectedIndex = (int)cp.UpDownKeyAction;
		}
		public bool Commit(IPreferenceFolder[] values) {
			ChartPreferences cp = VelnonexRoot.FixedPreferences.Chart;
			cp.MouseWheelOnChart = (MouseWheelAction)_wheel.SelectedIndex;
			cp.UpDownKeyAction = (UpDownKeyAction)_upDown.SelectedIndex;
			return true;
		}
		public void Dispose() {
			if (_panel != null) {
				_panel.Dispose();
				_panel = null;
			}
		}

		private ComboBox AddRow(string text, int y, params string[] items) {
			Label l = new Label() { Text = text, Location = new Point(8, y + 3), AutoSize = true };
			ComboBox c = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(200, y), Width = 160 };
			c.Items.AddRange(items);
			_panel.Controls.Add(l);
			_panel.Controls.Add(c);
			return c;
		}
	}
}
