namespace Velnonex.Values
{
	public class BInt : BV
	{
		int _value;

		public BInt(int value)
		{
			_value = value;
		}

		public int Value
		{
			get { return _value; }
			set { _value = value; }
		}

		public override BT BT
		{
			get { return BT.Int; }
		}

		public override void Let(BV v)
		{
			_value = ((BInt)v)._value;
			LetNil(v);
		}

		public override void Format(BVFormatter f)
		{
			f.Int(this);
		}
	}
}
