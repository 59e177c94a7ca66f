using System;

namespace Velnonex.Values
{
	/// <summary>
	/// ラムダの値。捕捉した外側の値を持ち、呼ばれると自分のスタックで本体を評価する。
	/// </summary>
	public class BMethodValue : BFunction
	{
		BMethod _method;
		BV[] _externalBoundValues;
		EvalStack _stack;
		bool _running;

		public BMethodValue(BMethod method)
		{
			_method = method;
			_externalBoundValues = BV.EmptyArray;
			if (method != null && method.ExternalContextValues != null) {
				BMethod.ExternalBoundValueTag[] exts = method.ExternalContextValues;
				_externalBoundValues = new BV[exts.Length];
				for (int i = 0; i < exts.Length; i++)
					_externalBoundValues[i] = exts[i].internalVar.BT.CreateInstance();
			}
		}

		public BV[] ExternalBoundValues
		{
			get { return _externalBoundValues; }
		}

		public override BT BT
		{
			get { return _method == null ? null : _method.FunctionT; }
		}

		public override bool IsNil
		{
			get { return _method == null || base.IsNil; }
		}

		/// <summary>
		/// 本体は this のないコンテキストで組み立てられているので、評価中は ContextValue を外す。
		/// 再帰的に呼ばれたときだけ新しいスタックを作る。
		/// </summary>
		public override ExecResult Execute(BV target, EvalContext ctx, BV[] args, BV result)
		{
			EvalStack stack = _running || _stack == null ? _method.CreateStack() : _stack;
			if (!_running)
				_stack = stack;
			int n = args == null ? 0 : args.Length;
			for (int i = 0; i < n; i++)
				stack.SetAt(i, args[i]);
			BMethod.ExternalBoundValueTag[] exts = _method.ExternalContextValues;
			for (int i = 0; i < _externalBoundValues.Length; i++)
				stack.SetAt(exts[i].internalVar.Index, _externalBoundValues[i]);

			EvalStack saveStack = ctx.Stack;
			BV saveThis = ctx.ContextValue;
			bool saveRunning = _running;
			BV v;
			try {
				_running = true;
				ctx.Stack = stack;
				ctx.ContextValue = null;
				v = _method.Body.Eval(ctx);
			}
			finally {
				_running = saveRunning;
				ctx.Stack = saveStack;
				ctx.ContextValue = saveThis;
			}
			if (v.IsNil)
				return ExecResult.Nil;
			result.Let(v);
			return ExecResult.OK;
		}

		public override void Let(BV v)
		{
			BMethodValue m = (BMethodValue)v;
			_method = m._method;
			_externalBoundValues = m._externalBoundValues;
			_stack = null;
			LetNil(v);
		}
	}
}
