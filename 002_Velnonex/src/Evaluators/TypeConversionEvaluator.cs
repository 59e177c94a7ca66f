/*
 * Converts a value of one type to another through a delegate that writes into a destination value
 * kept in a local slot reserved at build time. Nil input gives nil of the destination type. The
 * casts to ST and DT throw InvalidCastException if the content or the slot holds another type.
 */
using Velnonex.Values;

namespace Velnonex.Evaluators
{
    public class TypeConversionEvaluator<ST,DT>
        : Evaluator
        where ST : Velnonex.Values.BV
        where DT : Velnonex.Values.BV
    {
        public delegate void Conv( ST val, DT dest );

        protected int _resultIndex;
        protected Conv _conv;
        protected Evaluator _content;

        public TypeConversionEvaluator(Velnonex.Evaluators.EvaluatorBuildContext ctx,
                                        BT dest, Evaluator content,
                                        Conv conv)
            : base(dest)
        {
            _conv = conv;
            _content = content;

            _resultIndex = ctx.DefineLocal("", dest);
        }


        /// <summary>
        /// 評価
        /// </summary>
        public override BV Eval(EvalContext context)
        {
            BV val = _content.Eval(context);
            if (val.IsNil) {
                return _retType.Nil;
            }
            else {
                DT ret = (DT)context.Stack.GetAt(_resultIndex);
                _conv((ST)val, ret);
                return ret;
            }
        }

    }
}
