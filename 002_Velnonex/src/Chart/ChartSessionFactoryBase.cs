using Velnonex.Data;
using Velnonex.Environment;

namespace Velnonex.Chart {
	/// <summary>
	/// レイアウトの復元でチャートのセッションを作る。引数は FormatSessionArgument が書いた "スキーマのFullID,銘柄コード"。
	/// </summary>
	public abstract class ChartSessionFactoryBase : IVelnonexSessionFactory {
		public abstract string SessionClassName { get; }
		public abstract ChartSessionBase CreateChartSession(string schemaname, Stock stock);

		public VelnonexSessionBase CreateSession(string arg) {
			string[] e = arg.Trim().TrimStart('(').TrimEnd(')').Split(',');
			AbstractStockProfile profile = e.Length<2? null : VelnonexRoot.GlobalStockCollection.FindExact(e[1].Trim());
			return CreateChartSession(e[0].Trim(), profile==null? null : profile.Primary);
		}
	}
}
