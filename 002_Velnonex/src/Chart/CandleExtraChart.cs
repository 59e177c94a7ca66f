using Velnonex.Data;

namespace Velnonex.Chart {
	/// <summary>
	/// 一本の足に付く目印: 節(前後4本の中での高値・安値)、分割、ハイライト
	/// </summary>
	public class CandleExtraChart {
		public bool fushiHigh;
		public bool fushiLow;
		public bool highlight;
		public SplitInfo splitInfo;
	}
}
