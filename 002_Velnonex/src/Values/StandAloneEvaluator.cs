using Velnonex.Evaluators;

namespace Velnonex.Values
{
	/// <summary>
	/// 評価器と、その組み立てに使ったコンテキストと引数の組。素の EvalContext で評価できる。
	/// </summary>
	public class StandAloneEvaluator : IEvaluator
	{
		IEvaluator _content;
		EvaluatorBuildContext _buildContext;
		BV[] _args;
		EvalStack _stack;
		int _argCount, _localCount;

		public StandAloneEvaluator(IEvaluator content, EvaluatorBuildContext ctx, BV[] args)
		{
			_content = content;
			_buildContext = ctx;
			_args = args;
		}

		public BT BT
		{
			get { return _content.BT; }
		}

		public EvaluatorBuildContext BuildContext
		{
			get { return _buildContext; }
		}

		public BV[] Args
		{
			get { return _args; }
		}

		public Evaluator Content
		{
			get { return _content as Evaluator; }
		}

		/// <summary>
		/// ctx.Stack をこの評価器のスタックにする。引数のスロットには Args の今の値を入れる。
		/// スタックは組み立てコンテキストのスロット数が変わらない限り使い回す。
		/// </summary>
		public void InitEvalContext(EvalContext ctx)
		{
			LocalVariable[] intermediates = _buildContext.Intermediates;
			int argCount = _buildContext.Arguments.Length;
			if (_stack == null || argCount != _argCount || intermediates.Length != _localCount) {
				_stack = new EvalStack(argCount, intermediates, _buildContext.InvokeArgSizes);
				_argCount = argCount;
				_localCount = intermediates.Length;
			}
			for (int i = 0; i < argCount && i < _args.Length; i++)
				_stack.SetAt(i, _args[i]);
			ctx.Stack = _stack;
		}

		/// <summary>
		/// 評価の後、ctx.Stack は呼ばれる前のものに戻す。
		/// </summary>
		public BV Eval(EvalContext ctx)
		{
			EvalStack save = ctx.Stack;
			try {
				InitEvalContext(ctx);
				return _content.Eval(ctx);
			}
			finally {
				ctx.Stack = save;
			}
		}
	}
}
