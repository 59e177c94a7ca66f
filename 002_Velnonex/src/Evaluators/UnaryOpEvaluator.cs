/*
 * Base for single-operand evaluators; it holds the operand and reserves an unnamed local of the
 * result type for subclasses to use.
 */
using Velnonex.Values;

namespace Velnonex.Evaluators {
	public abstract class UnaryOpEvaluator : Evaluator {
		protected Evaluator _content;
		protected int _resultIndex;

		public UnaryOpEvaluator(EvaluatorBuildContext ctx, Evaluator content, BT type) : base(type) {
			_resultIndex = ctx.DefineLocal("", type);
			_content = content;
		}

	}
}
