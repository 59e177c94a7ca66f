using System.Collections.Generic;

namespace Velnonex.Values
{
	/// <summary>
	/// EvalContext に設定されていると、銘柄や指数を読む関数はデータを読まずにコードを記録する。
	/// </summary>
	public class EvalSpecial_CodeCollector
	{
		List<string> _stocks = new List<string>();
		List<string> _index = new List<string>();

		public IEnumerable<string> ResultStocks
		{
			get { return _stocks; }
		}

		public IEnumerable<string> ResultIndex
		{
			get { return _index; }
		}

		public void AddIndex(string code)
		{
			if (!_index.Contains(code))
				_index.Add(code);
		}
	}
}
