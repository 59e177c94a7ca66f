using Velnonex.Script;
using Velnonex.Values;

namespace Velnonex.Evaluators
{
	/// <summary>
	/// 引数を自分で組み立てる関数 (length, map, all など)。引数の評価も自分で行う。
	/// </summary>
	public interface IBSystemFunction
	{
		BSystemFunctionArg CreateArgEvaluators(EvaluatorBuilder builder, InvokeExpression expr);
		ExecResult Execute(EvalContext context, Evaluator[] args, BV result);
	}
}
