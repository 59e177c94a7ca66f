namespace Velnonex.Values
{
	/// <summary>
	/// double[] をそのまま持つ配列。集計関数は FastGet で箱詰めせずに読む。
	/// </summary>
	public class BFastenDoubleArray : BArray
	{
		double[] _data;

		public BFastenDoubleArray(double[] data)
		{
			_data = data;
		}

		public double FastGet(int index)
		{
			return _data[index];
		}

		public override int Count
		{
			get { return _data.Length; }
		}

		public override BV this[int index]
		{
			get { return new BDouble(_data[index]); }
		}

		public override BT BT
		{
			get { return BT.Double.ArrayType(); }
		}

		public override BFastenDoubleArray AsFastenDoubleArray()
		{
			return this;
		}

		public override void Let(BV v)
		{
			_data = ((BFastenDoubleArray)v)._data;
			LetNil(v);
		}
	}
}
