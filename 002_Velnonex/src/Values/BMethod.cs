using Velnonex.Evaluators;

namespace Velnonex.Values
{
	/// <summary>
	/// コンパイル済みのラムダ。本体と、本体が使うスロットの大きさを持つ。
	/// </summary>
	public class BMethod
	{
		/// <summary>
		/// 外側のローカル変数と、それを写したラムダ内のローカル変数の組。
		/// </summary>
		public class ExternalBoundValueTag
		{
			public LocalVariable externalVar;
			public LocalVariable internalVar;

			public ExternalBoundValueTag(LocalVariable ext, LocalVariable inner)
			{
				externalVar = ext;
				internalVar = inner;
			}
		}

		LocalVariable[] _args;
		Evaluator _body;
		BFunctionT _type;
		LocalVariable[] _intermediates;
		int[] _invokeArgSizes;
		ExternalBoundValueTag[] _externals;

		public BMethod(LocalVariable[] args, Evaluator body)
		{
			_args = args;
			_body = body;
			BT[] ts = new BT[args.Length];
			for (int i = 0; i < args.Length; i++)
				ts[i] = args[i].BT;
			_type = new BFunctionT(null, ts, body.BT);
		}

		public BFunctionT FunctionT
		{
			get { return _type; }
		}

		public Evaluator Body
		{
			get { return _body; }
		}

		public ExternalBoundValueTag[] ExternalContextValues
		{
			get { return _externals; }
		}

		/// <summary>
		/// 本体を組み立て終えたコンテキストから、スロットと捕捉する変数を写し取る。
		/// </summary>
		public void Fix(EvaluatorBuildContext ctx)
		{
			_intermediates = ctx.Intermediates;
			_invokeArgSizes = ctx.InvokeArgSizes;
			_externals = ctx.ExternalContextValues;
		}

		internal EvalStack CreateStack()
		{
			return new EvalStack(_args.Length, _intermediates, _invokeArgSizes);
		}
	}
}
