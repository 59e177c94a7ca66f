/*
 * Turns expression trees back into text by walking them as ExpressionVisitor implementations.
 * OCExpressionFormatter writes a flat prefix token list. In it, each compound node emits a marker
 * token such as #cond or #inv( before its children, and the variable-length forms close with ")".
 * ExpressionFormatter writes infix source text into a StringBuilder, with options for a space
 * around binary operators and for bracketing every compound node. Both keep their output in a
 * field that one Format call fills, so a single instance must not format two trees at once.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Velnonex.Values;
using Velnonex.Script;
using Velnonex.Script.Parser;

namespace Velnonex.Script
{

	/// <summary>
	/// 式をトークン列の形式に変換・出力する ExpressionVisitor を定義する。
	/// </summary>
	public class OCExpressionFormatter : ExpressionVisitor<object>
	{
		List<string> _tokens;

		#region 初期化と実行(対外的用途)

		public OCExpressionFormatter()
		{
			_tokens = new List<string>();
		}

		/// <summary>
		/// Returns the same list instance every time, and a later Format clears the list an earlier
		/// caller received, so copy it if it must be kept.
		/// </summary>
		public List<string> Format (Expression expr)
		{
			_tokens.Clear();
			expr.Apply (this);
			return _tokens;
		}

		#endregion

		#region visitor パターンの実装

		public override object BinaryOp (BinaryOpExpression expr)
		{
			// Prefix order puts the operator text first, then the left and right operands, so a +
			// b becomes "+", "a", "b".
			_tokens.Add (expr.OperatorAsString);
			expr.Left.Apply (this);
			expr.Right.Apply (this);
			return null;
		}

		public override object Condition (ConditionalExpression expr)
		{
			_tokens.Add ("#cond");
			expr.Condition.Apply (this);
			expr.TrueCase.Apply (this);
			expr.FalseCase.Apply (this);
			return null;
		}

		public override object UnaryOp (UnaryOpExpression expr)
		{
			// Negation becomes "#-", and any other unary operator is written as "!" whatever its
			// text.
			if (expr.Operator == UnaryOperator.Inverse) {
				_tokens.Add ("#-");
			}
			else {
				_tokens.Add ("!");
			}
			expr.Content.Apply (this);
			return null;
		}

		public override object LiteralNumber (LiteralNumberExpression expr)
		{
			_tokens.Add (expr.Value.ToString());
			return null;
		}

		public override object LiteralBoolean (LiteralBooleanExpression expr)
		{
			_tokens.Add (expr.Value ? "true" : "false");
			return null;
		}

		public override object LiteralTime (LiteralTimeExpression expr)
		{
			_tokens.Add ("@t" + expr.Value);
			return null;
		}

		public override object LiteralDate (LiteralDateExpression expr)
		{
			_tokens.Add ("@d" + expr.Value);
			return null;
		}

		public override object LiteralString (LiteralStringExpression expr)
		{
			StringBuilder buf = new StringBuilder();
			buf.Append ('\'').Append (expr.Value).Append ('\'');
			_tokens.Add (buf.ToString());
			return null;
		}

		public override object Symbol (SymbolExpression expr)
		{
			_tokens.Add (expr.Symbol);
			return null;
		}

		public override object Parameter (ParameterExpression expr)
		{
			_tokens.Add ("$" + expr.Symbol);
			return null;
		}

		public override object Array (ArrayExpression expr)
		{
			_tokens.Add ("#arr");
			expr.Target.Apply (this);
			expr.Index.Apply (this);
			return null;
		}

		public override object Invoke (InvokeExpression expr)
		{
			_tokens.Add ("#inv(");
			expr.Target.Apply (this);
			// Arguments follow the target with no separators, and the closing ")" marks where the
			// argument list ends.
			foreach (Expression e in expr) {
				e.Apply (this);
			}
			_tokens.Add (")");
			return null;
		}

		public override object Reference (ReferenceExpression expr)
		{
			_tokens.Add ("#ref");
			expr.Left.Apply (this);
			expr.Right.Apply (this);
			return null;
		}

		public override object Lambda (LambdaExpression expr)
		{
			_tokens.Add ("#lambda(");
			// Each parameter contributes two tokens, its formatted type and its name, and "|"
			// separates the parameters from the body.
			ArgList (expr.Args);
			_tokens.Add ("|");
			expr.Body.Apply (this);
			_tokens.Add (")");
			return null;
		}

		public override object Let (LetExpression expr)
		{
			_tokens.Add ("#let(");
			for (int i = 0; i < expr.LocalVarCount; i++) {
				// Each binding is a name token followed by the tokens of its definition.
				_tokens.Add (expr.LocalNameAt (i));
				expr.LocalExprAt (i).Apply (this);
			}
			_tokens.Add ("|");
			expr.Body.Apply (this);
			_tokens.Add (")");
			return null;
		}

		private void ArgList (ParameterListDefinition al)
		{
			for (int i = 0; i < al.Count; i++) {
				_tokens.Add (al.TypeDescAt (i).Format());
				_tokens.Add (al.NameAt (i));
			}
		}

		#endregion

		public static void DumpExpression (string expression_text)
		{
			Expression e = Expression.ParseExpression (expression_text);
			OCExpressionFormatter f = new OCExpressionFormatter();
			List<string> l = f.Format (e);
			// pos is the running width of the current line of quoted tokens. It resets once it
			// passes 60 or the last token is reached, so the next token starts without a leading
			// comma.
			int pos = 0;
			for (int i = 0; i < l.Count; i++) {
				string tok = string.Format ("{0}@\"{1}\"", pos == 0 ? "" : ", ", l[i]);
				pos += tok.Length;
				if (pos > 60 || i == l.Count - 1) {
					pos = 0;
				}
			}
		}
	}


	public class ExpressionFormatter : ExpressionVisitor<object>
	{
		StringBuilder _buf;
		/// <summary>
		/// When set, every operator, conditional, call, index, reference, lambda and let node is
		/// wrapped in parentheses; when it is off, no parentheses are added for grouping.
		/// </summary>
		bool _excessiveBracket;
		bool _spaceAtBinaryOp;

		public ExpressionFormatter()
		{
		}

		public bool ExcessiveBracket {
			get { return _excessiveBracket; }
			set { _excessiveBracket = value; }
		}
		public bool SpaceAtBinaryOp {
			get { return _spaceAtBinaryOp; }
			set { _spaceAtBinaryOp = value; }
		}

		public string Format (Expression expr)
		{
			// _buf exists only while Format runs, and the visitor methods assume it is set.
			_buf = new StringBuilder();
			expr.Apply (this);
			string result = _buf.ToString();
			_buf = null;
			return result;
		}

		#region visitor パターンの実装

		public override object BinaryOp (BinaryOpExpression expr)
		{
			// Example with both options on: a + b * c gives "(a + (b * c))".
			if (_excessiveBracket) { _buf.Append ('('); }
			expr.Left.Apply (this);
			if (_spaceAtBinaryOp) { _buf.Append (' '); }
			_buf.Append (expr.OperatorAsString);
			if (_spaceAtBinaryOp) { _buf.Append (' '); }
			expr.Right.Apply (this);
			if (_excessiveBracket) { _buf.Append (')'); }
			return null;
		}

		public override object Condition (ConditionalExpression expr)
		{
			if (_excessiveBracket) { _buf.Append ('('); }
			expr.Condition.Apply (this);
			// The output shape is "cond? t : f", with no space before the question mark.
			_buf.Append ("? ");
			expr.TrueCase.Apply (this);
			_buf.Append (" : ");
			expr.FalseCase.Apply (this);
			if (_excessiveBracket) { _buf.Append (')'); }
			return null;
		}

		public override object UnaryOp (UnaryOpExpression expr)
		{
			if (_excessiveBracket) { _buf.Append ('('); }
			_buf.Append (expr.OperatorAsString);
			expr.Content.Apply (this);
			if (_excessiveBracket) { _buf.Append (')'); }
			return null;
		}

		public override object LiteralNumber (LiteralNumberExpression expr)
		{
			_buf.Append (expr.Value.ToString());
			return null;
		}

		public override object LiteralBoolean (LiteralBooleanExpression expr)
		{
			_buf.Append (expr.Value ? "true" : "false");
			return null;
		}

		public override object LiteralTime (LiteralTimeExpression expr)
		{
			_buf.Append ("@t");
			_buf.Append (expr.Value);
			return null;
		}

		public override object LiteralDate (LiteralDateExpression expr)
		{
			_buf.Append ("@d");
			_buf.Append (expr.Value);
			return null;
		}

		public override object LiteralString (LiteralStringExpression expr)
		{
			// The value goes between double quotes as it is, with nothing escaped;
			// OCExpressionFormatter uses single quotes instead.
			_buf.Append ('"');
			_buf.Append (expr.Value);
			_buf.Append ('"');
			return null;
		}

		public override object Symbol (SymbolExpression expr)
		{
			_buf.Append (expr.Symbol);
			return null;
		}

		public override object Parameter (ParameterExpression expr)
		{
			_buf.Append ('$');
			_buf.Append (expr.Symbol);
			return null;
		}

		public override object Array (ArrayExpression expr)
		{
			if (_excessiveBracket) { _buf.Append ('('); }
			expr.Target.Apply (this);
			_buf.Append ('[');
			expr.Index.Apply (this);
			_buf.Append (']');
			if (_excessiveBracket) { _buf.Append (')'); }
			return null;
		}

		public override object Invoke (InvokeExpression expr)
		{
			if (_excessiveBracket) { _buf.Append ('('); }
			expr.Target.Apply (this);
			_buf.Append ('(');
			// b is true only before the first argument, so ", " goes between arguments and never
			// before the first; a call f(x, y) comes out as "f(x, y)".
			bool b = true;
			foreach (Expression e in expr) {
				if (!b) {
					_buf.Append (", ");
				}
				e.Apply (this);
				b = false;
			}
			_buf.Append (')');
			if (_excessiveBracket) { _buf.Append (')'); }
			return null;
		}

		public override object Reference (ReferenceExpression expr)
		{
			if (_excessiveBracket) { _buf.Append ('('); }
			expr.Left.Apply (this);
			_buf.Append ('.');
			expr.Right.Apply (this);
			if (_excessiveBracket) { _buf.Append (')'); }
			return null;
		}

		public override object Lambda (LambdaExpression expr)
		{
			if (_excessiveBracket) { _buf.Append ('('); }
			// The output shape is "lambda ((int x, int y) body)".
			_buf.Append ("lambda ((");
			ArgList (expr.Args);
			_buf.Append (") ");
			expr.Body.Apply (this);
			_buf.Append (")");
			if (_excessiveBracket) { _buf.Append (')'); }
			return null;
		}

		public override object Let (LetExpression expr)
		{
			if (_excessiveBracket) { _buf.Append ('('); }
			// The output shape is "let ((x=1, y=2) body)", with the bindings joined by ", ".
			_buf.Append ("let ((");
			for (int i = 0; i < expr.LocalVarCount; i++) {
				if (i > 0) {
					_buf.Append (", ");
				}
				_buf.Append (expr.LocalNameAt (i));
				_buf.Append ("=");
				expr.LocalExprAt (i).Apply (this);
			}
			_buf.Append (") ");
			expr.Body.Apply (this);
			_buf.Append (")");
			if (_excessiveBracket) { _buf.Append (')'); }
			return null;
		}

		#endregion

		/// <summary>
		/// Writes each parameter as its type, a space and its name, with ", " between parameters;
		/// an empty list writes nothing.
		/// </summary>
		private void ArgList (ParameterListDefinition al)
		{
			for (int i = 0; i < al.Count; i++) {
				if (i > 0) {
					_buf.Append (", ");
				}
				_buf.Append (al.TypeDescAt (i).Format());
				_buf.Append (" ");
				_buf.Append (al.NameAt (i));
			}
		}

	}
}
