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
