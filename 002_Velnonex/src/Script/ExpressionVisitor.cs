/*
 * Declares a visitor over script expressions with one abstract method per expression kind. Each
 * method takes the concrete expression and returns a T, so a subclass supplies a result of its own
 * type for every kind. Adding an expression kind needs a method here and in each subclass.
 */
using System;

namespace Velnonex.Script {
	public abstract class ExpressionVisitor<T> {
		public abstract T LiteralNumber(LiteralNumberExpression expr);
		public abstract T LiteralBoolean(LiteralBooleanExpression expr);
		public abstract T LiteralTime(LiteralTimeExpression expr);
		public abstract T LiteralDate(LiteralDateExpression expr);
		public abstract T LiteralString(LiteralStringExpression expr);
		public abstract T Symbol(SymbolExpression expr);
		public abstract T Parameter(ParameterExpression expr);
		public abstract T UnaryOp(UnaryOpExpression expr);
		public abstract T BinaryOp(BinaryOpExpression expr);
		public abstract T Condition(ConditionalExpression expr);
		public abstract T Reference(ReferenceExpression expr);
		public abstract T Array(ArrayExpression expr);
		public abstract T Invoke(InvokeExpression expr);
		public abstract T Lambda(LambdaExpression expr);
		public abstract T Let(LetExpression expr);
	}
}
