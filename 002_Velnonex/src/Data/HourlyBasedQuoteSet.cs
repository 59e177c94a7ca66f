/*
 * Holds a stock's loaded hourly quote and serves it at one-hour scale, or at four-hour scale,
 * which is built on first request and then cached. It also reports load results and errors to the
 * data subscriber manager under the hourly kind.
 */
using Velnonex.Data.DataProvider;
using Velnonex.Values;
using Velnonex.Scaling;

namespace Velnonex.Data {
	public class HourlyBasedQuoteSet : StockPrimaryData {
		private Quote _hourly;
		private Quote _hourly4;

		public HourlyBasedQuoteSet(Stock stock) : base(stock) {
		}

		public void SetCompleteHourly(ConcreteQuote hourly) {
			_hourly = hourly;
		}

		/// <summary>
		/// Any scale other than 1 or 4 gives null. Scale 4 groups hourly candles into fours and
		/// keeps the last group even if it is incomplete.
		/// </summary>
		public Quote GetOrCreate(int scale) {
			switch(scale) {
				case 1: return _hourly;
				case 4:
					if(_hourly4 == null) {
						_hourly4 = QuoteConverter.ShrinkWithIncompleteCandle(_hourly, 4);
					}
					return _hourly4;
				default:
					return null;
			}
		}

		public override bool FireEventToSubscriberManager() {
			VelnonexRoot.DataSubscriberManager.ReserveExecByStock(_stock, SubscribeDataKind.Hourly);
			return false;
		}

		public override void FireErrorEventToSubscriberManager(string msg) {
			VelnonexRoot.DataSubscriberManager.ReserveErrorByStock(_stock, SubscribeDataKind.Hourly, msg);
		}
	}
}
