using Velnonex.Data;

namespace Velnonex.Chart {
	/// <summary>
	/// チャートのセッションを作るときに渡すスキーマと銘柄
	/// </summary>
	public class ChartSessionCreateParamBase {
		private ChartSchema _schema;
		private Stock _stock;

		public ChartSessionCreateParamBase(ChartSchema schema, Stock stock) {
			_schema = schema;
			_stock = stock;
		}
		public ChartSchema Schema {
			get { return _schema; }
		}
		public Stock Stock {
			get { return _stock; }
		}
	}
}
