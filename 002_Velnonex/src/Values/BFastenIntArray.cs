namespace Velnonex.Values
{
	/// <summary>
	/// int[] をそのまま持つ配列。集計関数は FastGet で箱詰めせずに読む。
	/// </summary>
	public class BFastenIntArray : BArray
	{
		int[] _data;

		public BFastenIntArray(int[] data)
		{
			_data = data;
		}

		public int FastGet(int index)
		{
			return _data[index];
		}

		public override int Count
		{
			get { return _data.Length; }
		}

		public override BV this[int index]
		{
			get { return new BInt(_data[index]); }
		}

		public override BT BT
		{
			get { return BT.Int.ArrayType(); }
		}

		public override BFastenIntArray AsFastenIntArray()
		{
			return this;
		}

		public override void Let(BV v)
		{
			_data = ((BFastenIntArray)v)._data;
			LetNil(v);
		}
	}
}
