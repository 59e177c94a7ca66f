namespace Velnonex.Values
{
	/// <summary>
	/// 名前で参照される値 (ローカル変数、パラメータ、関数)。
	/// </summary>
	public interface INamedValue
	{
		string Name { get; }
		BT BT { get; }
		BV GetValue(EvalContext ctx);
	}
}
