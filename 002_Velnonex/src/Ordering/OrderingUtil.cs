using System;
using Velnonex.Data;

namespace Velnonex.Ordering {
	public static class OrderingUtil {
		/// <summary>
		/// 信用取引(制度・一般)か
		/// </summary>
		public static bool IsShinnyo(OrderDealType t) {
			return t==OrderDealType.CreditSeido || t==OrderDealType.CreditIppan;
		}
		/// <summary>
		/// Conditions whose order carries a price: the limit kinds and the stop's trigger price.
		/// </summary>
		public static bool IsSashineRequired(OrderCondition c) {
			return c==OrderCondition.Sashine || c==OrderCondition.Stop || c==OrderCondition.Yorisashi || c==OrderCondition.Hikesashi || c==OrderCondition.Sashinari;
		}
		public static bool IsFutureOrOption(StockProfileFlags flags) {
			return (flags & StockProfileFlags.DerivativeMask)!=StockProfileFlags.None;
		}
		/// <summary>
		/// IFD and IFO begin with a new order whose fill sends the rest.
		/// </summary>
		public static bool IsIFDCondition(ConditionalOrder c) {
			return c==ConditionalOrder.IFD || c==ConditionalOrder.IFO;
		}
		public static bool IsLong(LongShort ls) {
			return ls==LongShort.Long;
		}
		public static bool IsTriggerAvailable(OrderTriggerType t) {
			return t==OrderTriggerType.UpperBreak || t==OrderTriggerType.LowerBreak;
		}
		/// <summary>
		/// Fully traded, cancelled or expired orders change no more once no transaction is under way.
		/// </summary>
		public static bool IsFinalStatus(OrderStatus s, OrderTransactionStatus ts) {
			return ts==OrderTransactionStatus.Stable && (s==OrderStatus.Traded || s==OrderStatus.Cancelled || s==OrderStatus.Expired);
		}
		/// <summary>
		/// A sent order may be changed or cancelled while it is open and no transaction is under way.
		/// </summary>
		public static bool CanCancellableStatus(OrderStatus s, OrderTransactionStatus ts) {
			return ts==OrderTransactionStatus.Stable && (s==OrderStatus.Ordered || s==OrderStatus.Changed);
		}
		/// <summary>
		/// A response must be exactly one of Succeeded and Failed.
		/// </summary>
		public static void AssertCorrectDataResponseCode(DataResponseCode code) {
			DataResponseCode result = code & DataResponseCode.ResultMask;
			if(result!=DataResponseCode.Succeeded && result!=DataResponseCode.Failed)
				throw new VelnonexException(String.Format("不正な応答コードです: {0}", code));
		}
	}
}
