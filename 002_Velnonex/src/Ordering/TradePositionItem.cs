using System;
using Velnonex.Data;

namespace Velnonex.Ordering {
	/// <summary>
	/// One position (the lots held of one stock).
	/// </summary>
	public class TradePositionItem {
		private Stock _stock;

		public TradePositionItem(Stock stock) {
			_stock = stock;
		}

		public Stock Stock {
			get { return _stock; }
		}
	}
}
