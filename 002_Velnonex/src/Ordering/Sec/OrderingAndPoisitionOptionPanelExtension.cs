using System;
using System.Drawing;
using System.Windows.Forms;

using Poderosa;
using Poderosa.Preferences;
using Poderosa.Usability;

using Velnonex.Forms;

namespace Velnonex.Ordering.Sec {
	/// <summary>
	/// The option page of the order and position lists. It edits the ordering folder by the items'
	/// Index in it.
	/// </summary>
	public class OrderingAndPoisitionOptionPanelExtension : IOptionPanelExtension {
		private Panel _panel;
		private CheckBox _halfTransparentView;
		private Label _partialTradeDisplayLabel;
		private ComboBox _partialTradeDisplayBox;
		private Label _maxTradeElementLabel;
		private TextBox _maxTradeElementBox;
		private CheckBox _showMultipleCreditCloseWarning;
		private CheckBox _positionRefreshByTrade;

		public string Caption {
			get { return "注文/ポジション照会"; }
		}
		public Image Icon {
			get { return VelnonexRoot.CommonIcons.LargeSessions.GetBitmap(8); }
		}
		public string[] PreferenceFolderIDsToEdit {
			get { return new string[] { OrderingPreferences.PREFERENCE_ID }; }
		}
		public Panel ContentPanel {
			get { return _panel; }
		}

		public void InitiUI(IPreferenceFolder[] values) {
			if(_panel == null)
				CreatePanel();
			IPreferenceFolder f = values[0];
			OrderingPreferences pref = VelnonexRoot.FixedPreferences.Ordering;
			_halfTransparentView.Checked = f.ChildAt(pref.HalfTransparentViewItem.Index).AsItem().AsBool().Value;
			// The combo index is the enum value.
			_partialTradeDisplayBox.SelectedIndex = (int)ParseUtil.ParseEnum(f.ChildAt(pref.PartialTradeDisplayItem.PreferenceItem.Index).AsItem().AsString().Value, PartialTradeDisplay.ShowTradedPart);
			_maxTradeElementBox.Text = f.ChildAt(pref.MaxTradeElementForToolTipItem.Index).AsItem().AsInt().Value.ToString();
			_showMultipleCreditCloseWarning.Checked = f.ChildAt(pref.ShowMultipleCreditCloseWarningItem.Index).AsItem().AsBool().Value;
			_positionRefreshByTrade.Checked = f.ChildAt(pref.PositionRefreshByTradeItem.Index).AsItem().AsBool().Value;
		}

		/// <summary>
		/// Refuses a tooltip count that is not a whole number of 0 or more.
		/// </summary>
		public bool Commit(IPreferenceFolder[] values) {
			IPreferenceFolder f = values[0];
			OrderingPreferences pref = VelnonexRoot.FixedPreferences.Ordering;
			int max;
			if(!Int32.TryParse(_maxTradeElementBox.Text, out max) || max < 0) {
				BUtil.ShowWarningMessageBox("約定明細の件数には0以上の整数を入力してください");
				return false;
			}
			f.ChildAt(pref.HalfTransparentViewItem.Index).AsItem().AsBool().Value = _halfTransparentView.Checked;
			f.ChildAt(pref.PartialTradeDisplayItem.PreferenceItem.Index).AsItem().AsString().Value = ((PartialTradeDisplay)_partialTradeDisplayBox.SelectedIndex).ToString();
			f.ChildAt(pref.MaxTradeElementForToolTipItem.Index).AsItem().AsInt().Value = max;
			f.ChildAt(pref.ShowMultipleCreditCloseWarningItem.Index).AsItem().AsBool().Value = _showMultipleCreditCloseWarning.Checked;
			f.ChildAt(pref.PositionRefreshByTradeItem.Index).AsItem().AsBool().Value = _positionRefreshByTrade.Checked;
			return true;
		}

		public void Dispose() {
			if(_panel != null) {
				_panel.Dispose();
				_panel = null;
			}
		}

		/// <summary>
		/// Rows of 24 pixels from y=8, as on the ordering page.
		/// </summary>
		private void CreatePanel() {
			_panel = new Panel();
			_halfTransparentView = new CheckBox();
			_halfTransparentView.Text = "照会画面を半透明で表示(&T)";
			_halfTransparentView.Location = new Point(8, 8);
			_halfTransparentView.Size = new Size(360, 19);

			_partialTradeDisplayLabel = FormUtil.CreateLabel("一部約定の数量表示(&P)");
			_partialTradeDisplayLabel.Location = new Point(8, 32);
			_partialTradeDisplayLabel.Size = new Size(150, 19);
			// The item order must match PartialTradeDisplay.
			_partialTradeDisplayBox = FormUtil.CreateComboBox(new string[] { "約定済の数量", "未約定の数量" });
			_partialTradeDisplayBox.Location = new Point(158, 32);
			_partialTradeDisplayBox.Size = new Size(120, 19);

			_maxTradeElementLabel = FormUtil.CreateLabel("ツールチップで示す約定の数(&M)");
			_maxTradeElementLabel.Location = new Point(8, 56);
			_maxTradeElementLabel.Size = new Size(150, 19);
			_maxTradeElementBox = new TextBox();
			_maxTradeElementBox.Location = new Point(158, 56);
			_maxTradeElementBox.Size = new Size(48, 19);

			_showMultipleCreditCloseWarning = new CheckBox();
			_showMultipleCreditCloseWarning.Text = "一括表示からの信用返済時に警告(&W)";
			_showMultipleCreditCloseWarning.Location = new Point(8, 80);
			_showMultipleCreditCloseWarning.Size = new Size(360, 19);

			_positionRefreshByTrade = new CheckBox();
			_positionRefreshByTrade.Text = "約定時にポジションを更新(&R)";
			_positionRefreshByTrade.Location = new Point(8, 104);
			_positionRefreshByTrade.Size = new Size(360, 19);

			_panel.Controls.AddRange(new Control[] { _halfTransparentView, _partialTradeDisplayLabel, _partialTradeDisplayBox, _maxTradeElementLabel, _maxTradeElementBox, _showMultipleCreditCloseWarning, _positionRefreshByTrade });
		}
	}
}
