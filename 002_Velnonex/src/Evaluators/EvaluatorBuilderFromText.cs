using Brarevan.ORT;
using Velnonex.Script;
using Velnonex.Values;

namespace Velnonex.Evaluators
{
	/// <summary>
	/// スクリプトの文字列を評価器にする入口。
	/// </summary>
	public static class EvaluatorBuilderFromText
	{
		public static Evaluator Build(ORText text, EvaluatorBuildContext ctx)
		{
			return new EvaluatorBuilder(ctx).Build(Expression.ParseExpression(text));
		}

		public static Evaluator Build(string text, EvaluatorBuildContext ctx)
		{
			return new EvaluatorBuilder(ctx).Build(Expression.ParseExpression(text));
		}

		/// <summary>
		/// 専用の組み立てコンテキストで組み立て、それと引数の値とをまとめる。
		/// </summary>
		public static StandAloneEvaluator BuildStandAlone(ORText text, IParameterProvider p, BT contextType, LocalVariable[] args, BV[] argValues)
		{
			EvaluatorBuildContext ctx = CreateContext(p, contextType, args);
			return new StandAloneEvaluator(Build(text, ctx), ctx, argValues);
		}

		public static StandAloneEvaluator BuildStandAlone(string text, IParameterProvider p, BT contextType, LocalVariable[] args, BV[] argValues)
		{
			EvaluatorBuildContext ctx = CreateContext(p, contextType, args);
			return new StandAloneEvaluator(Build(text, ctx), ctx, argValues);
		}

		static EvaluatorBuildContext CreateContext(IParameterProvider p, BT contextType, LocalVariable[] args)
		{
			EvaluatorBuildContext ctx = new EvaluatorBuildContext(p);
			ctx.Initialize(contextType, args);
			return ctx;
		}

		/// <summary>
		/// 宣言された引数ごとに、与えられた値の式を組み立てる。値の式の中の $name は provider から引く。
		/// 宣言が double で値が int なら double にする。location はエラーの場所の表示に使う。
		/// </summary>
		public static EvaluatorBuildContextWithArgs CreateContextWithArgs(IParameterProvider provider, ParameterListDefinition defs, string[] arguments, string location)
		{
			EvaluatorBuildContextWithArgs r = new EvaluatorBuildContextWithArgs(provider);
			int n = arguments == null ? 0 : arguments.Length;
			if (n != defs.Count)
				throw new ScriptException(string.Format("{0}\n引数の数が違います。{1} 個必要です", location, defs.Count));
			for (int i = 0; i < n; i++) {
				BT type = r.ResultContext.TypeDescToBT(defs.TypeDescAt(i));
				StandAloneEvaluator value = BuildStandAlone(arguments[i], provider, null, LocalVariable.EmptyArray, BV.EmptyArray);
				if (type == BT.Double && value.BT == BT.Int)
					value = new StandAloneEvaluator(EvaluatorUtil.CreateI2D(value.BuildContext, value.Content), value.BuildContext, BV.EmptyArray);
				else if (value.BT != type)
					throw new ScriptException(string.Format("{0}\n引数 {1} は {2} 型でなければなりません", location, defs.NameAt(i), type.Name));
				r.DefineArgument(new LocalVariable(defs.NameAt(i), type, i), value);
			}
			return r;
		}
	}
}
