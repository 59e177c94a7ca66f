/*
 * Option page that edits the ordering preferences. The constructor places each control at fixed
 * pixel coordinates. InitUI copies values from the preference folder ppf into the controls, and
 * Commit writes the controls back into the same items. InitUI must therefore run before Commit, or
 * the defaults left in the controls will overwrite the stored settings. The preference items are
 * found by index through VelnonexRoot.FixedPreferences.Ordering. The "omit confirm dialog" box
 * holds the inverse of the stored show-confirm flag. A play button resolves the sound file name
 * against the sound directory and plays it so the user can test it.
 */
using System;
using System.Windows.Forms;
using Poderosa;
using Poderosa.Preferences;
using Velnonex.Forms;
using Velnonex.Environment;
using System.Drawing;

namespace Velnonex.Ordering {
	public class OrderingOptionPanel : Panel {
		private Label _orderFormStyleLabel;
		private ComboBox _orderFormStyleBox;
		private CheckBox _omitConfirmDialog;
		private CheckBox _showTradeNotification;
		private CheckBox _showSuccessfulOrderMessage;
		private CheckBox _askPriceDragDropOrder;
		private CheckBox _closeFormOnOrder;
		private Label _tradeNotificationSoundLabel;
		private TextBox _tradeNotificationSoundFile;
		private Button _playButton;

		public OrderingOptionPanel() {
			_orderFormStyleLabel = FormUtil.CreateLabel("注文画面のスタイル(&O)");
			_orderFormStyleLabel.Size = new Size(150, 19);
			_orderFormStyleLabel.Location = new Point(8, 8);

			// InitUI and Commit convert between SelectedIndex and OrderFormStyle by integer cast.
			// The item order here must therefore follow the enum's numeric order, so that item 0
			// matches enum value 0.
			_orderFormStyleBox = FormUtil.CreateComboBox(new string[]{"メインウィンドウの前面", "独立したウィンドウ"});
			_orderFormStyleBox.Size = new Size(180, 19);
			_orderFormStyleBox.Location = new Point(158, 8);

			_showSuccessfulOrderMessage = new CheckBox();
			_showSuccessfulOrderMessage.Text = "注文受付メッセージを表示(&S)";
			_showSuccessfulOrderMessage.Size = new Size(360, 19);
			_showSuccessfulOrderMessage.Location = new Point(8, 32);

			_askPriceDragDropOrder = new CheckBox();
			_askPriceDragDropOrder.Text = "価格ドロップでの発注時にメッセージを表示(&D)";
			_askPriceDragDropOrder.Size = new Size(360, 19);
			_askPriceDragDropOrder.Location = new Point(8, 56);

			_closeFormOnOrder = new CheckBox();
			_closeFormOnOrder.Text = "発注時に注文画面を閉じる(&L)";
			_closeFormOnOrder.Size = new Size(360, 19);
			_closeFormOnOrder.Location = new Point(8, 80);

			_omitConfirmDialog = new CheckBox();
			_omitConfirmDialog.Text = "発注確認画面を省略(&C)";
			_omitConfirmDialog.Size = new Size(180, 19);
			_omitConfirmDialog.Location = new Point(8, 104);

			_tradeNotificationSoundLabel = FormUtil.CreateLabel("約定通知音wavファイル(&W)");
			_tradeNotificationSoundLabel.Location = new Point(8, 128);
			_tradeNotificationSoundLabel.Size = new Size(150, 19);

			_tradeNotificationSoundFile = new TextBox();
			// Placed directly right of its label on the same row: the label starts at x=8 with
			// width 150, so the text box starts at x=158.
			_tradeNotificationSoundFile.Location = new Point(_tradeNotificationSoundLabel.Right, _tradeNotificationSoundLabel.Top);
			_tradeNotificationSoundFile.Size = new Size(200, 19);

			_playButton = new Button();
			_playButton.Text = "確認";
			_playButton.Click += new EventHandler(OnPlaySound);
			// The button's x is 158 + 200 + 4 = 362. It sits 2 pixels above the 19-pixel row so
			// the 24-pixel button lines up with the text box.
			_playButton.Location = new Point(_tradeNotificationSoundFile.Right + 4, _tradeNotificationSoundFile.Top - 2);
			_playButton.Size = new Size(48, 24);

			_showTradeNotification = new CheckBox();
			_showTradeNotification.Text = "約定通知ダイアログを表示(&T)";
			_showTradeNotification.Size = new Size(360, 19);
			_showTradeNotification.Location = new Point(8, 152);
			// Only the file text box follows this checkbox. The play button stays enabled either
			// way.
			_showTradeNotification.CheckedChanged += delegate(Object sender, EventArgs args) {
				_tradeNotificationSoundFile.Enabled = _showTradeNotification.Checked;
			};

			Controls.Add(_orderFormStyleLabel);
			Controls.Add(_orderFormStyleBox);
			Controls.Add(_showSuccessfulOrderMessage);
			Controls.Add(_askPriceDragDropOrder);
			Controls.Add(_closeFormOnOrder);
			Controls.Add(_omitConfirmDialog);
			Controls.Add(_tradeNotificationSoundLabel);
			Controls.Add(_tradeNotificationSoundFile);
			Controls.Add(_playButton);
			Controls.Add(_showTradeNotification);
		}

