namespace Velnonex.Values
{
	/// <summary>
	/// 独自のメソッドを持つ名前付きの型。
	/// </summary>
	public abstract class BObjectT : BT, IBObjectT
	{
		protected BObjectT(string name, BV nilInstance)
			: base(name)
		{
			_nilInstance = nilInstance;
		}

		public abstract void RegisterFunctionsTo(FunctionLibrary lib, SystemFunctionLibrary sys);
	}
}
