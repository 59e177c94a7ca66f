/*
 * Applies boolean negation to an operand and stores the result in a stack slot that is reused
 * across evaluations.
 */
using System.Collections.Generic;
using Velnonex;
using Velnonex.Values;

namespace Velnonex.Evaluators
{
	public class LogicalNotEvaluator : UnaryOpEvaluator
	{
		public LogicalNotEvaluator(EvaluatorBuildContext ctx, Evaluator content, BT type)
			:base(ctx, content, type)
		{
		}

		public override BV Eval(EvalContext context)
		{
			BV val = _content.Eval(context);
			BV result = (BV)context.Stack.GetAt(_resultIndex);
			// A nil operand is returned as it is.
			if (val.IsNil)
				return val;
			((BBoolean)result).Value = ! ((BBoolean)val).Value;
			return result;
		}
	}
}