		public void InitUI(IPreferenceFolder pf, IPreferenceFolder ppf) {
			FixedPreferences fp = VelnonexRoot.FixedPreferences;
			OrderingPreferences pref = fp.Ordering;
			
			//Success Order InvokeConfirmの設定は反転して使用する
			_omitConfirmDialog.Checked = !ppf.ChildAt(pref.ShowOrderConfirmDialogItem.Index).AsItem().AsBool().Value;
			_showTradeNotification.Checked = ppf.ChildAt(pref.ShowTradeNotificationItem.Index).AsItem().AsBool().Value;
			_showSuccessfulOrderMessage.Checked = ppf.ChildAt(pref.ShowSuccessfulOrderMessageItem.Index).AsItem().AsBool().Value;
			_askPriceDragDropOrder.Checked = ppf.ChildAt(pref.AskPriceDragDropOrderItem.Index).AsItem().AsBool().Value;
			_closeFormOnOrder.Checked = ppf.ChildAt(pref.CloseFormOnOrderItem.Index).AsItem().AsBool().Value;
			// The stored value is an enum name string parsed back to OrderFormStyle, with Owned
			// passed as the default, and then cast to the combo index.
			_orderFormStyleBox.SelectedIndex = (int) ParseUtil.ParseEnum(ppf.ChildAt(pref.OrderFormStyleItem.PreferenceItem.Index).AsItem().AsString().Value, OrderFormStyle.Owned);
			_tradeNotificationSoundFile.Text = ppf.ChildAt(pref.TradeSoundFileItem.Index).AsItem().AsString().Value;
			// Set explicitly because CheckedChanged fires only when the value actually changes. If
			// the box stays unchecked, the handler never runs and the text box would stay enabled.
			_tradeNotificationSoundFile.Enabled = _showTradeNotification.Checked;
		}

		/// <summary>
		/// Writes every item unconditionally and always returns true, so this page never rejects a
		/// commit. Only ppf is touched.
		/// </summary>
		public bool Commit(IPreferenceFolder f, IPreferenceFolder ppf) {
			FixedPreferences fp = VelnonexRoot.FixedPreferences;
			OrderingPreferences pref = fp.Ordering;

			ppf.ChildAt(pref.ShowTradeNotificationItem.Index).AsItem().AsBool().Value = _showTradeNotification.Checked;
			ppf.ChildAt(pref.ShowOrderConfirmDialogItem.Index).AsItem().AsBool().Value = !_omitConfirmDialog.Checked;
			ppf.ChildAt(pref.ShowSuccessfulOrderMessageItem.Index).AsItem().AsBool().Value = _showSuccessfulOrderMessage.Checked;
			ppf.ChildAt(pref.AskPriceDragDropOrderItem.Index).AsItem().AsBool().Value = _askPriceDragDropOrder.Checked;
			ppf.ChildAt(pref.CloseFormOnOrderItem.Index).AsItem().AsBool().Value = _closeFormOnOrder.Checked;
			// Stores the enum name rather than the index. For example, index 1 is cast to
			// OrderFormStyle and saved as that member's name, which InitUI parses back.
			ppf.ChildAt(pref.OrderFormStyleItem.PreferenceItem.Index).AsItem().AsString().Value = ((OrderFormStyle)_orderFormStyleBox.SelectedIndex).ToString();
			ppf.ChildAt(pref.TradeSoundFileItem.Index).AsItem().AsString().Value = _tradeNotificationSoundFile.Text;
			return true;
		}

		/// <summary>
		/// SoundPlayer.Play plays without blocking the UI. A missing or invalid file surfaces as an
		/// exception, which is shown as a warning instead of propagating.
		/// </summary>
		private void OnPlaySound(object sender, EventArgs args) {
			String path = GetSoundFileFullPath();
			if (path.Length == 0) {
				BUtil.ShowWarningMessageBox("音声ファイルが指定されていません");
			}
			try {
				System.Media.SoundPlayer player = new System.Media.SoundPlayer(path);
				player.Play();
			}
			catch (Exception ex) {
				BUtil.ShowWarningMessageBox(ex.Message);
			}
		}

		/// <summary>
		/// A relative name such as "a.wav" becomes SoundDir\a.wav. A rooted path typed into the box
		/// is returned by Path.Combine unchanged. GetFullPath then normalizes the result into an
		/// absolute path.
		/// </summary>
		private String GetSoundFileFullPath() {
			return System.IO.Path.GetFullPath(System.IO.Path.Combine(VelnonexRoot.FixedPreferences.SoundDir, _tradeNotificationSoundFile.Text));
		}
	}
}
