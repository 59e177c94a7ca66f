// Stand-in for the ANTLR 2 runtime (namespace antlr), with only what the expression parser uses.
namespace antlr
{
	/// <summary>
	/// 字句解析器が返すトークン。Type の番号は ExpressionParserTokenTypes。
	/// </summary>
	public interface IToken
	{
		int Type { get; }
		string getText();
	}
}
