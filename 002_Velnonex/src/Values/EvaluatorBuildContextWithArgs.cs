using System.Collections.Generic;
using Velnonex.Evaluators;

namespace Velnonex.Values
{
	/// <summary>
	/// 指標や付箋の引数の組。宣言された引数ごとに、ローカル変数とその値を出す評価器を持つ。
	/// </summary>
	public class EvaluatorBuildContextWithArgs
	{
		EvaluatorBuildContext _resultContext;
		List<LocalVariable> _args = new List<LocalVariable>();
		List<StandAloneEvaluator> _values = new List<StandAloneEvaluator>();

		public EvaluatorBuildContextWithArgs(IParameterProvider provider)
		{
			_resultContext = new EvaluatorBuildContext(provider);
		}

		/// <summary>
		/// 引数を使う式を組み立てるためのコンテキスト。
		/// </summary>
		public EvaluatorBuildContext ResultContext
		{
			get { return _resultContext; }
		}

		public int ArgCount
		{
			get { return _args.Count; }
		}

		public void DefineArgument(LocalVariable v, StandAloneEvaluator value)
		{
			_args.Add(v);
			_values.Add(value);
			_resultContext.Initialize(_resultContext.ContextType, _args.ToArray());
		}

		public LocalVariable[] Arguments()
		{
			return _args.ToArray();
		}

		public string NameAt(int index)
		{
			return _args[index].Name;
		}

		/// <summary>
		/// 引数の値を今のパラメータで評価し直す。値は評価器のスロットと切り離した写し。
		/// </summary>
		public BV[] EvalArguments()
		{
			BV[] r = new BV[_values.Count];
			for (int i = 0; i < r.Length; i++) {
				BV v = _values[i].Eval(new EvalContext());
				BV copy = v.IsNil ? v : null;
				if (copy == null)
					BV.Let(ref copy, v);
				r[i] = copy;
			}
			return r;
		}
	}
}
