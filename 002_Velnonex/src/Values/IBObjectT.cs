namespace Velnonex.Values
{
	/// <summary>
	/// 自分のメソッドを関数ライブラリに登録する型。
	/// </summary>
	public interface IBObjectT
	{
		void RegisterFunctionsTo(FunctionLibrary lib, SystemFunctionLibrary sys);
	}
}
