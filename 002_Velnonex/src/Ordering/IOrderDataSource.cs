using System;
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
		AsyncOpResult RefreshOrder(TradeOrderItem item, ref string message);
		/// <summary>
		/// The order the broker knows by this code, or null.
		/// </summary>
		TradeOrderItem GetOrder(string orderCode, OrderStatusCodeCategory category);
	}
}
