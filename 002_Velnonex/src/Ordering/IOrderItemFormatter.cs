using Velnonex.Data;

namespace Velnonex.Ordering {
	/// <summary>
	/// The texts the order form and the order and position lists show for an order's properties.
	/// </summary>
	public interface IOrderItemFormatter {
		string FormatOrderCondition(OrderCondition condition);
		string FormatOrderDealType(OrderDealType dealType);
		string FormatOrderDealTypeCategory(OrderDealType dealType);
		string FormatOrderKouza(OrderKouza kouza);
		string FormatOrderStatus(OrderStatus status, OrderTransactionStatus transactionStatus);
		string FormatPosition(OrderDealType dealType, LongShort longShort);
		string FormatShinnyoKigen(OrderDealType dealType);
		string FormatShinnyoKubun(OrderDealType dealType);
		string FormatStockExchange(StockExchange exchange);
		string FormatTradeDescription(OrderDealType dealType, LongShort longShort, OrderNewClose newOrClose);
	}
}
