namespace Velnonex.Values
{
	/// <summary>
	/// スクリプトの配列値。
	/// </summary>
	public abstract class BArray : BV
	{
		public abstract int Count { get; }

		public abstract BV this[int index] { get; }

		/// <summary>
		/// int[] で直接持つ配列ならそれを返す。そうでなければ null。
		/// </summary>
		public virtual BFastenIntArray AsFastenIntArray()
		{
			return null;
		}

		public virtual BFastenDoubleArray AsFastenDoubleArray()
		{
			return null;
		}

		public override void Format(BVFormatter f)
		{
			f.Array(this);
		}
	}
}
