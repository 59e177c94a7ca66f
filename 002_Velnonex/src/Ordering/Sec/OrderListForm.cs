using System;
using System.Drawing;

using Velnonex.Data;
using Velnonex.Forms;

namespace Velnonex.Ordering.Sec {
	/// <summary>
	/// The order list of the securities editions: the stock and the derivative orders in one list.
	/// Document is the stock orders, whose loading the list shows.
	/// </summary>
	public class OrderListForm : FX.OrderAndPositionListFormBase {
		private DataThreadToMainThread _updateHandler;
		private OrderListDisplayStyle _style;
		private Comparison<TradeOrderItem>[] _comparisons;

		public OrderListForm() {
			Text = "注文照会";
			_updateHandler = new DataThreadToMainThread(OnUpdate);
			MinimumSize = new Size(600, 64);
		}

		protected override void CreateContentControls() {
			_displayStyleLabel = FormUtil.CreateLabel("表示(&C)");
			_displayStyleBox = FormUtil.CreateComboBox(new string[] { "すべて", "未約定のみ" });
			_displayStyleBox.SelectedIndexChanged += new EventHandler(OnStyleChange);
			_style = OrderListDisplayStyle.All;

			_sortLabel = FormUtil.CreateLabel("順序(&O)");
			_sortBox = FormUtil.CreateComboBox(new string[] { "発注順", "銘柄順", "状態順" });
			_sortBox.SelectedIndex = Poderosa.RuntimeUtil.AdjustIntRange(VelnonexRoot.FixedPreferences.Ordering.OrderListSortOption, 0, _sortBox.Items.Count - 1);
			_sortBox.SelectedIndexChanged += new EventHandler(OnStyleChange);

			// Order must match the sort combo items.
			_comparisons = new Comparison<TradeOrderItem>[] { OrderTimeComparison, CodeComparison, StatusComparison };

			OrderListControl ctl = new OrderListControl(this);
			ctl.ItemFormatter = VelnonexRoot.OrderDataProvider.OrderItemFormatter;
			ctl.Settings = VelnonexRoot.FixedPreferences.Ordering.OrderListDrawingSettings;
			ctl.ClientSize = new Size(720, 300);
			_list = ctl;
		}

		public OrderDataElement<TradeOrderList> Document {
			get { return VelnonexRoot.OrderDataProvider.StockOrder; }
		}

		protected override void RefreshInternalData() {
			VelnonexRoot.OrderDataProvider.StockOrder.Refresh();
			VelnonexRoot.OrderDataProvider.DerivativeOrder.Refresh();
		}
		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);
			AttachNotifier();
			RefreshInternalData();
		}
		protected override void AttachNotifier() {
			VelnonexRoot.OrderDataProvider.StockOrder.AddListener(_updateHandler);
			VelnonexRoot.OrderDataProvider.DerivativeOrder.AddListener(_updateHandler);
		}
		protected override void DetachNotifier() {
			VelnonexRoot.OrderDataProvider.StockOrder.RemoveListener(_updateHandler);
			VelnonexRoot.OrderDataProvider.DerivativeOrder.RemoveListener(_updateHandler);
		}

		private void OnUpdate() {
			try {
				SetContent();
				OnReceivedResponse();
			}
			catch(Exception ex) {
				Poderosa.RuntimeUtil.ReportException(ex);
			}
		}

		/// <summary>
		/// The orders of both lists that pass the filter, sorted. The items themselves are shown,
		/// so a change the list makes to an order stays in the provider's list.
		/// </summary>
		private void SetContent() {
			TradeOrderList stock = VelnonexRoot.OrderDataProvider.StockOrder.Value;
			TradeOrderList derivative = VelnonexRoot.OrderDataProvider.DerivativeOrder.Value;
			TradeOrderList result = null;
			if(stock != null || derivative != null) {
				result = new TradeOrderList();
				foreach(TradeOrderList l in new TradeOrderList[] { stock, derivative }) {
					if(l == null)
						continue;
					foreach(TradeOrderItem item in l) {
						if(_style == OrderListDisplayStyle.All || !OrderingUtil.IsFinalStatus(item.OrderStatus, item.TransactionStatus))
							result.AddItem(item);
					}
				}
				result.Sort(_comparisons[_sortBox.SelectedIndex]);
			}
			((OrderListControl)_list).SetContent(result);
			_list.ResetContent();
		}

		private void OnStyleChange(object sender, EventArgs args) {
			_style = (OrderListDisplayStyle)_displayStyleBox.SelectedIndex;
			VelnonexRoot.FixedPreferences.Ordering.OrderListSortOption = _sortBox.SelectedIndex;
			SetContent();
		}

		/// <summary>
		/// The newest first.
		/// </summary>
		private static int OrderTimeComparison(TradeOrderItem i1, TradeOrderItem i2) {
			int c = i2.OrderDateAsInt.CompareTo(i1.OrderDateAsInt);
			if(c != 0) return c;
			int t1 = i1.OrderTime == null ? 0 : i1.OrderTime.AsInt();
			int t2 = i2.OrderTime == null ? 0 : i2.OrderTime.AsInt();
			return t2.CompareTo(t1);
		}
		private static int CodeComparison(TradeOrderItem i1, TradeOrderItem i2) {
			int c = i1.Stock.Profile.Code.CompareTo(i2.Stock.Profile.Code);
			return c != 0 ? c : OrderTimeComparison(i1, i2);
		}
		private static int StatusComparison(TradeOrderItem i1, TradeOrderItem i2) {
			int c = i1.OrderStatus.CompareTo(i2.OrderStatus);
			return c != 0 ? c : OrderTimeComparison(i1, i2);
		}
	}
}
