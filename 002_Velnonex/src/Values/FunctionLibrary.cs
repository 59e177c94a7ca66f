using System.Collections.Generic;

namespace Velnonex.Values
{
	/// <summary>
	/// 関数名から、レシーバの型と引数の型で区別される同名の関数群を引く表。
	/// </summary>
	public class FunctionLibrary
	{
		public static readonly BT noTarget = null;
		public static readonly BT intArrayTarget = BT.Int.ArrayType();
		public static readonly BT doubleArrayTarget = BT.Double.ArrayType();

		public static readonly BT[] noArg = new BT[0];
		public static readonly BT[] oneIntArg = new BT[] { BT.Int };
		public static readonly BT[] twoIntArgs = new BT[] { BT.Int, BT.Int };
		public static readonly BT[] oneDoubleArg = new BT[] { BT.Double };
		public static readonly BT[] twoDoubleArgs = new BT[] { BT.Double, BT.Double };
		public static readonly BT[] oneIntArrayArg = new BT[] { intArrayTarget };
		public static readonly BT[] oneDoubleArrayArg = new BT[] { doubleArrayTarget };

		internal static ValueSystemRoot _root;

		Dictionary<string, List<HardCodedFunction>> _functions = new Dictionary<string, List<HardCodedFunction>>();

		public void DefineInternalFunction(string name, BT target, BT ret, BT[] args, BInternalExecution f)
		{
			DefineFunction(new HardCodedFunction(name, target, ret, args, f));
		}

		/// <summary>
		/// 同名の関数は登録順に並び、呼び出し時は最初に型の合うものが選ばれる。
		/// </summary>
		protected void DefineFunction(HardCodedFunction f)
		{
			List<HardCodedFunction> l;
			if (!_functions.TryGetValue(f.Name, out l)) {
				l = new List<HardCodedFunction>();
				_functions.Add(f.Name, l);
			}
			l.Add(f);
		}

		/// <summary>
		/// target の型をレシーバとする関数と、レシーバを持たない関数を返す。なければ null。
		/// </summary>
		public NamedValueCollection Resolve(string name, BT target)
		{
			List<HardCodedFunction> l;
			if (!_functions.TryGetValue(name, out l))
				return null;
			List<INamedValue> r = new List<INamedValue>();
			foreach (HardCodedFunction f in l) {
				BT t = f.FunctionT.TargetType;
				if (t == null || (target != null && target.IsConvertibleTo(t)))
					r.Add(f);
			}
			if (r.Count == 0)
				return null;
			return r.Count == 1 ? new NamedValueCollection(r[0]) : new NamedValueCollection(r.ToArray());
		}

		public static bool IsIntArray(BArray array)
		{
			BArrayT t = array.BT.AsArray();
			return t != null && t.ElementType == BT.Int;
		}
	}
}
