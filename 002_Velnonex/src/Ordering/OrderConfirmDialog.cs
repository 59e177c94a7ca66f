using System;
using System.Drawing;
using System.Windows.Forms;

using Velnonex.Forms;

namespace Velnonex.Ordering {
	/// <summary>
	/// Shows an order as Sec.OrderConfirmDrawing draws it and asks for the trading PIN before the
	/// order is sent, changed or cancelled. PinCode and ShowConfirmDialogChecked are read after OK.
	/// </summary>
	public class OrderConfirmDialog : Form {
		private Sec.OrderConfirmDrawing _drawing;
		private Control _orderView;
		private Label _pinCodeLabel;
		private TextBox _pinCodeBox;
		private CheckBox _showConfirmDialogBox;
		private Button _okButton;
		private Button _cancelButton;
		private bool _askPinCode;

		/// <param name="torihikiSuffix">appended to the trade type, e.g. 取消</param>
		public OrderConfirmDialog(string caption, TradeOrderItem order, bool askPinCode, string torihikiSuffix) {
			Text = caption;
			_askPinCode = askPinCode;
			_drawing = new Sec.OrderConfirmDrawing(order);
			_drawing.TorihikiSuffix = torihikiSuffix;
			OrderConfirmDrawingSettings settings = VelnonexRoot.FixedPreferences.Ordering.OrderConfirmDrawingSettings;

			_orderView = FormUtil.CreateCustomPaintControl(delegate(object sender, PaintEventArgs args) { _drawing.Draw(args.Graphics); });
			_orderView.BackColor = Color.Black;
			_orderView.Location = new Point(8, 8);
			_orderView.Size = new Size(settings.totalWidth + 4, _drawing.TotalHeight + 4);

			int y = _orderView.Bottom + 8;
			_pinCodeLabel = FormUtil.CreateLabel("取引暗証(&N)");
			_pinCodeLabel.Location = new Point(8, y + 2);
			_pinCodeLabel.Size = new Size(80, 19);
			_pinCodeBox = new TextBox();
			_pinCodeBox.PasswordChar = '*';
			_pinCodeBox.MaxLength = BRuntimeOpts.MAX_PASSWORD_LENGTH;
			_pinCodeBox.Location = new Point(88, y);
			_pinCodeBox.Size = new Size(80, 19);
			// The saved PIN is filled in as the order form does it.
			if(VelnonexRoot.FixedPreferences.AutoPinCode && VelnonexRoot.FixedPreferences.PinCodeVerified)
				_pinCodeBox.Text = VelnonexRoot.FixedPreferences.SavedPinCode;
			_pinCodeLabel.Visible = _pinCodeBox.Visible = askPinCode;

			_showConfirmDialogBox = new CheckBox();
			_showConfirmDialogBox.Text = "確認画面を表示(&S)";
			_showConfirmDialogBox.Checked = VelnonexRoot.FixedPreferences.Ordering.ShowOrderConfirmDialog;
			_showConfirmDialogBox.Location = new Point(176, y);
			_showConfirmDialogBox.Size = new Size(160, 19);

			y += 28;
			_okButton = FormUtil.CreateOKButton();
			_okButton.Location = new Point(_orderView.Right - 148, y);
			_okButton.Size = new Size(72, 24);
			_cancelButton = FormUtil.CreateCancelButton();
			_cancelButton.Location = new Point(_orderView.Right - 72, y);
			_cancelButton.Size = new Size(72, 24);

			ClientSize = new Size(_orderView.Right + 8, y + 32);
			Controls.AddRange(new Control[] { _orderView, _pinCodeLabel, _pinCodeBox, _showConfirmDialogBox, _okButton, _cancelButton });
			AcceptButton = _okButton;
			CancelButton = _cancelButton;
			FormUtil.AdjustStyleForModalDialog(this);
		}

		/// <summary>
		/// The PIN entered, or null when the dialog asks for none.
		/// </summary>
		public string PinCode {
			get { return _askPinCode? _pinCodeBox.Text : null; }
		}
		public bool ShowConfirmDialogChecked {
			get { return _showConfirmDialogBox.Checked; }
		}
	}
}
