using System;
using System.Collections.Generic;
using Velnonex.Data;
using Velnonex.Values;

namespace Velnonex.Ordering {
	/// <summary>
	/// One order and the trades made on it.
	/// </summary>
	public class TradeOrderItem {
		/// <summary>
		/// One trade (fill) of the order.
		/// </summary>
		public class Element {
			private BTime _time;
			private int _price;
			private int _volume;

			public BTime Time {
				get { return _time; }
				set { _time = value; }
			}
			public int Price {
				get { return _price; }
				set { _price = value; }
			}
			public int Volume {
				get { return _volume; }
				set { _volume = value; }
			}
		}

		private Stock _stock;
		private string _uniqueString;
		private OrderStatusEvent _lastStatusEvent;
		private List<Element> _trades;

		public TradeOrderItem(Stock stock) {
			_stock = stock;
			_lastStatusEvent = OrderStatusEvent.Ignore;
			_trades = new List<Element>();
		}

		public Stock Stock {
			get { return _stock; }
		}
		/// <summary>
		/// The order code the broker gave.
		/// </summary>
		public string UniqueString {
			get { return _uniqueString; }
			set { _uniqueString = value; }
		}
		public OrderStatusEvent LastStatusEvent {
			get { return _lastStatusEvent; }
			set { _lastStatusEvent = value; }
		}
		public IEnumerable<Element> Trades {
			get { return _trades; }
		}
		public void AddTrade(Element e) {
			_trades.Add(e);
		}

		/// <summary>
		/// Prices from the data source are whole yen; inside, stock prices are kept in 0.1 yen and
		/// derivative prices as they are.
		/// </summary>
		public int AdjustReversePriceI(int price) {
			return _stock.Profile.IsDerivative? price : price * 10;
		}
	}
}
