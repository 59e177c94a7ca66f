/*
 * Base for all evaluators: fixes the result type at construction and leaves Eval, which produces a
 * BV from an EvalContext, to subclasses.
 */
using Velnonex.Values;

namespace Velnonex.Evaluators
{
    /// <summary>
    /// 評価器
    /// </summary>
    public abstract class Evaluator : IEvaluator
    {
        protected BT _retType;

        public abstract BV Eval(EvalContext context);

        public Evaluator(BT type) { _retType = type; }

        public BT BT { get { return _retType; } }
    }
}
