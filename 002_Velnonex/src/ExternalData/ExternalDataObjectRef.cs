using Velnonex.Values;

namespace Velnonex.ExternalData {
	/// <summary>
	/// Script value that refers to one record of external data. The record itself is whatever
	/// object the provider keeps; scripts reach it through functions the provider registers on the
	/// type.
	/// </summary>
	public class ExternalDataObjectRef : BV {
		private ExternalDataObjectType _type;
		private object _value;

		public ExternalDataObjectRef(ExternalDataObjectType type) {
			_type = type;
		}

		public object Value {
			get { return _value; }
			set { _value = value; }
		}

		public override BT BT {
			get { return _type; }
		}

		public override void Let(BV v) {
			_value = ((ExternalDataObjectRef)v)._value;
			LetNil(v);
		}
	}

	/// <summary>
	/// The script type of one provider's records, named by its ProviderId.
	/// </summary>
	public class ExternalDataObjectType : BT {
		public ExternalDataObjectType(string name) : base(name) {
		}

		public override BV CreateInstance() {
			return new ExternalDataObjectRef(this);
		}
	}
}
