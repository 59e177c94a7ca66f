using System;
using System.Collections.Generic;
using Velnonex.Data;

namespace Velnonex.Ordering {
	/// <summary>
	/// The broker side of ordering, given by the data source environment. A refresh that returns
	/// Async answers later through the element's SetResponse.
	/// </summary>
	public interface IOrderDataSource {
		AsyncOpResult RefreshStockOrder(ref string message);
		AsyncOpResult RefreshDerivativeOrder(ref string message);
		AsyncOpResult RefreshStockPosition(ref string message);
		AsyncOpResult RefreshDerivativePosition(ref string message);
		AsyncOpResult RefreshFXOrder(ref string message);
		AsyncOpResult RefreshFXPosition(ref string message);
		AsyncOpResult RefreshOrder(TradeOrderItem item, ref string message);
		/// <summary>
		/// The sends throw IllegalOrderException for an order the broker refuses, with the text to
		/// show, and VelnonexException when the sending itself fails.
		/// </summary>
		void SendNewOrCloseOrder(TradeOrderItem item, string pinCode);
		void SendSpecifiedElementCloseOrder(TradeOrderItem item, string pinCode);
		void SendChangeOrder(TradeOrderItem item, string pinCode);
		void SendCancelOrder(TradeOrderItem item, string pinCode);
		/// <summary>
		/// 余力: each line's caption and amount in yen.
		/// </summary>
		KeyValuePair<string, long>[] GetPowerInfo();
		/// <summary>
		/// Answers through the callback, at once or later on the main thread.
		/// </summary>
		void GetStockSnapshot(AbstractStockProfile profile, StockSnapshotDelegate callback);
		/// <summary>
		/// The order the broker knows by this code, or null.
		/// </summary>
		TradeOrderItem GetOrder(string orderCode, OrderStatusCodeCategory category);
	}
}
