using System;
using System.Drawing;
using System.Windows.Forms;

using Velnonex.Data;
using Velnonex.Forms;

namespace Velnonex.Ordering {
	/// <summary>
	/// The order form: a stock code box above an OrderControl, and buttons to send or reserve the
	/// order. The stock can be changed only for a new position.
	/// </summary>
	public class TabStyleOrderForm : Form, OrderControl.IOrderControlHost {
		private OrderFormParameter _parameter;
		private Stock _stock;
		private Label _codeLabel;
		private TextBox _codeBox;
		private Label _nameLabel;
		private OrderControl _orderControl;
		private Button _sendButton;
		private Button _reserveButton;
		private Button _closeButton;

		public TabStyleOrderForm(OrderFormParameter parameter) {
			_parameter = parameter;
			AbstractStockProfile prof = parameter.StockProfile;
			_stock = prof == null ? null : prof.Primary;
			Text = parameter.OrderCategory == OrderFormParameter.Category.Change ? "注文訂正" : "発注";

			_codeLabel = FormUtil.CreateLabel("銘柄(&C)");
			_codeLabel.Location = new Point(8, 10);
			_codeLabel.Size = new Size(56, 19);
			_codeBox = new TextBox();
			_codeBox.Location = new Point(64, 8);
			_codeBox.Size = new Size(64, 19);
			_codeBox.Text = prof == null ? "" : prof.Code;
			_codeBox.Enabled = parameter.OrderCategory == OrderFormParameter.Category.NewPosition;
			_codeBox.KeyDown += OnCodeBoxKeyDown;
			_nameLabel = FormUtil.CreateLabel(prof == null ? "" : prof.Name);
			_nameLabel.Location = new Point(136, 10);
			_nameLabel.Size = new Size(224, 19);

			_orderControl = new OrderControl(this);
			_orderControl.OrderContentChanged += OnOrderContentChanged;
			_orderControl.OmitOrderConfirmChanged += OnOrderContentChanged;
			_orderControl.Location = new Point(0, 36);
			_orderControl.Size = new Size(368, 264);
			// The buttons exist before InitContent, which may already report a changed content.
			_sendButton = FormUtil.CreateTextButton("発注(&O)", OnSend);
			_reserveButton = FormUtil.CreateTextButton("予約(&Y)", OnReserve);
			_closeButton = FormUtil.CreateTextButton("閉じる", delegate(object sender, EventArgs args) { Close(); });
			_orderControl.InitContent(parameter);
			_orderControl.Height += _orderControl.AdditionalPanelHeight;

			int y = _orderControl.Bottom + 8;
			_sendButton.Location = new Point(112, y);
			_sendButton.Size = new Size(80, 24);
			_reserveButton.Location = new Point(196, y);
			_reserveButton.Size = new Size(80, 24);
			_closeButton.Location = new Point(280, y);
			_closeButton.Size = new Size(80, 24);

			ClientSize = new Size(368, y + 32);
			Controls.AddRange(new Control[] { _codeLabel, _codeBox, _nameLabel, _orderControl, _sendButton, _reserveButton, _closeButton });
			CancelButton = _closeButton;
			OnOrderContentChanged();
		}

		public Stock CurrentStockForOrder {
			get { return _stock; }
		}
		public AbstractStockProfile CurrentStockProfile {
			get { return _stock == null ? null : _stock.Profile; }
		}

		private void OnCodeBoxKeyDown(object sender, KeyEventArgs args) {
			if(args.KeyCode != Keys.Enter)
				return;
			args.SuppressKeyPress = true;
			AbstractStockProfile prof = VelnonexRoot.GlobalStockCollection.FindExact(_codeBox.Text.Trim());
			if(prof == null) {
				BUtil.ShowWarningMessageBox(this, "銘柄が見つかりません");
				return;
			}
			_stock = prof.Primary;
			_nameLabel.Text = prof.Name;
			_orderControl.SetCurrentStockExternal(_stock);
			OnOrderContentChanged();
		}

		private void OnOrderContentChanged() {
			_sendButton.Enabled = _stock != null;
			_reserveButton.Enabled = _stock != null && _parameter.OrderCategory != OrderFormParameter.Category.Change;
		}

		private void OnSend(object sender, EventArgs args) {
			if(_orderControl.SendOrderUI() && VelnonexRoot.FixedPreferences.Ordering.CloseFormOnOrderItem.Value)
				Close();
		}
		private void OnReserve(object sender, EventArgs args) {
			if(_orderControl.ReserveOrderUI())
				Close();
		}
	}
}
