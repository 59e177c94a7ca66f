/*
 * Shows a small fixed-size modal window with one masked text box, an OK button and a Cancel
 * button, and exposes the typed PIN through Result. Only the OK click handler copies the text into
 * _result, and AcceptButton and CancelButton tie Enter and Escape to the two buttons.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Velnonex.Forms;
using Velnonex.Drawing;

namespace Velnonex.Ordering {
	public class PinCodeDialog : Form {
		private TextBox _pinCodeBox;
		private Button _okButton;
		private Button _cancelButton;
		private string _result;

		public PinCodeDialog() {
			Text = "取引暗証の入力";
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this._pinCodeBox = new TextBox();
			this._pinCodeBox.PasswordChar = '*';
			this._okButton = FormUtil.CreateOKButton();
			this._cancelButton = FormUtil.CreateCancelButton();
		
			_pinCodeBox.Location = new Point(8, 4);
			_pinCodeBox.Size = new Size(80, 19);
			// Input length is capped by the shared runtime limit, so Result can never be longer
			// than BRuntimeOpts.MAX_PASSWORD_LENGTH.
			_pinCodeBox.MaxLength = BRuntimeOpts.MAX_PASSWORD_LENGTH;
			_okButton.Location = new Point(92, 3);
			_okButton.Size = new Size(62, 22);
			_okButton.Click += new EventHandler(OnOK);
			_cancelButton.Location = new Point(156, 3);
			_cancelButton.Size = new Size(62, 22);

			ClientSize = new Size(224, 28);
			Controls.AddRange(new Control[] {_pinCodeBox, _okButton, _cancelButton});
			AcceptButton = (IButtonControl)_okButton;
			CancelButton = (IButtonControl)_cancelButton;

			FormUtil.AdjustStyleForModalDialog(this);
		}

		public string Result {
			get {
				return _result;
			}
		}

		/// <summary>
		/// This is the only assignment of _result, so Result stays null when the user cancels
		/// without pressing OK.
		/// </summary>
		private void OnOK(object sender, EventArgs args) {
			_result = _pinCodeBox.Text;
		}
	}
}
