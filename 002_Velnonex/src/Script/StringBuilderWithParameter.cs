using System.Text;
using Brarevan.ORT;

namespace Velnonex.Script
{
	/// <summary>
	/// タイトルやラベルの {名前} をパラメータの値に置き換える。パラメータでない名前は {名前} のまま残す。
	/// </summary>
	public abstract class StringBuilderWithParameter : StringBuilderWithBracket
	{
		StringBuilder _buf;

		public StringBuilderWithParameter()
		{
		}

		public string Parse(ORText text)
		{
			return Parse(text.Value);
		}

		public string Parse(string text)
		{
			_buf = new StringBuilder();
			StartParse(text);
			return _buf.ToString();
		}

		/// <summary>
		/// name がパラメータでなければ null を返す。
		/// </summary>
		protected abstract string FindParameter(string name);

		protected override void HandleBracketContent(string expr)
		{
			string v = FindParameter(expr.Trim());
			if (v == null)
				_buf.Append('{').Append(expr).Append('}');
			else
				_buf.Append(v);
		}

		protected override void HandleLiteral(char ch)
		{
			_buf.Append(ch);
		}
	}
}
