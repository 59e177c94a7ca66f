using Velnonex.Script;

namespace Velnonex.Values
{
	/// <summary>
	/// ラベルの {引数名} を引数の今の値に、{unit} を足の単位名に置き換える。
	/// </summary>
	public class ArgumentValueFormatter : StringBuilderWithParameter
	{
		EvaluatorBuildContextWithArgs _args;
		string _unitName;

		public ArgumentValueFormatter(EvaluatorBuildContextWithArgs args, string unitName)
		{
			_args = args;
			_unitName = unitName;
		}

		protected override string FindParameter(string name)
		{
			for (int i = 0; i < _args.ArgCount; i++) {
				if (_args.NameAt(i) == name)
					return BV.DefaultFormat(_args.EvalArguments()[i]);
			}
			return name == "unit" ? _unitName : null;
		}
	}
}
