namespace Velnonex.Values
{
	/// <summary>
	/// 組み込み関数の実行結果。
	/// </summary>
	public enum ExecResult
	{
		OK,
		Nil,
		InvalidEvalContext
	}
}
