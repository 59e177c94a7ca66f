using System.Collections.Generic;
using antlr;
using T = Velnonex.Script.Parser.ExpressionParserTokenTypes;

namespace Velnonex.Script.Parser
{
	/// <summary>
	/// スクリプトの再帰下降パーザ。優先順位は低い方から
	/// ?: , ||, &amp;&amp;, == !=, &lt; &lt;= &gt; &gt;=, + -, * / %, 単項 - !, 後置 (.名前 [添字] (引数))。
	/// 二項演算子は左結合、?: は右結合。x.f(a) は Reference(x, Invoke(f, a)) になる。
	/// x.(式) は x を this として式を評価する Reference(x, 式)。
	/// 関数定義の並びは「戻り値型 名前(型 引数, ...) = 式;」の繰り返し。
	/// </summary>
	public class ExpressionParser
	{
		ExpressionLexer _lexer;
		Token _la;

		public ExpressionParser(ExpressionLexer lexer)
		{
			_lexer = lexer;
			_la = lexer.NextToken();
		}

		#region 入口

		public Expression top_expr()
		{
			Expression e = Expr();
			Match(T.EOF);
			return e;
		}

		public Expression[] top_expr_list()
		{
			List<Expression> r = new List<Expression>();
			r.Add(Expr());
			while (Accept(T.COMMA))
				r.Add(Expr());
			Match(T.EOF);
			return r.ToArray();
		}

		public ParameterListDefinition top_parameter_list_def()
		{
			ParameterListDefinition r = new ParameterListDefinition();
			if (_la.Type != T.EOF)
				ParameterList(r);
			Match(T.EOF);
			return r;
		}

		public TypeDesc top_type_desc()
		{
			TypeDesc t = TypeDescription();
			Match(T.EOF);
			return t;
		}

		public FunctionDefinitionList top_function_definition_list()
		{
			FunctionDefinitionList r = new FunctionDefinitionList();
			while (_la.Type != T.EOF) {
				int line = _la.line;
				TypeDesc ret = TypeDescription();
				string name = Match(T.IDENT).getText();
				Match(T.LPAREN);
				ParameterListDefinition args = new ParameterListDefinition();
				if (_la.Type != T.RPAREN)
					ParameterList(args);
				Match(T.RPAREN);
				Match(T.ASSIGN);
				Expression body = Expr();
				Match(T.SEMI);
				r.Add(new FunctionDefinition(name, ret, args, body, line));
			}
			return r;
		}

		#endregion

		#region 式

		Expression Expr()
		{
			Expression c = Binary(0);
			if (!Accept(T.QUESTION))
				return c;
			Expression t = Expr();
			Match(T.COLON);
			return new ConditionalExpression(c, t, Expr());
		}

		// 優先順位ごとの二項演算子。低い方から。
		static readonly int[][] _levels = {
			new int[] { T.OR }, new int[] { T.AND }, new int[] { T.EQ, T.NE },
			new int[] { T.LT, T.LE, T.GT, T.GE }, new int[] { T.PLUS, T.MINUS }, new int[] { T.STAR, T.SLASH, T.PERCENT },
		};

		Expression Binary(int level)
		{
			if (level == _levels.Length)
				return Unary();
			Expression left = Binary(level + 1);
			while (System.Array.IndexOf(_levels[level], _la.Type) >= 0) {
				Token op = Consume();
				left = new BinaryOpExpression(op, left, Binary(level + 1));
			}
			return left;
		}

		Expression Unary()
		{
			if (_la.Type == T.MINUS || _la.Type == T.NOT) {
				Token op = Consume();
				return new UnaryOpExpression(op, Unary());
			}
			return Postfix();
		}

