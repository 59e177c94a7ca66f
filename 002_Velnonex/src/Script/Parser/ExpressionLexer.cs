using System.Collections.Generic;
using System.IO;
using antlr;

namespace Velnonex.Script.Parser
{
	/// <summary>
	/// トークンの種類。27 から 40 の演算子の番号は BinaryOpExpression.FromANTLRType と
	/// UnaryOpExpression.FromANTLRType が決めている。
	/// </summary>
	public static class ExpressionParserTokenTypes
	{
		public const int EOF = 1;
		public const int IDENT = 4, NUMBER = 5, STRING = 6, TIME = 7, DATE = 8, PARAM = 9;
		public const int LPAREN = 10, RPAREN = 11, LBRACK = 12, RBRACK = 13, COMMA = 14, DOT = 15;
		public const int QUESTION = 16, COLON = 17, ASSIGN = 18, ARROW = 19, SEMI = 20;
		public const int LAMBDA = 21, LET = 22, TRUE = 23, FALSE = 24;
		public const int AND = 27, OR = 28, GT = 29, GE = 30, LT = 31, LE = 32, EQ = 33, NE = 34;
		public const int PLUS = 35, MINUS = 36, STAR = 37, SLASH = 38, PERCENT = 39, NOT = 40;
	}

	public class Token : IToken
	{
		int _type;
		string _text;
		public readonly int line, column;

		public Token(int type, string text, int line, int column)
		{
			_type = type;
			_text = text;
			this.line = line;
			this.column = column;
		}

		public int Type
		{
			get { return _type; }
		}

		public string getText()
		{
			return _text;
		}
	}

	/// <summary>
	/// スクリプトの字句解析器。// から行末まではコメント。
	/// </summary>
	public class ExpressionLexer
	{
		static readonly Dictionary<string, int> _keywords = new Dictionary<string, int> {
			{ "lambda", ExpressionParserTokenTypes.LAMBDA }, { "let", ExpressionParserTokenTypes.LET },
			{ "true", ExpressionParserTokenTypes.TRUE }, { "false", ExpressionParserTokenTypes.FALSE },
		};
		// 長いものを先に試す
		static readonly string[] _symbols = { "&&", "||", ">=", "<=", "==", "!=", "->", ">", "<", "+", "-", "*", "/", "%", "!", "(", ")", "[", "]", ",", ".", "?", ":", "=", ";" };
		static readonly int[] _symbolTypes = { 27, 28, 30, 32, 33, 34, 19, 29, 31, 35, 36, 37, 38, 39, 40, 10, 11, 12, 13, 14, 15, 16, 17, 18, 20 };

		string _text;
		int _pos, _line = 1, _lineStart;

		public ExpressionLexer(TextReader reader)
		{
			_text = reader.ReadToEnd();
		}

		char Peek(int ahead)
		{
			return _pos + ahead < _text.Length ? _text[_pos + ahead] : '\0';
		}

		TokenStreamRecognitionException Error(string msg)
		{
			return new TokenStreamRecognitionException(new RecognitionException(msg, _line, _pos - _lineStart + 1));
		}

		public Token NextToken()
		{
			while (_pos < _text.Length) {
				char c = _text[_pos];
				if (c == '\n') {
					_pos++;
					_line++;
					_lineStart = _pos;
				}
				else if (char.IsWhiteSpace(c))
					_pos++;
				else if (c == '/' && Peek(1) == '/') {
					while (_pos < _text.Length && _text[_pos] != '\n')
						_pos++;
				}
				else
					break;
			}
			int start = _pos, col = _pos - _lineStart + 1;
			if (_pos >= _text.Length)
				return new Token(ExpressionParserTokenTypes.EOF, "<EOF>", _line, col);
			char ch = _text[_pos];

			if (IsDigit(ch)) {
				ScanDigits();
				if (Peek(0) == '.' && IsDigit(Peek(1))) {
					_pos++;
					ScanDigits();
				}
				return new Token(ExpressionParserTokenTypes.NUMBER, _text.Substring(start, _pos - start), _line, col);
			}
			if (IsIdentStart(ch)) {
				string id = ScanIdent();
				int kw;
				return new Token(_keywords.TryGetValue(id, out kw) ? kw : ExpressionParserTokenTypes.IDENT, id, _line, col);
			}
			if (ch == '$') {
				_pos++;
				if (!IsIdentStart(Peek(0)))
					throw Error("$ の後にパラメータ名がありません");
				return new Token(ExpressionParserTokenTypes.PARAM, ScanIdent(), _line, col);
			}
			if (ch == '@' && (Peek(1) == 't' || Peek(1) == 'd')) {
				int type = Peek(1) == 't' ? ExpressionParserTokenTypes.TIME : ExpressionParserTokenTypes.DATE;
				_pos += 2;
				int digits = _pos;
				ScanDigits();
				if (_pos == digits)
					throw Error("@t, @d の後に数字がありません");
				return new Token(type, _text.Substring(digits, _pos - digits), _line, col);
			}
			if (ch == '"') {
				int end = _text.IndexOf('"', _pos + 1);
				int nl = _text.IndexOf('\n', _pos + 1);
				if (end < 0 || (nl >= 0 && nl < end))
					throw Error("文字列が閉じられていません");
				_pos = end + 1;
				return new Token(ExpressionParserTokenTypes.STRING, _text.Substring(start + 1, end - start - 1), _line, col);
			}
			for (int i = 0; i < _symbols.Length; i++) {
				if (string.CompareOrdinal(_text, _pos, _symbols[i], 0, _symbols[i].Length) == 0) {
					_pos += _symbols[i].Length;
					return new Token(_symbolTypes[i], _symbols[i], _line, col);
				}
			}
			throw Error(string.Format("不正な文字 '{0}'", ch));
		}

		static bool IsDigit(char c)
		{
			return c >= '0' && c <= '9';
		}

		static bool IsIdentStart(char c)
		{
			return char.IsLetter(c) || c == '_';
		}

		void ScanDigits()
		{
			while (IsDigit(Peek(0)))
				_pos++;
		}

		string ScanIdent()
		{
			int start = _pos;
			while (IsIdentStart(Peek(0)) || IsDigit(Peek(0)))
				_pos++;
			return _text.Substring(start, _pos - start);
		}
	}
}
