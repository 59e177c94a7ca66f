using System.Collections.Generic;
using System.Text;
using Velnonex.Evaluators;
using Velnonex.Script;

namespace Velnonex.Values
{
	/// <summary>
	/// 式を埋め込んだラベル。埋め込まれた式ごとに評価器を作り、評価のたびに文字列と値をつなぐ。
	/// </summary>
	public class StringBuilderWithEvaluator
	{
		List<string> _literals;
		List<StandAloneEvaluator> _evaluators = new List<StandAloneEvaluator>();

		public StringBuilderWithEvaluator(EvaluatorBuildContext ctx, BV[] args, StringBuilderWithExpression parsedLabel)
		{
			_literals = parsedLabel.Literals;
			EvaluatorBuilder builder = new EvaluatorBuilder(ctx);
			foreach (Expression e in parsedLabel.Expressions)
				_evaluators.Add(new StandAloneEvaluator(builder.Build(e), ctx, args));
		}

		public string Eval(EvalContext ctx)
		{
			StringBuilder buf = new StringBuilder();
			for (int i = 0; i < _literals.Count; i++) {
				buf.Append(_literals[i]);
				if (i < _evaluators.Count)
					buf.Append(BV.DefaultFormat(_evaluators[i].Eval(ctx)));
			}
			return buf.ToString();
		}
	}
}
