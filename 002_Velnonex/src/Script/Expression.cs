/*
 * Builds the script's internal expression trees from text and defines their node types. The static
 * Parse methods run an ANTLR-generated lexer and parser over a string, pick one top-level grammar
 * rule through a delegate, and cast the result to the tree type they expect. Recognition errors
 * become VelnonexException, with positions mapped into the source file when an IORText is given.
 * Each node class stores its children and dispatches through Apply to the matching
 * ExpressionVisitor method, so formatters and evaluators walk the tree without type tests.
 * Separate classes hold parameter lists, type descriptions and function definitions.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Velnonex.Values;
using Brarevan.ORT;
using Velnonex.Script;
using Velnonex.Script.Parser;
using antlr;

namespace Velnonex.Script
{
	#region Expression classes

	/// <summary>
	/// 内部形式の式クラスに共通した機能を提供するクラス。
	/// </summary>
	public abstract class Expression
	{
		// 供給用メソッド
		delegate object TopLevelParseMethod (ExpressionParser p);
		/// <summary>
		/// Each delegate selects one top-level grammar rule, so ParseInternal can share lexer setup
		/// and error handling across them; the public caller casts the returned object.
		/// </summary>
		static TopLevelParseMethod ep = delegate (ExpressionParser p) { return p.top_expr(); };
		static TopLevelParseMethod el = delegate (ExpressionParser p) { return p.top_expr_list(); };
		static TopLevelParseMethod pl = delegate (ExpressionParser p) { return p.top_parameter_list_def(); };
		static TopLevelParseMethod tp = delegate (ExpressionParser p) { return p.top_type_desc(); };
		static TopLevelParseMethod fl = delegate (ExpressionParser p) { return p.top_function_definition_list(); };

		/// <summary>
		/// Only the three ANTLR recognition errors below are turned into VelnonexException. Any
		/// other exception passes through unchanged.
		/// </summary>
		private static object ParseInternal (TopLevelParseMethod parse, IORText text, string expression)
		{
			try {
				// A fresh lexer and parser are built on every call, so no parser state carries
				// over from one parse to the next.
				ExpressionParser ep = new ExpressionParser (new ExpressionLexer (new StringReader (expression)));
				return parse(ep);
			}
			catch (TokenStreamRecognitionException e) {
				// Token stream errors carry their position inside the wrapped recognition
				// exception, while the other two exception types carry it directly.
				throw ThrowParseException (expression, text, e.recog.line, e.recog.column, e.Message);
			}
			catch (NoViableAltException e) {
				throw ThrowParseException (expression, text, e.line, e.column, e.Message);
			}
			catch (MismatchedTokenException e) {
				throw ThrowParseException (expression, text, e.line, e.column, e.Message);
			}
		}

		public static Expression ParseExpression (string expression)
		{
			// Without an IORText, an error reports only the position inside the expression string
			// and no file name.
			return (Expression) ParseInternal (ep, null, expression);
		}
		public static Expression ParseExpression (IORText text)
		{
			return (Expression) ParseInternal (ep, text, text.Value);
		}
		public static Expression[] ParseExpressionList (IORText text)
		{
			return (Expression[]) ParseInternal (el, text, text.Value);
		}
		public static ParameterListDefinition ParseParameterListDefinition (IORText text)
		{
			// An omitted attribute yields an empty parameter list without running the parser.
			if (text.IsOmitted) {
				return new ParameterListDefinition();
			}
			else {
				return (ParameterListDefinition) ParseInternal (pl, text, text.Value);
			}
		}

		public static ParameterListDefinition ParseParameterListDefinition (string text)
		{
			return (ParameterListDefinition) ParseInternal (pl, null, text);
		}

		public static FunctionDefinitionList ParseFunctionDefinitionList (IORText text)
		{
			return (FunctionDefinitionList) ParseInternal (fl, text, text.Value);
		}

		public static TypeDesc ParseTypeDesc (string expression)
		{
			return (TypeDesc) ParseInternal (tp, null, expression);
		}
		public static TypeDesc ParseTypeDesc (IORText text)
		{
			return (TypeDesc) ParseInternal (tp, text, text.Value);
		}

		/// <summary>
		/// Returns the exception instead of throwing it, so callers write throw at the call site
		/// and the compiler can see that the catch block never falls through.
		/// </summary>
		private static VelnonexException ThrowParseException (string expr, IORText text, int line, int column, string msg)
		{
			String filename = null;

			// ORText がある場合は ORText の場所とローカルな行と列を合成
			// 　（ 1 行 1 文字目に結果の式がくるようにパーザにセットしてあるので、
			//      ORText の行番号と列番号を足せばよい）
			if (text != null) {
				filename = text.ContainerLocation.FileName;
				line += text.Line - 1;
				column += text.Column - 1;
			}

			// The file part of the message stays empty when no IORText was given.
			return new VelnonexException (string.Format ("{0}行 {1} 列 {2}\n{3} のパースに失敗しました。{4})",
				filename == null ? "" : "ファイル" + filename, line, column, expr, msg));
		}

		/// <summary>
		/// visitor パターンによるディスパッチを行う。
		/// </summary>
		/// <param name="visitor">ディスパッチ先の内部形式プロセッサ</param>
		public abstract T Apply<T> (ExpressionVisitor<T> visitor);
	}

	#region リテラル

	/// <summary>
	/// 真偽値リテラル表現に関する情報を提供する。
	/// </summary>
	public class LiteralBooleanExpression : Expression
	{
		bool _value;

		public LiteralBooleanExpression (bool value)
		{
			_value = value;
		}

		public bool Value {
			get { return _value; }
		}

		public override T Apply<T> (ExpressionVisitor<T> visitor)
		{
			return visitor.LiteralBoolean (this);
		}
	}

	#endregion

	public class ConditionalExpression : Expression
	{
		Expression _condition;
		Expression _trueCase;
		Expression _falseCase;

		public ConditionalExpression (Expression cond, Expression tc, Expression fc)
		{
			_condition = cond;
			_trueCase = tc;
			_falseCase = fc;
		}

		public Expression Condition {
			get { return _condition; }
		}
		public Expression TrueCase {
			get { return _trueCase; }
		}
		public Expression FalseCase {
			get { return _falseCase; }
		}

		public override T Apply<T> (ExpressionVisitor<T> visitor)
		{
			return visitor.Condition (this);
		}
	}

	public class SymbolExpression : Expression
	{
		string _symbol;
		/// <summary>
		/// Stored and exposed for visitors; this class itself never reads or writes it.
		/// </summary>
		object _valueCache;

		public SymbolExpression (string symbol)
		{
			_symbol = symbol;
		}

		public string Symbol {
			get { return _symbol; }
		}
		public object ValueCache {
			get { return _valueCache; }
			set { _valueCache = value; }
		}

		public override T Apply<T> (ExpressionVisitor<T> visitor)
		{
			return visitor.Symbol (this);
		}
	}

	/// <summary>
	/// $x のような式
	/// </summary>
	public class ParameterExpression : Expression
	{
		string _symbol;

		public string Symbol {
			get { return _symbol; }
		}
		public ParameterExpression (string symbol)
		{
			_symbol = symbol;
		}

		public override T Apply<T> (ExpressionVisitor<T> visitor)
		{
			return visitor.Parameter (this);
		}
	}

	#region Operator expressions

	/// <summary>
	/// Children are stored left then right, and both formatters visit them in that order.
	/// </summary>
	public class BinaryOpExpression : Expression
	{
		BinaryOperator _operator;
		/// <summary>
		/// Set only by the token constructor; the constructor that takes a BinaryOperator leaves it
		/// null.
		/// </summary>
		string _stringOp;
		Expression _left;
		Expression _right;

		public BinaryOpExpression (BinaryOperator t, Expression left, Expression right)
		{
			_operator = t;
			_left = left;
			_right = right;
		}
		public BinaryOpExpression (IToken tok, Expression left, Expression right)
		{
			_operator = FromANTLRType (tok.Type);
			_stringOp = tok.getText();
			_left = left;
			_right = right;
		}

		public BinaryOperator Operator {
			get { return _operator; }
		}
		public Expression Left {
			get { return _left; }
		}
		public Expression Right {
			get { return _right; }
		}
		public string OperatorAsString {
			get { return _stringOp; }
		}

		public override T Apply<T> (ExpressionVisitor<T> visitor)
		{
			return visitor.BinaryOp (this);
		}

		/// <summary>
		/// Maps token type numbers from the generated parser to operators, so these numbers must
		/// stay in step with that parser's token table. Any other type throws ArithmeticException.
		/// </summary>
		public static BinaryOperator FromANTLRType (int antlr_type)
		{
			switch (antlr_type) {
			case 35: return BinaryOperator.Plus;
			case 38: return BinaryOperator.Divide;
			case 37: return BinaryOperator.Multiply;
			case 36: return BinaryOperator.Minus;
			case 39: return BinaryOperator.Mod;
			case 33: return BinaryOperator.Eq;
			case 29: return BinaryOperator.Greater;
			case 30: return BinaryOperator.GreaterEq;
			case 31: return BinaryOperator.Smaller;
			case 32: return BinaryOperator.SmallerEq;
			case 34: return BinaryOperator.NotEq;
			case 27: return BinaryOperator.And;
			case 28: return BinaryOperator.Or;
			default:
				throw new ArithmeticException ("不正な二項演算子 " + antlr_type);
			}
		}
	}

	public class UnaryOpExpression : Expression
	{
		UnaryOperator _operator;
		/// <summary>
		/// As in BinaryOpExpression, this is null unless the node was built from a token.
		/// </summary>
		string _stringOp;
		Expression _expr;

		public UnaryOpExpression (UnaryOperator t, Expression expr)
		{
			_operator = t;
			_expr = expr;
		}
		public UnaryOpExpression (IToken token, Expression expr)
		{
			_operator = FromANTLRType (token.Type);
			_stringOp = token.getText();
			_expr = expr;
		}

		public UnaryOperator Operator {
			get { return _operator; }
		}
		public Expression Content {
			get { return _expr; }
		}

		public override T Apply<T> (ExpressionVisitor<T> visitor)
		{
			return visitor.UnaryOp (this);
		}

		public string OperatorAsString {
			get { return _stringOp; }
		}

		public static UnaryOperator FromANTLRType (int antlr_type)
		{
			switch (antlr_type) {
			// The token type 36 that BinaryOpExpression maps to Minus becomes negation here.
			case 36: return UnaryOperator.Inverse;
			case 40: return UnaryOperator.LogicalNot;
			default:
				throw new ArithmeticException ("不正な単項演算子 " + antlr_type);
			}
		}
	}

	#endregion

	#region ref, invoke, array

	/// <summary>
	///参照を表す木。
	/// </summary>
	public class ReferenceExpression : Expression
	{
		Expression _left;
		Expression _right;

		public ReferenceExpression (Expression left, Expression right)
		{
			_left = left;
			_right = right;
		}

		public Expression Left {
			get { return _left; }
		}
		public Expression Right {
			get { return _right; }
		}

		public override T Apply<T> (ExpressionVisitor<T> visitor)
		{
			return visitor.Reference (this);
		}
	}

	public class InvokeExpression : Expression, IEnumerable<Expression>
	{
		Expression _target;
		/// <summary>
		/// Arguments are kept in call order; AddArg returns this so that calls can be chained while
		/// a node is built.
		/// </summary>
		List<Expression> _args;

		public InvokeExpression (Expression target)
		{
			_target = target;
			_args = new List<Expression>();
		}

		public Expression Target {
			get { return _target; }
		}
		public int ArgCount {
			get { return _args.Count; }
		}
		public InvokeExpression AddArg (Expression arg)
		{
			_args.Add (arg);
			return this;
		}
		public Expression this [int i] {
			get { return _args[i]; }
		}

		public IEnumerator<Expression> GetEnumerator()
		{
			return _args.GetEnumerator();
		}
		IEnumerator IEnumerable.GetEnumerator()
		{
			return _args.GetEnumerator();
		}

		public override T Apply<T> (ExpressionVisitor<T> visitor)
		{
			return visitor.Invoke (this);
		}
	}

	/// <summary>
	/// An indexing node: Target is the expression being indexed and Index is the subscript, printed
	/// as Target[Index] by ExpressionFormatter.
	/// </summary>
	public class ArrayExpression : Expression
	{
		Expression _expr;
		Expression _index;

		public ArrayExpression (Expression expr, Expression index)
		{
			_expr = expr;
			_index = index;
		}

		public Expression Target {
			get { return _expr; }
		}
		public Expression Index {
			get { return _index; }
		}

		public override T Apply<T> (ExpressionVisitor<T> visitor)
		{
			return visitor.Array (this);
		}
	}

	#endregion

	/// <summary>
	/// Holds a typed parameter list and a single body expression.
	/// </summary>
	public class LambdaExpression : Expression
	{
		ParameterListDefinition _args;
		Expression _body;

		public LambdaExpression (ParameterListDefinition args, Expression body)
		{
			_args = args;
			_body = body;
		}

		public override T Apply<T> (ExpressionVisitor<T> visitor)
		{
			return visitor.Lambda (this);
		}

		public ParameterListDefinition Args {
			get { return _args; }
		}
		public Expression Body {
			get { return _body; }
		}
	}

	/// <summary>
	/// let でローカル変数を定義した文に相当する式構造。
	/// </summary>
	public class LetExpression : Expression
	{
		/// <summary>
		/// Names and definitions sit in two parallel lists that DefLocal always grows together, so
		/// index i in each list refers to the same binding.
		/// </summary>
		List<string> _localNames;
		List<Expression> _localDefs;
		Expression _body;

		/// <summary>
		/// Body stays null until SetBody is called.
		/// </summary>
		public LetExpression()
		{
			_localNames = new List<string>();
			_localDefs = new List<Expression>();
		}

		/// <summary>
		/// ローカル名と内容の式の組を追加する。
		/// </summary>
		public void DefLocal (string name, Expression def)
		{
			_localNames.Add (name);
			_localDefs.Add (def);
		}

		/// <summary>
		/// let の本体式を設定する。
		/// </summary>
		public void SetBody (Expression body)
		{
			_body = body;
		}

		public int LocalVarCount {
			get { return _localNames.Count; }
		}
		public string LocalNameAt (int index)
		{
			return _localNames[index];
		}
		public Expression LocalExprAt (int index)
		{
			return _localDefs[index];
		}
		public Expression Body {
			get { return _body; }
		}

		public override T Apply<T> (ExpressionVisitor<T> visitor)
		{
			return visitor.Let (this);
		}
	}

	#endregion

	public class ParameterListDefinition
	{
		/// <summary>
		/// These are parallel lists: Add appends to both, so Count, taken from _types, also indexes
		/// _names.
		/// </summary>
		List<TypeDesc> _types;
		List<string> _names;

		public ParameterListDefinition()
		{
			_types = new List<TypeDesc>();
			_names = new List<string>();
		}

		public void Add (TypeDesc t, string n)
		{
			_types.Add (t);
			_names.Add (n);
		}

		public int Count {
			get { return _types.Count; }
		}
		public TypeDesc TypeDescAt (int index)
		{
			return _types[index];
		}
		public string NameAt (int index)
		{
			return _names[index];
		}
	}

	#region 型定義パーサ

	public abstract class TypeDesc
	{
		public abstract string Format();

		/// <summary>
		/// Wraps the plain type name as given, with no check on it.
		/// </summary>
		public static NamedTypeDesc FromName (string s)
		{
			return new NamedTypeDesc (s);
		}
	}

	public class NamedTypeDesc : TypeDesc
	{
		string _name;

		public NamedTypeDesc (string name)
		{
			_name = name;
		}

		public override string Format()
		{
			return _name;
		}

		public string Name {
			get { return _name; }
		}
	}

	public class ArrayTypeDesc : TypeDesc
	{
		TypeDesc _elem;

		public ArrayTypeDesc (TypeDesc t)
		{
			_elem = t;
		}

		public TypeDesc Element {
			get { return _elem; }
		}

		public override string Format()
		{
			// Example: an element named int formats as "int[]", and an array of that formats as
			// "int[][]".
			return _elem.Format() + "[]";
		}
	}

	public class LambdaTypeDesc : TypeDesc
	{
		TypeDesc _retType;
		List<TypeDesc> _args;

		public LambdaTypeDesc()
		{
			_args = new List<TypeDesc>();
		}

		public void AddArg (TypeDesc t)
		{
			_args.Add (t);
		}

		/// <summary>
		/// Sets the return type once the arguments are added; Format reads _retType, so Fix has to
		/// have been called first.
		/// </summary>
		public void Fix (TypeDesc t)
		{
			_retType = t;
		}

		public int ArgCount {
			get { return _args.Count; }
		}

		public TypeDesc ArgAt (int index)
		{
			return _args[index];
		}

		public TypeDesc RetType {
			get { return _retType; }
		}

		/// <summary>
		/// Example: arguments int and string with return type bool give "(int, string) -&gt; bool";
		/// with no arguments the result is "() -&gt; bool".
		/// </summary>
		public override string Format ()
		{
			StringBuilder buf = new StringBuilder();
			buf.Append ("(");
			for (int i = 0; i < _args.Count; i++) {
				if (i > 0) {
					buf.Append (", ");
				}
				buf.Append (_args[i].Format());
			}
			buf.Append (") -> ");
			buf.Append (_retType.Format());
			return buf.ToString();
		}
	}

	#endregion

	#region ファンクション定義の保持クラス

	/// <summary>
	/// Holds one parsed function: its name, return type, parameters, body and the line number
	/// passed in by the caller.
	/// </summary>
	public class FunctionDefinition
	{
		string _name;
		TypeDesc _returnType;
		ParameterListDefinition _parameters;
		Expression _body;
		int _line;

		public FunctionDefinition (string name, TypeDesc rt, ParameterListDefinition parameters, Expression body, int line)
		{
			_name = name;
			_returnType = rt;
			_parameters = parameters;
			_body = body;
			_line = line;
		}

		public string Name {
			get { return _name; }
		}
		public TypeDesc ReturnType {
			get { return _returnType; }
		}
		public ParameterListDefinition Parameters {
			get { return _parameters; }
		}
		public Expression BodyExpression {
			get { return _body; }
		}
		public int LineNumber {
			get { return _line; }
		}
	}

	/// <summary>
	/// Functions keep the order they were added in. Both enumerators are explicit interface
	/// members, so foreach goes through the IEnumerable&lt;FunctionDefinition&gt; interface.
	/// </summary>
	public class FunctionDefinitionList : IEnumerable<FunctionDefinition>
	{
		List<FunctionDefinition> _functions;

		public FunctionDefinitionList()
		{
			_functions = new List<FunctionDefinition>();
		}

		public void Add (FunctionDefinition fd)
		{
			_functions.Add (fd);
		}

		IEnumerator<FunctionDefinition> IEnumerable<FunctionDefinition>.GetEnumerator()
		{
			return _functions.GetEnumerator();
		}
		IEnumerator IEnumerable.GetEnumerator()
		{
			return _functions.GetEnumerator();
		}
	}

	#endregion

}