		Expression Postfix()
		{
			Expression e = Primary();
			while (true) {
				if (Accept(T.DOT)) {
					Expression member;
					if (Accept(T.LPAREN)) {
						member = Expr();
						Match(T.RPAREN);
					}
					else {
						member = new SymbolExpression(Match(T.IDENT).getText());
						if (_la.Type == T.LPAREN)
							member = Arguments(new InvokeExpression(member));
					}
					e = new ReferenceExpression(e, member);
				}
				else if (_la.Type == T.LPAREN)
					e = Arguments(new InvokeExpression(e));
				else if (Accept(T.LBRACK)) {
					e = new ArrayExpression(e, Expr());
					Match(T.RBRACK);
				}
				else
					return e;
			}
		}

		InvokeExpression Arguments(InvokeExpression inv)
		{
			Match(T.LPAREN);
			if (_la.Type != T.RPAREN) {
				do {
					inv.AddArg(Expr());
				} while (Accept(T.COMMA));
			}
			Match(T.RPAREN);
			return inv;
		}

		Expression Primary()
		{
			Token t = _la;
			switch (t.Type) {
			case T.NUMBER: Consume(); return new LiteralNumberExpression(t.getText());
			case T.STRING: Consume(); return new LiteralStringExpression(t.getText());
			case T.TIME: Consume(); return new LiteralTimeExpression(t.getText());
			case T.DATE: Consume(); return new LiteralDateExpression(t.getText());
			case T.TRUE: Consume(); return new LiteralBooleanExpression(true);
			case T.FALSE: Consume(); return new LiteralBooleanExpression(false);
			case T.IDENT: Consume(); return new SymbolExpression(t.getText());
			case T.PARAM: Consume(); return new ParameterExpression(t.getText());
			case T.LPAREN: {
					Consume();
					Expression e = Expr();
					Match(T.RPAREN);
					return e;
				}
			case T.LAMBDA: {
					Consume();
					Match(T.LPAREN);
					Match(T.LPAREN);
					ParameterListDefinition args = new ParameterListDefinition();
					if (_la.Type != T.RPAREN)
						ParameterList(args);
					Match(T.RPAREN);
					Expression body = Expr();
					Match(T.RPAREN);
					return new LambdaExpression(args, body);
				}
			case T.LET: {
					Consume();
					Match(T.LPAREN);
					Match(T.LPAREN);
					LetExpression let = new LetExpression();
					do {
						string name = Match(T.IDENT).getText();
						Match(T.ASSIGN);
						let.DefLocal(name, Expr());
					} while (Accept(T.COMMA));
					Match(T.RPAREN);
					let.SetBody(Expr());
					Match(T.RPAREN);
					return let;
				}
			default:
				throw new NoViableAltException(string.Format("unexpected token: {0}", t.getText()), t.line, t.column);
			}
		}

		#endregion

		#region 型と引数

		void ParameterList(ParameterListDefinition r)
		{
			do {
				TypeDesc t = TypeDescription();
				r.Add(t, Match(T.IDENT).getText());
			} while (Accept(T.COMMA));
		}

		TypeDesc TypeDescription()
		{
			TypeDesc t;
			if (Accept(T.LPAREN)) {
				LambdaTypeDesc l = new LambdaTypeDesc();
				if (_la.Type != T.RPAREN) {
					do {
						l.AddArg(TypeDescription());
					} while (Accept(T.COMMA));
				}
				Match(T.RPAREN);
				Match(T.ARROW);
				l.Fix(TypeDescription());
				t = l;
			}
			else
				t = TypeDesc.FromName(Match(T.IDENT).getText());
			while (_la.Type == T.LBRACK) {
				Consume();
				Match(T.RBRACK);
				t = new ArrayTypeDesc(t);
			}
			return t;
		}

		#endregion

		Token Consume()
		{
			Token t = _la;
			_la = _lexer.NextToken();
			return t;
		}

		bool Accept(int type)
		{
			if (_la.Type != type)
				return false;
			Consume();
			return true;
		}

		Token Match(int type)
		{
			if (_la.Type != type)
				throw new MismatchedTokenException(string.Format("unexpected token: {0}", _la.getText()), _la.line, _la.column);
			return Consume();
		}
	}
}
