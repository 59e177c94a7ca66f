// Stand-in for the ANTLR 2 runtime (namespace antlr), with only what the expression parser uses.
using System;

namespace antlr
{
	/// <summary>
	/// 構文エラー。line と column は 1 から数える。
	/// </summary>
	public class RecognitionException : Exception
	{
		public int line;
		public int column;

		public RecognitionException(string message, int line, int column)
			: base(message)
		{
			this.line = line;
			this.column = column;
		}
	}

	/// <summary>
	/// その位置に来てよいトークンではなかった。
	/// </summary>
	public class NoViableAltException : RecognitionException
	{
		public NoViableAltException(string message, int line, int column)
			: base(message, line, column)
		{
		}
	}

	/// <summary>
	/// 決まったトークンが来るべきところに別のトークンが来た。
	/// </summary>
	public class MismatchedTokenException : RecognitionException
	{
		public MismatchedTokenException(string message, int line, int column)
			: base(message, line, column)
		{
		}
	}

	/// <summary>
	/// 字句解析のエラー。recog に位置を持つ。
	/// </summary>
	public class TokenStreamRecognitionException : Exception
	{
		public RecognitionException recog;

		public TokenStreamRecognitionException(RecognitionException recog)
			: base(recog.Message)
		{
			this.recog = recog;
		}
	}
}
