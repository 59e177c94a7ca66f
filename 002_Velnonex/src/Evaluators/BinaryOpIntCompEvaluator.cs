/*
 * Compares two ints with one of six relational operators, chosen once at build time as a delegate.
 * Eval evaluates left, then right, returns a bool nil as soon as either is nil, and otherwise
 * stores the outcome in the bool result slot reserved by the base constructor and returns that
 * value.
 */
using Velnonex.Script;
using Velnonex.Values;

namespace Velnonex.Evaluators
{
    public class BinaryOpIntCompEvaluator : BinaryOpEvaluator
    {
        public delegate bool CompOp(int left, int right);

        private CompOp _operator;

        public BinaryOpIntCompEvaluator(EvaluatorBuildContext ctx, Evaluator left, Evaluator right, BinaryOperator op)
            : base(ctx, BT.Bool, left, right)
        {
            _operator = ToOperatorDelegate(op);
        }

        public override BV Eval(EvalContext context)
        {
            BV left = _left.Eval(context);
            // A nil left returns before the right operand is evaluated.
            if (left.IsNil) { return _retType.Nil; }

            BV right = _right.Eval(context);
            if (right.IsNil) { return _retType.Nil; }

            // For example 3 > 2 sets the slot's value to true; the same slot index is used on
            // every evaluation of this node.
            BBoolean ret = (BBoolean)context.Stack.GetAt(_resultLocalIndex);
            ret.Value = _operator(((BInt)left).Value, ((BInt)right).Value);
            return ret;
        }

        public static bool GreaterOp(int left, int right) { return left > right; }
        public static bool GreaterEqOp(int left, int right) { return left >= right; }
        public static bool SmallerOp(int left, int right) { return left < right; }
        public static bool SmallerEqOp(int left, int right) { return left <= right; }
        public static bool EqOp(int left, int right) { return left == right; }
        public static bool NotEqOp(int left, int right) { return left != right; }

        public static CompOp ToOperatorDelegate(BinaryOperator op)
        {
            switch (op) {
                case BinaryOperator.Greater:
                    return new CompOp(GreaterOp);
                case BinaryOperator.GreaterEq:
                    return new CompOp(GreaterEqOp);
                case BinaryOperator.Smaller:
                    return new CompOp(SmallerOp);
                case BinaryOperator.SmallerEq:
                    return new CompOp(SmallerEqOp);
                case BinaryOperator.Eq:
                    return new CompOp(EqOp);
                case BinaryOperator.NotEq:
                    return new CompOp(NotEqOp);
                default:
                    // Any non-comparison operator, such as Mod, throws here at build time rather
                    // than during Eval.
                    throw new ScriptException("比較演算子エラー");
            }
        }
   }
}
