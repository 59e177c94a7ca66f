using System;
using System.Drawing;
using System.Windows.Forms;

using Poderosa;
using Velnonex.Forms;
using Velnonex.Values;

namespace Velnonex.Ordering {
	/// <summary>
	/// 約定通知: one trade of an order. The sound file of the options is played when the dialog
	/// opens.
	/// </summary>
	public class TradeNotificationDialog : Form {
		private Label _message;
		private Button _okButton;

		public TradeNotificationDialog(TradeOrderItem item, TradeOrderItem.Element elem) {
			Text = "約定通知";
			ShowInTaskbar = false;
			TopMost = true;
			StartPosition = FormStartPosition.CenterScreen;
			FormBorderStyle = FormBorderStyle.FixedToolWindow;

			IOrderItemFormatter fmt = VelnonexRoot.OrderDataProvider.OrderItemFormatter;
			_message = FormUtil.CreateLabel(String.Format("{0} {1}\n{2}{3}\n{4}  {5:N0}円  {6:N0}{7}",
				item.Stock.Profile.Code, item.Stock.Profile.Name,
				item.DealType == OrderDealType.Genbutsu ? "現物" : OrderingUtil.IsShinnyo(item.DealType) ? "信用" : "",
				fmt.FormatTradeDescription(item.DealType, item.LongShort, item.NewOrClose),
				BTime.FormatHHMM(elem.Time), item.AdjustPriceI(elem.Price), elem.Volume, item.Stock.Profile.VolumeUnitString));
			_message.Location = new Point(8, 8);
			_message.Size = new Size(256, 56);
			_message.TextAlign = ContentAlignment.MiddleLeft;

			_okButton = FormUtil.CreateTextButton("OK", delegate(object sender, EventArgs args) { Close(); });
			_okButton.Location = new Point(188, 72);
			_okButton.Size = new Size(76, 24);

			ClientSize = new Size(272, 104);
			Controls.AddRange(new Control[] { _message, _okButton });
			AcceptButton = _okButton;
			CancelButton = _okButton;
		}

		/// <summary>
		/// A missing or broken sound file is reported and the dialog stays.
		/// </summary>
		protected override void OnShown(EventArgs e) {
			base.OnShown(e);
			string file = VelnonexRoot.FixedPreferences.Ordering.TradeSoundFileItem.Value;
			if(file.Length == 0)
				return;
			try {
				new System.Media.SoundPlayer(System.IO.Path.Combine(VelnonexRoot.FixedPreferences.SoundDir, file)).Play();
			}
			catch(Exception ex) {
				RuntimeUtil.ReportException(ex);
			}
		}
	}
}
