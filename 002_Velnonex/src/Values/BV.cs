using System;

namespace Velnonex.Values
{
	/// <summary>
	/// スクリプトの値。値オブジェクトは結果格納用に事前に確保され、Let で内容を上書きして使う。
	/// nil は値の中のフラグで表す。
	/// </summary>
	public abstract class BV
	{
		public static readonly BV[] EmptyArray = new BV[0];

		bool _nil;

		public virtual bool IsNil
		{
			get { return _nil; }
		}

		/// <summary>
		/// この値を nil にして返す。型の nil インスタンスを作るときに使う。
		/// </summary>
		public BV MakeNil()
		{
			_nil = true;
			return this;
		}

		protected void LetNil(BV v)
		{
			_nil = v.IsNil;
		}

		protected void LetNil(bool nil)
		{
			_nil = nil;
		}

		/// <summary>
		/// 内容をコピーする。参照を付け替えるのではない。
		/// </summary>
		public abstract void Let(BV v);

		public abstract BT BT { get; }

		public virtual void Format(BVFormatter f)
		{
			f.Default(this);
		}

		public BArray AsArray()
		{
			return this as BArray;
		}

		/// <summary>
		/// dest が null なら src の型のインスタンスを作ってからコピーする。
		/// </summary>
		public static void Let(ref BV dest, BV src)
		{
			if (dest == null)
				dest = src.BT.CreateInstance();
			dest.Let(src);
		}

		public static string DefaultFormat(BV v)
		{
			DefaultBVFormatter f = new DefaultBVFormatter();
			v.Format(f);
			return f.Result;
		}
	}
}
