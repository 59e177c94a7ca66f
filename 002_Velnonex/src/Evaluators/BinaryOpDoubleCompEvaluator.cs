/*
 * Compares two doubles with one of six relational operators, picked once at build time as a
 * delegate. Eval evaluates left then right, returns a bool nil if either is nil, and otherwise
 * writes the comparison into the bool local slot that the base constructor reserved for this node
 * and returns it.
 */
using Velnonex.Script;
using Velnonex.Values;

namespace Velnonex.Evaluators
{
    public class BinaryOpDoubleCompEvaluator : BinaryOpEvaluator
    {
        public delegate bool CompOp(double left, double right);

        private CompOp _operator;

        public BinaryOpDoubleCompEvaluator(EvaluatorBuildContext ctx, Evaluator left, Evaluator right, BinaryOperator op )
            :base( ctx, BT.Bool, left, right )
        {
            _operator = ToOperatorDelegate(op);
        }

        public override BV Eval(EvalContext context)
        {
            BV left = _left.Eval(context);
            if (left.IsNil) { return _retType.Nil; }

            BV right = _right.Eval(context);
            if (right.IsNil) { return _retType.Nil; }


            // The slot is typed Bool because the base constructor was given BT.Bool; its Value is
            // set again on each evaluation.
            BBoolean ret = (BBoolean)context.Stack.GetAt(_resultLocalIndex);
            ret.Value = _operator(((BDouble)left).Value, ((BDouble)right).Value);
            return ret;
        }
        
        public static bool GreaterOp(double left, double right) { return left > right; }
        public static bool GreaterEqOp(double left, double right) { return left >= right; }
        public static bool SmallerOp(double left, double right) { return left < right; }
        public static bool SmallerEqOp(double left, double right) { return left <= right; }
        /// <summary>
        /// Plain IEEE comparison: 0.1 + 0.2 == 0.3 is false, and a NaN operand makes every operator
        /// except NotEq false.
        /// </summary>
        public static bool EqOp(double left, double right) { return left == right; }
        public static bool NotEqOp(double left, double right) { return left != right; }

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
                    // Any operator outside the six comparisons, such as Plus, throws while the
                    // evaluator is being built.
                    throw new ScriptException("比較演算子エラー");
            }
        }
  }
}
