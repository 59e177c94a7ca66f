namespace Velnonex.Values
{
	/// <summary>
	/// 日中の約定と分足 (Data の IntraDayTrade)。IntraDayTrade がなければ nil。
	/// </summary>
	public class IntraDayTradeRef : BV
	{
		Velnonex.Data.IntraDayTrade _value;

		public IntraDayTradeRef()
		{
		}

		public IntraDayTradeRef(Velnonex.Data.IntraDayTrade value)
		{
			_value = value;
		}

		public Velnonex.Data.IntraDayTrade Value
		{
			get { return _value; }
			set { _value = value; }
		}

		public override bool IsNil
		{
			get { return _value == null; }
		}

		public override void Let(BV v)
		{
			_value = ((IntraDayTradeRef)v)._value;
		}

		public override BT BT
		{
			get { return IntraDayTradeType.instance; }
		}
	}
}
