/*
 * Negates a numeric operand and writes the result into a reused value slot on the evaluation
 * stack, so no new value is created on each call.
 */
using System.Collections.Generic;
using Velnonex;
using Velnonex.Values;

namespace Velnonex.Evaluators
{
	public class InverseEvaluator : UnaryOpEvaluator
	{
		public InverseEvaluator(EvaluatorBuildContext ctx, Evaluator content, BT type)
			:base(ctx, content, type)
		{
		}

		public override BV Eval(EvalContext context)
		{
			BV val = _content.Eval(context);
			BV result = (BV)context.Stack.GetAt(_resultIndex);
			// A nil operand is returned unchanged.
			if (val.IsNil)
				return val;
			if (val is BDouble)
				((BDouble)result).Value = -((BDouble)val).Value;
			else
				((BInt)result).Value = -((BInt)val).Value;
			return result;
		}
	}
}
