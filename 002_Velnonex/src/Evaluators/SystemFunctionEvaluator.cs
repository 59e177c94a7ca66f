/*
 * Calls a built-in function, optionally on a target value that becomes the context's this value
 * during the call. The argument evaluators are passed on unevaluated, and the previous this value
 * is restored afterwards.
 */
using Velnonex.Values;

namespace Velnonex.Evaluators {
	/// <summary>
	/// システム関数の呼び出しはこれで
	/// </summary>
	public class SystemFunctionEvaluator : Evaluator {
		private IBSystemFunction _function;
		private Evaluator _targetEvaluator;

		private Evaluator[] _argEvaluators;
		private int _resultIndex;

		public SystemFunctionEvaluator(EvaluatorBuildContext ctx, IBSystemFunction function, Evaluator target_evaluator, BSystemFunctionArg args)
			: base(args.retType) {
			_function = function;
			_targetEvaluator = target_evaluator;
			_argEvaluators = args.arg_evaluators;
			_resultIndex = ctx.DefineLocal("", args.retType);
		}

		public override BV Eval(EvalContext context) {
			BV prevtarget = context.ContextValue;
			// A this that is present but nil stops the call; a null one means no this is set.
			if (prevtarget != null && prevtarget.IsNil)
				return _retType.Nil;

			// Without a target evaluator, the function sees the current this value unchanged.
			if (_targetEvaluator != null) {
				BV varTarget = _targetEvaluator.Eval(context);
				if (varTarget.IsNil)
					return _retType.Nil;
				context.ContextValue = varTarget;
			}

			BV result = context.Stack.GetAt(_resultIndex);
			//引数はExecuteの中で個別にEvalする。
			ExecResult execResult = _function.Execute(context, _argEvaluators, result);

			// Restored before the result check, so a nil result still leaves the outer this in
			// place.
			context.ContextValue = prevtarget;
			if (execResult == ExecResult.Nil)
				return _retType.Nil;

			return result;
		}
	}
}
