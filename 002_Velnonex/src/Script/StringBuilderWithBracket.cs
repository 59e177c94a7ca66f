using Brarevan.ORT;

namespace Velnonex.Script
{
	/// <summary>
	/// ラベルの書式を読む。{ と } で囲まれた部分は HandleBracketContent に、それ以外の文字は
	/// HandleLiteral に一文字ずつ渡す。閉じられていない { はそのまま文字として扱う。
	/// </summary>
	public abstract class StringBuilderWithBracket
	{
		protected void StartParse(ORText raw)
		{
			StartParse(raw.Value);
		}

		protected void StartParse(string text)
		{
			int i = 0;
			while (i < text.Length) {
				char ch = text[i];
				int close = ch == '{' ? text.IndexOf('}', i + 1) : -1;
				if (close > 0) {
					HandleBracketContent(text.Substring(i + 1, close - i - 1));
					i = close + 1;
				}
				else {
					HandleLiteral(ch);
					i++;
				}
			}
		}

		protected abstract void HandleBracketContent(string expr);
		protected abstract void HandleLiteral(char ch);
	}
}
