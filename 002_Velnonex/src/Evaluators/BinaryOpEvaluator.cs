/*
 * Base for two-operand evaluators: holds the built left and right evaluators and, at build time,
 * may reserve an unnamed local of the result type whose index subclasses use to store results
 * during Eval.
 */
using Velnonex.Script;
using Velnonex.Values;

namespace Velnonex.Evaluators
{
    public abstract class BinaryOpEvaluator : Evaluator
    {
        protected Evaluator _left;
        protected Evaluator _right;

        protected int _resultLocalIndex;


        protected BinaryOpEvaluator(EvaluatorBuildContext ctx, BT retType, Evaluator left, Evaluator right)
            : base(retType)
        {
            _left = left;
            _right = right;

            // Reserving the slot here means it is defined in the build context when the node is
            // created, after its operands were built.
            _resultLocalIndex = ctx.DefineLocal("", retType);
        }

        protected BinaryOpEvaluator(EvaluatorBuildContext ctx, BT retType, Evaluator left, Evaluator right,
                                    bool local_index_required)
            : base(retType)
        {
            _left = left;
            _right = right;

            // With the flag false the index is -1, so a subclass built that way has no result slot
            // to read.
            _resultLocalIndex = local_index_required ? ctx.DefineLocal("", retType) : -1;
        }

        public Evaluator LeftEvaluator { get { return _left; } }
        public Evaluator RightEvaluator { get { return _right; } }
    }
}
