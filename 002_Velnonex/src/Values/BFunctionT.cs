using System.Text;

namespace Velnonex.Values
{
	/// <summary>
	/// 関数型。target が null なら特定の型に属さない関数。
	/// </summary>
	public class BFunctionT : BT
	{
		BT _target;
		BT[] _args;
		BT _ret;

		public BFunctionT(BT target, BT[] args, BT ret)
			: base(null)
		{
			_target = target;
			_args = args;
			_ret = ret;
		}

		/// <summary>
		/// "(int, double) -> bool" の形。レシーバがあれば "Quote." を前に付ける。
		/// </summary>
		public override string Name
		{
			get
			{
				if (_name == null) {
					StringBuilder buf = new StringBuilder();
					if (_target != null)
						buf.Append(_target.Name).Append('.');
					buf.Append(ListNames(_args)).Append(" -> ").Append(_ret == null ? "?" : _ret.Name);
					_name = buf.ToString();
				}
				return _name;
			}
		}

		public BT ReturnType
		{
			get { return _ret; }
		}

		public BT[] ArgTypes
		{
			get { return _args; }
		}

		public BT TargetType
		{
			get { return _target; }
		}

		/// <summary>
		/// レシーバを持つ関数はその型のコンテキストでだけ呼べる。引数は数と型が一致すること。
		/// </summary>
		public bool IsMatchArgs(BT contextType, BT[] argTypes)
		{
			if (_target != null && (contextType == null || !contextType.IsConvertibleTo(_target)))
				return false;
			if (argTypes.Length != _args.Length)
				return false;
			for (int i = 0; i < argTypes.Length; i++) {
				if (argTypes[i] == null || !argTypes[i].IsConvertibleTo(_args[i]))
					return false;
			}
			return true;
		}

		public override bool IsConvertibleTo(BT t)
		{
			if (this == t)
				return true;
			BFunctionT f = t as BFunctionT;
			if (f == null || f._target != _target || f._args.Length != _args.Length || !_ret.IsConvertibleTo(f._ret))
				return false;
			for (int i = 0; i < _args.Length; i++) {
				if (!f._args[i].IsConvertibleTo(_args[i]))
					return false;
			}
			return true;
		}

		public override BV CreateInstance()
		{
			return new BMethodValue(null);
		}
	}
}
