using System;
using System.Text;

namespace Velnonex.Values
{
	/// <summary>
	/// スクリプトの型。型オブジェクトは == で比較する。
	/// </summary>
	public abstract class BT
	{
		public static readonly BT Int = new PrimitiveT("int", delegate { return new BInt(0); });
		public static readonly BT Double = new PrimitiveT("double", delegate { return new BDouble(0); });
		public static readonly BT Bool = new PrimitiveT("bool", delegate { return new BBoolean(false); });
		public static readonly BT String = new PrimitiveT("string", delegate { return new BString(""); });
		public static readonly BT Time = new PrimitiveT("time", delegate { return new BTime(0); });
		public static readonly BT Date = new PrimitiveT("date", delegate { return new BDate(0); });
		public static readonly BT[] PrimitiveTypes = new BT[] { Int, Double, Bool, String, Time, Date };

		protected string _name;
		protected BV _nilInstance;
		BArrayT _arrayType;

		protected BT(string name)
		{
			_name = name;
		}

		public virtual string Name
		{
			get { return _name; }
		}

		/// <summary>
		/// この型で共有される nil 値。
		/// </summary>
		public BV Nil
		{
			get
			{
				if (_nilInstance == null)
					_nilInstance = CreateInstance().MakeNil();
				return _nilInstance;
			}
		}

		public abstract BV CreateInstance();

		public virtual BArrayT AsArray()
		{
			return null;
		}

		/// <summary>
		/// 要素がこの型の配列型。同じ型には同じ配列型オブジェクトを返す。
		/// </summary>
		public BArrayT ArrayType()
		{
			if (_arrayType == null)
				_arrayType = new BArrayT(this);
			return _arrayType;
		}

		/// <summary>
		/// 暗黙の型変換はしない。同じ型か、同じ形の関数型だけが変換可能。
		/// </summary>
		public virtual bool IsConvertibleTo(BT t)
		{
			return this == t;
		}

		public static string ListNames(BT[] ts)
		{
			StringBuilder buf = new StringBuilder("(");
			for (int i = 0; i < ts.Length; i++) {
				if (i > 0)
					buf.Append(", ");
				buf.Append(ts[i] == null ? "?" : ts[i].Name);
			}
			return buf.Append(")").ToString();
		}

		public override string ToString()
		{
			return Name;
		}

		delegate BV Factory();

		class PrimitiveT : BT
		{
			Factory _factory;

			public PrimitiveT(string name, Factory f)
				: base(name)
			{
				_factory = f;
			}

			public override BV CreateInstance()
			{
				return _factory();
			}
		}
	}
}
