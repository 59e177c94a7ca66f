/*
 * Holds a stock's loaded monthly quote and forwards load results and errors to the data subscriber
 * manager under the monthly kind.
 */
using Velnonex.Data.DataProvider;
using Velnonex.Values;
using Velnonex.Scaling;

namespace Velnonex.Data {
	public class MonthlyBasedQuoteSet : StockPrimaryData{
		private Quote _monthly;

		public MonthlyBasedQuoteSet(Stock stock) : base(stock) {
		}

		public void SetCompleteMonthly(ConcreteQuote monthly) {
			_monthly = monthly;
		}

		/// <summary>
		/// Returns the stored quote as is, which is null until SetCompleteMonthly has run.
		/// </summary>
		public Quote GetOrCreate() {
			return _monthly;
		}

		public override bool FireEventToSubscriberManager() {
			VelnonexRoot.DataSubscriberManager.ReserveExecByStock(_stock, SubscribeDataKind.Monthly);
			return false;
		}

		public override void FireErrorEventToSubscriberManager(string msg) {
			VelnonexRoot.DataSubscriberManager.ReserveErrorByStock(_stock, SubscribeDataKind.Monthly, msg);
		}
	}
}
