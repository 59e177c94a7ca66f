namespace Velnonex.Values
{
	/// <summary>
	/// 独自のメソッドを持つ名前付きの配列型 (Quote, TimeAndSales)。
	/// </summary>
	public abstract class BArrayObjectT : BArrayT, IBObjectT
	{
		protected BArrayObjectT(string name, BT elementType)
			: base(name, elementType)
		{
		}

		public abstract void RegisterFunctionsTo(FunctionLibrary lib, SystemFunctionLibrary sys);
	}
}
