/*
 * Evaluates element-wise integer or double arithmetic on two arrays of equal length, and equality
 * or inequality of two strings. The array base class evaluates both operands and returns the
 * result type's nil if either one is nil. It then checks that the lengths match and fetches a
 * result array from stack slot _resultLocalIndex. A subclass fills that array one index at a time,
 * using a delegate chosen from the operator when the evaluator is built. The string evaluator also
 * writes into a boolean held on the stack, so each evaluator returns the same result object on
 * every call.
 */
using System;

using Velnonex.Values;
using Velnonex.Script;


namespace Velnonex.Evaluators {
	public abstract class BinaryOpNumberArrayArithEvaluator : BinaryOpEvaluator {
		protected BArrayT _resultType;

		public BinaryOpNumberArrayArithEvaluator(EvaluatorBuildContext ctx, BArrayT resultType, Evaluator left, Evaluator right, BinaryOperator op) : base(ctx, resultType, left, right) {
			_resultType = resultType;
		}

		/// <summary>
		/// Grows the reused result array only when its count differs from the operand length; with
		/// length 5 and a stored count of 3 it calls Extend(5).
		/// </summary>
		private void AdjustResult(BRegularArray result, int len) {
			if (result.Count != len) {
				result.Extend(len);
			}
		}

		/// <summary>
		/// Subclasses supply only the per-element work through ArithBody; a nil operand returns
		/// before any length check is made.
		/// </summary>
		public override sealed BV Eval(EvalContext context) {
			BArray a = (BArray)_left.Eval(context);
			BArray b = (BArray)_right.Eval(context);
			if (a.IsNil || b.IsNil)
				return _resultType.Nil;

			int l = a.Count;
			// Lengths of 3 and 4, for example, raise a ScriptException that names both counts.
			if (l != b.Count) {
				throw new ScriptException(String.Format("array length mismatch: {0} / {1}", a.Count, b.Count));
			}

			BRegularArray result = (BRegularArray)context.Stack.GetAt(_resultLocalIndex);
			AdjustResult(result, l);

			for (int i = 0; i < l; i++) {
				ArithBody(i, a, b, result);
			}
			return result;
		}

		protected abstract void ArithBody(int index, BArray left, BArray right, BRegularArray result);
	}


	public class BinaryOpIntArrayArithEvaluator : BinaryOpNumberArrayArithEvaluator {
		BinaryOpIntArithEvaluator.NumOp _numOp;

		public BinaryOpIntArrayArithEvaluator(EvaluatorBuildContext ctx, Evaluator left, Evaluator right, BinaryOperator op)
			: base(ctx, BT.Int.ArrayType(), left, right, op) {
			_numOp = BinaryOpIntArithEvaluator.ToOperatorDelegate(op);
		}

		protected override void ArithBody(int index, BArray left, BArray right, BRegularArray result) {
			// Overwrites the Value of the element already in the result array, so that element
			// must be a BInt instance.
			BInt dest = (BInt)result[index];
			dest.Value = _numOp(((BInt)left[index]).Value, ((BInt)right[index]).Value);
		}
	}


	public class BinaryOpDoubleArrayArithEvaluator : BinaryOpNumberArrayArithEvaluator {
		BinaryOpDoubleArithEvaluator.NumOp _numOp;

		public BinaryOpDoubleArrayArithEvaluator(EvaluatorBuildContext ctx, Evaluator left, Evaluator right, BinaryOperator op)
			: base(ctx, BT.Double.ArrayType(), left, right, op) {
			_numOp = BinaryOpDoubleArithEvaluator.ToOperatorDelegate(op);
			left.BT.AsArray();//最低限の型のvalidation
			right.BT.AsArray();
		}

		protected override void ArithBody(int index, BArray left, BArray right, BRegularArray result) {
			BDouble dest = (BDouble)result[index];
			dest.Value = _numOp(((BDouble)left[index]).Value, ((BDouble)right[index]).Value);
		}
	}

	public class StringCompareEvaluator : BinaryOpEvaluator {
		public delegate bool CompOp(string left, string right);
		CompOp _operator;

		public StringCompareEvaluator(EvaluatorBuildContext ctx, Evaluator left, Evaluator right, BinaryOperator op)
			: base(ctx, BT.Bool, left, right, true) {
			_operator = ToOperatorDelegate(op);
		}

		/// <summary>
		/// The right operand is evaluated only when the left one is not nil.
		/// </summary>
		public override BV Eval(EvalContext context) {
			BV varLeft = _left.Eval(context);
			if (varLeft.IsNil)
				return _retType.Nil;
			BV varRight = _right.Eval(context);
			if (varRight.IsNil)
				return _retType.Nil;

			//このレベルでは互換性があるのは前提

			BBoolean result = (BBoolean)context.Stack.GetAt(_resultLocalIndex);

			result.Value = _operator(((BString)varLeft).Value, ((BString)varRight).Value);
			return result;
		}


		public static bool EqOp(string left, string right) {
			return left == right;
		}
		public static bool NotEqOp(string left, string right) {
			return left != right;
		}



		/// <summary>
		/// Only Eq and NotEq map to a delegate; any other operator throws a ScriptException when
		/// the evaluator is built.
		/// </summary>
		public static CompOp ToOperatorDelegate(BinaryOperator op) {
			switch (op) {
				case BinaryOperator.Eq: return new CompOp(EqOp);
				case BinaryOperator.NotEq: return new CompOp(NotEqOp);
			}
			throw new ScriptException("比較演算子エラー");
		}
	}
}
