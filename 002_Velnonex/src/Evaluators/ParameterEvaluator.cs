/*
 * Reads a named value through INamedValue on every evaluation, so the result follows the context
 * passed in; its type is fixed from the value at build time.
 */
using Velnonex.Values;

namespace Velnonex.Evaluators
{
    /// <summary>
    /// パラメータ値評価器クラス
    /// </summary>
    public class ParameterEvaluator : Evaluator
    {
        private INamedValue _value;

        public ParameterEvaluator(INamedValue value)
            : base(value.BT)
        {
            _value = value;
        }

        public override BV Eval(EvalContext context)
        {
            return _value.GetValue(context);
        }

        public INamedValue Content { get { return _value; } }
    }
}
