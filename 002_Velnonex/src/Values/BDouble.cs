namespace Velnonex.Values
{
	public class BDouble : BV
	{
		double _value;

		public BDouble(double value)
		{
			_value = value;
		}

		public double Value
		{
			get { return _value; }
			set { _value = value; }
		}

		public override BT BT
		{
			get { return BT.Double; }
		}

		public override void Let(BV v)
		{
			_value = ((BDouble)v)._value;
			LetNil(v);
		}

		public override void Format(BVFormatter f)
		{
			f.Double(this);
		}
	}
}
