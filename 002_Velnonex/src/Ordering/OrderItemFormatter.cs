using Poderosa.Util;
using Velnonex.Data;

namespace Velnonex.Ordering {
	/// <summary>
	/// The Japanese texts of the order properties.
	/// </summary>
	public class OrderItemFormatter : IOrderItemFormatter {
		public string FormatOrderCondition(OrderCondition condition) {
			return EnumDescAttribute.For(typeof(OrderCondition)).GetDescription(condition);
		}
		public string FormatOrderDealType(OrderDealType dealType) {
			switch(dealType) {
				case OrderDealType.Genbutsu: return "現物";
				case OrderDealType.CreditSeido: return "制度信用";
				case OrderDealType.CreditIppan: return "一般信用";
				case OrderDealType.Derivatives: return "先物OP";
				case OrderDealType.Settle: return "決済";
				default: return "FX";
			}
		}
		/// <summary>
		/// Both kinds of credit are 信用.
		/// </summary>
		public string FormatOrderDealTypeCategory(OrderDealType dealType) {
			return OrderingUtil.IsShinnyo(dealType)? "信用" : FormatOrderDealType(dealType);
		}
		public string FormatOrderKouza(OrderKouza kouza) {
			return kouza==OrderKouza.Tokutei? "特定" : "一般";
		}
		public string FormatOrderStatus(OrderStatus status, OrderTransactionStatus transactionStatus) {
			if(transactionStatus==OrderTransactionStatus.Lock)
				return "処理中";
			switch(status) {
				case OrderStatus.Preparing: return "予約";
				case OrderStatus.Ordered: return "注文中";
				case OrderStatus.Changed: return "訂正済";
				case OrderStatus.Traded: return "約定";
				case OrderStatus.Cancelled: return "取消済";
				default: return "失効";
			}
		}
		public string FormatPosition(OrderDealType dealType, LongShort longShort) {
			if(dealType==OrderDealType.Genbutsu)
				return "現物";
			else if(OrderingUtil.IsShinnyo(dealType))
				return longShort==LongShort.Long? "信用買" : "信用売";
			else
				return longShort==LongShort.Long? "買建" : "売建";
		}
		/// <summary>
		/// 返済期限: six months for 制度, none for 一般.
		/// </summary>
		public string FormatShinnyoKigen(OrderDealType dealType) {
			return dealType==OrderDealType.CreditSeido? "6ヶ月" : "無期限";
		}
		public string FormatShinnyoKubun(OrderDealType dealType) {
			return dealType==OrderDealType.CreditSeido? "制度" : "一般";
		}
		public string FormatStockExchange(StockExchange exchange) {
			return EnumDescAttribute.For(typeof(StockExchange)).GetDescription(exchange);
		}
		/// <summary>
		/// 買/売 for cash; 新規 or 返済 with the side of the trade for the others.
		/// </summary>
		public string FormatTradeDescription(OrderDealType dealType, LongShort longShort, OrderNewClose newOrClose) {
			bool buying = (longShort==LongShort.Long) == (newOrClose==OrderNewClose.New);
			if(dealType==OrderDealType.Genbutsu)
				return buying? "買" : "売";
			return (newOrClose==OrderNewClose.New? "新規" : "返済") + (buying? "買" : "売");
		}
	}
}
