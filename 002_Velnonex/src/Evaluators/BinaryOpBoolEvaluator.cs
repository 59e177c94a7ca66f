/*
 * Evaluates And, Or and Predication on two booleans with short-circuiting, so the right operand is
 * evaluated only when the left one does not already decide the result.
 */
using Velnonex.Script;
using Velnonex.Values;

namespace Velnonex.Evaluators
{
    public class BinaryOpBoolEvaluator : BinaryOpEvaluator
    {
        private BinaryOperator _operator;

        /// <summary>
        /// Passes false so no result slot is reserved; every result is either the left value, a new
        /// BBoolean, nil, or whatever the right operand returns.
        /// </summary>
        public BinaryOpBoolEvaluator(EvaluatorBuildContext ctx,
                                        Evaluator left,
                                        Evaluator right,
                                        BinaryOperator op)
            :base(ctx, BT.Bool, left, right, false )
        {
            _operator = op;
        }

        public override BV Eval(EvalContext context)
        {
            BV left = _left.Eval(context);
            // A nil left gives nil for all three operators without evaluating the right side.
            if (left.IsNil) { return _retType.Nil; }

            bool bLeft = ((BBoolean)left).Value;

            switch (_operator) {
                case BinaryOperator.And:
                    if (!bLeft) { return left; }
                    break;
                case BinaryOperator.Or:
                    if (bLeft) { return left; }
                    break;
                // Predication is implication: a false left gives true without evaluating the
                // right, and a true left hands the result to the right operand.
                case BinaryOperator.Predication:
                    if (!bLeft) { return new BBoolean(true); }
                    break;
            }
            // The right value is returned as is, so a nil right yields nil, e.g. true And nil
            // gives nil.
            return _right.Eval(context);
        }
    }
}
