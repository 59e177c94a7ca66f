using Velnonex.Data;

namespace Velnonex.Screening {
	/// <summary>
	/// 結果の一行。ひとつの銘柄に結びつく。
	/// </summary>
	public class ScreeningResultItemBase {
		protected AbstractStockProfile _stock;

		public ScreeningResultItemBase(AbstractStockProfile stock) {
			_stock = stock;
		}

		public AbstractStockProfile StockProfile {
			get {
				return _stock;
			}
		}
	}
}
