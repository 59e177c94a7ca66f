using System.Collections.Generic;

namespace Velnonex.Values
{
	/// <summary>
	/// 要素を BV で持つ配列。T[] 型のインスタンス。
	/// </summary>
	public class BRegularArray : BArray
	{
		BArrayT _type;
		List<BV> _items;

		public BRegularArray(BArrayT type)
		{
			_type = type;
			_items = new List<BV>();
		}

		public override BT BT
		{
			get { return _type; }
		}

		public override int Count
		{
			get { return _items.Count; }
		}

		public override BV this[int index]
		{
			get { return _items[index]; }
		}

		/// <summary>
		/// 長さを n にする。増えた要素は要素型の新しいインスタンス。
		/// </summary>
		public void Extend(int n)
		{
			if (_items.Count > n)
				_items.RemoveRange(n, _items.Count - n);
			while (_items.Count < n)
				_items.Add(_type.ElementType.CreateInstance());
		}

		/// <summary>
		/// 要素に v の内容を入れる。評価器の結果は使い回されるので参照は持たない。
		/// </summary>
		public void SetAt(int index, BV v)
		{
			BV e = _items[index];
			if (e != v) {
				BV.Let(ref e, v);
				_items[index] = e;
			}
		}

		public void LetAt(int index, BV v)
		{
			SetAt(index, v);
		}

		public override void Let(BV v)
		{
			BArray a = (BArray)v;
			Extend(a.Count);
			for (int i = 0; i < a.Count; i++)
				SetAt(i, a[i]);
			LetNil(v);
		}
	}
}
