using Velnonex.Data;

namespace Velnonex.Ordering {
	/// <summary>
	/// Receives a snapshot; the snapshot is null unless the result is Succeeded.
	/// </summary>
	public delegate void StockSnapshotDelegate(AsyncOpResult result, OrderDataStockSnapshot snapshot);

	/// <summary>
	/// The day's price limits and the current price of a stock, as the broker gives them for the
	/// order form. -1 is a value the broker does not know.
	/// </summary>
	public class OrderDataStockSnapshot {
		private int _upperLimitPrice;
		private int _lowerLimitPrice;
		private int _currentPrice;

		public OrderDataStockSnapshot(int upperLimitPrice, int lowerLimitPrice, int currentPrice) {
			_upperLimitPrice = upperLimitPrice;
			_lowerLimitPrice = lowerLimitPrice;
			_currentPrice = currentPrice;
		}

		public int UpperLimitPrice {
			get { return _upperLimitPrice; }
		}
		public int LowerLimitPrice {
			get { return _lowerLimitPrice; }
		}
		public int CurrentPrice {
			get { return _currentPrice; }
		}
	}
}
