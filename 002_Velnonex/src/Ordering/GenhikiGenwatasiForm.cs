using System;
using System.Drawing;
using System.Windows.Forms;

using Poderosa;
using Velnonex.Forms;

namespace Velnonex.Ordering {
	/// <summary>
	/// 現引/現渡: a margin position closed by taking (long) or delivering (short) the shares
	/// instead of a trade. InitContent gives the position's element; OK sends the close.
	/// </summary>
	public class GenhikiGenwatasiForm : Form {
		private OrderFormParameter _parameter;
		private Label _content;
		private Label _pinCodeLabel;
		private TextBox _pinCodeBox;
		private Button _okButton;
		private Button _cancelButton;

		public GenhikiGenwatasiForm() {
			_content = FormUtil.CreateLabel("");
			_content.Location = new Point(8, 8);
			_content.Size = new Size(280, 40);
			_pinCodeLabel = FormUtil.CreateLabel("取引暗証(&N)");
			_pinCodeLabel.Location = new Point(8, 58);
			_pinCodeLabel.Size = new Size(80, 19);
			_pinCodeBox = new TextBox();
			_pinCodeBox.PasswordChar = '*';
			_pinCodeBox.MaxLength = BRuntimeOpts.MAX_PASSWORD_LENGTH;
			_pinCodeBox.Location = new Point(88, 56);
			_pinCodeBox.Size = new Size(80, 19);
			_okButton = FormUtil.CreateOKButton(OnOK);
			_okButton.Location = new Point(136, 88);
			_okButton.Size = new Size(72, 24);
			_cancelButton = FormUtil.CreateCancelButton();
			_cancelButton.Location = new Point(216, 88);
			_cancelButton.Size = new Size(72, 24);

			ClientSize = new Size(296, 120);
			Controls.AddRange(new Control[] { _content, _pinCodeLabel, _pinCodeBox, _okButton, _cancelButton });
			AcceptButton = _okButton;
			CancelButton = _cancelButton;
			FormUtil.AdjustStyleForModalDialog(this);
		}

		/// <summary>
		/// A long position is taken (現引), a short one delivered (現渡), with the element's volume
		/// not yet ordered.
		/// </summary>
		public void InitContent(OrderFormParameter parameter) {
			_parameter = parameter;
			TradePositionItem pos = parameter.CurrentPosition;
			Text = pos.LongShort == LongShort.Long ? "現引" : "現渡";
			_content.Text = String.Format("{0} {1}\n{2} {3:N0}{4}", pos.Stock.Profile.Code, pos.Stock.Profile.Name,
				VelnonexRoot.OrderDataProvider.OrderItemFormatter.FormatPosition(pos.DealType, pos.LongShort), parameter.MaximumVolume, pos.Stock.Profile.VolumeUnitString);
		}

		private void OnOK(object sender, EventArgs args) {
			TradePositionItem pos = _parameter.CurrentPosition;
			TradeOrderItem o = new TradeOrderItem(pos.Stock);
			o.OrderStatus = OrderStatus.Ordered;
			o.DealType = pos.DealType;
			o.LongShort = pos.LongShort;
			o.NewOrClose = OrderNewClose.Close;
			o.Kouza = pos.OrderKouza;
			o.Volume = _parameter.MaximumVolume;
			o.TargetPosition = pos;
			o.TargetPositionElement = _parameter.PositionElement;
			o.SpecialClose = pos.LongShort == LongShort.Long ? SpecialOrderClose.Genhiki : SpecialOrderClose.Genwatasi;
			try {
				VelnonexRoot.OrderDataProvider.SendSpecifiedElementCloseOrder(o, _pinCodeBox.Text);
			}
			catch(IllegalOrderException ex) {
				BUtil.ShowWarningMessageBox(this, ex.Message);
				DialogResult = DialogResult.None;
			}
			catch(Exception ex) {
				RuntimeUtil.ReportException(ex);
				DialogResult = DialogResult.None;
			}
		}
	}
}
