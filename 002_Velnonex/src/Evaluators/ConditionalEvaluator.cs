/*
 * Picks one of two branch evaluators by a boolean condition and evaluates only that branch; a nil
 * condition yields nil without evaluating either branch.
 */
using Velnonex.Script;
using Velnonex.Values;

namespace Velnonex.Evaluators
{
    /// <summary>
    /// 条件付き評価器クラス
    /// </summary>
    public class ConditionalEvaluator : Evaluator
    {
        private Evaluator _condition;
        private Evaluator _trueCase;
        private Evaluator _falseCase;

        /// <summary>
        /// The result type is the true branch's type; the builder first makes both branches Int,
        /// both Double, or checks that the true branch converts to the false one.
        /// </summary>
        public ConditionalEvaluator(Evaluator condition, Evaluator trueCase, Evaluator falseCase)
            : base(trueCase.BT)
        {
            _condition = condition;
            _trueCase = trueCase;
            _falseCase = falseCase;
        }

        public override BV Eval(EvalContext context)
        {
            BV condition = _condition.Eval(context);
            if (condition.IsNil) {
                return _retType.Nil;
            }

            return ((BBoolean)condition).Value ? _trueCase.Eval(context) : _falseCase.Eval(context);
        }
    }
}
