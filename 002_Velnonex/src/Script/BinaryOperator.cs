namespace Velnonex.Script
{
	public enum BinaryOperator
	{
		Plus,
		Minus,
		Multiply,
		Divide,
		Mod,
		Eq,
		NotEq,
		Greater,
		GreaterEq,
		Smaller,
		SmallerEq,
		And,
		Or,
		/// <summary>a ならば b。文字列からは作られない。</summary>
		Predication
	}

	public enum UnaryOperator
	{
		Inverse,
		LogicalNot
	}
}
