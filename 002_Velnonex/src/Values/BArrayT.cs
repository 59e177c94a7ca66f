namespace Velnonex.Values
{
	/// <summary>
	/// 配列型。無名の配列型は BT.ArrayType() で得る。
	/// </summary>
	public class BArrayT : BT
	{
		BT _elementType;

		internal BArrayT(BT elementType)
			: this(elementType.Name + "[]", elementType)
		{
		}

		protected BArrayT(string name, BT elementType)
			: base(name)
		{
			_elementType = elementType;
		}

		public BT ElementType
		{
			get { return _elementType; }
		}

		public override BArrayT AsArray()
		{
			return this;
		}

		public override BV CreateInstance()
		{
			return new BRegularArray(this);
		}
	}
}
