using System;
using System.Collections.Generic;
using Velnonex.Data;
using Velnonex.Environment;

namespace Velnonex.Ordering {
	/// <summary>
	/// The orders and positions of the account, refreshed from the broker
	/// (DataSourceHost.ExternalEnvironment.OrderDataSource). Making it does nothing else; every
	/// refresh needs a data source.
	/// </summary>
	public class OrderDataProvider {
		private OrderDataElement<TradeOrderList> _stockOrder;
		private OrderDataElement<TradeOrderList> _derivativeOrder;
		private OrderDataElement<TradePositionList> _stockPosition;
		private OrderDataElement<TradePositionList> _derivativePosition;
		private OrderDataElement<TradeOrderList> _fxOrder;
		private OrderDataElement<TradePositionList> _fxPosition;
		private OrderAccountInfo _accountInfo;
		private IOrderItemFormatter _orderItemFormatter;

		public OrderDataProvider() {
			_stockOrder = new OrderDataElement<TradeOrderList>(this, delegate(ref string msg) { return Source.RefreshStockOrder(ref msg); });
			_derivativeOrder = new OrderDataElement<TradeOrderList>(this, delegate(ref string msg) { return Source.RefreshDerivativeOrder(ref msg); });
			_stockPosition = new OrderDataElement<TradePositionList>(this, delegate(ref string msg) { return Source.RefreshStockPosition(ref msg); });
			_derivativePosition = new OrderDataElement<TradePositionList>(this, delegate(ref string msg) { return Source.RefreshDerivativePosition(ref msg); });
			_fxOrder = new OrderDataElement<TradeOrderList>(this, delegate(ref string msg) { return Source.RefreshFXOrder(ref msg); });
			_fxPosition = new OrderDataElement<TradePositionList>(this, delegate(ref string msg) { return Source.RefreshFXPosition(ref msg); });
			_accountInfo = new OrderAccountInfo();
			_orderItemFormatter = new OrderItemFormatter();
		}

		public OrderDataElement<TradeOrderList> StockOrder {
			get { return _stockOrder; }
		}
		public OrderDataElement<TradeOrderList> DerivativeOrder {
			get { return _derivativeOrder; }
		}
		public OrderDataElement<TradePositionList> StockPosition {
			get { return _stockPosition; }
		}
		public OrderDataElement<TradePositionList> DerivativePosition {
			get { return _derivativePosition; }
		}

		public OrderDataElement<TradeOrderList> FXOrder {
			get { return _fxOrder; }
		}
		public OrderDataElement<TradePositionList> FXPosition {
			get { return _fxPosition; }
		}
		/// <summary>
		/// What the logged-in account may trade; the data source sets it at login.
		/// </summary>
		public OrderAccountInfo AccountInfo {
			get { return _accountInfo; }
		}
		public IOrderItemFormatter OrderItemFormatter {
			get { return _orderItemFormatter; }
		}

		private IOrderDataSource Source {
			get { return VelnonexRoot.DataSourceHost.ExternalEnvironment.OrderDataSource; }
		}

		/// <summary>
		/// Throws when no data source with ordering is connected.
		/// </summary>
		public void EnsureDataSource() {
			IDataSourceEnvironment env = VelnonexRoot.DataSourceHost.ExternalEnvironment;
			if(env==null || env.OrderDataSource==null)
				throw new VelnonexException("発注機能を持つデータソースに接続されていません");
		}

		public void SendNewOrCloseOrder(TradeOrderItem item, string pinCode) {
			EnsureDataSource();
			Source.SendNewOrCloseOrder(item, pinCode);
		}
		public void SendSpecifiedElementCloseOrder(TradeOrderItem item, string pinCode) {
			EnsureDataSource();
			Source.SendSpecifiedElementCloseOrder(item, pinCode);
		}
		public void SendChangeOrder(TradeOrderItem item, string pinCode) {
			EnsureDataSource();
			Source.SendChangeOrder(item, pinCode);
		}
		public void SendCancelOrder(TradeOrderItem item, string pinCode) {
			EnsureDataSource();
			Source.SendCancelOrder(item, pinCode);
		}

		public KeyValuePair<string, long>[] GetPowerInfo() {
			EnsureDataSource();
			return Source.GetPowerInfo();
		}

		/// <summary>
		/// Without a data source the callback gets Failed at once.
		/// </summary>
		public void GetStockSnapshot(AbstractStockProfile profile, StockSnapshotDelegate callback) {
			IDataSourceEnvironment env = VelnonexRoot.DataSourceHost.ExternalEnvironment;
			if(env==null || env.OrderDataSource==null)
				callback(AsyncOpResult.Failed, null);
			else
				env.OrderDataSource.GetStockSnapshot(profile, callback);
		}

		/// <summary>
		/// A reserved (Preparing) order is kept in the stock or derivative order list, not sent.
		/// The next list from the broker replaces it.
		/// </summary>
		public void AddReservedOrder(TradeOrderItem item) {
			OrderDataElement<TradeOrderList> e = item.Stock.Profile.IsDerivative? _derivativeOrder : _stockOrder;
			if(e.Value==null)
				e.InternalSetValueAndStatus(new TradeOrderList(), VelnonexDocumentStatus.Complete);
			e.Value.AddItem(item);
			e.CallEventDelegates();
		}
		/// <summary>
		/// The caller fires the list's events.
		/// </summary>
		public void RemoveReservedOrder(TradeOrderItem item) {
			OrderDataElement<TradeOrderList> e = item.Stock.Profile.IsDerivative? _derivativeOrder : _stockOrder;
			if(e.Value!=null)
				e.Value.RemoveItem(item);
		}

		public TradeOrderItem FindTradeOrderItemByID(string orderCode) {
			TradeOrderItem item = Find(_stockOrder.Value, orderCode);
			return item!=null? item : Find(_derivativeOrder.Value, orderCode);
		}
		private static TradeOrderItem Find(TradeOrderList list, string orderCode) {
			if(list!=null) {
				foreach(TradeOrderItem item in list) {
					if(item.UniqueString==orderCode)
						return item;
				}
			}
			return null;
		}

		/// <summary>
		/// An order not in the lists yet is asked from the broker and added to its list.
		/// </summary>
		public TradeOrderItem FindOrGetTradeOrderItemByID(string orderCode, OrderStatusCodeCategory category) {
			TradeOrderItem item = FindTradeOrderItemByID(orderCode);
			if(item!=null)
				return item;
			EnsureDataSource();
			item = Source.GetOrder(orderCode, category);
			OrderDataElement<TradeOrderList> e = category==OrderStatusCodeCategory.Stock? _stockOrder : _derivativeOrder;
			if(item!=null && e.Value!=null)
				e.Value.AddItem(item);
			return item;
		}

		public void UpdateOrderStatus(string orderCode, OrderStatusEvent eventCode) {
			TradeOrderItem item = FindTradeOrderItemByID(orderCode);
			if(item!=null)
				item.LastStatusEvent = eventCode;
		}

		public void RefreshOrder(TradeOrderItem item) {
			if(item==null)
				return;
			EnsureDataSource();
			string msg = null;
			if(Source.RefreshOrder(item, ref msg)==AsyncOpResult.Failed)
				BUtil.ShowWarningMessageBox(msg);
		}
	}
}
