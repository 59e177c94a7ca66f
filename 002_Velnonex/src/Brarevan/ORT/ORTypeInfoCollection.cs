using System;
using System.Collections.Generic;

namespace Brarevan.ORT {
	/// <summary>
	/// The element types a schema knows. A type's fields are mapped when it is added, so the
	/// types of its child elements and collections must be added before it.
	/// </summary>
	public class ORTypeInfoCollection {
		private Dictionary<Type, ORTypeInfo> _infos = new Dictionary<Type, ORTypeInfo>();

		public ORTypeInfo Add(Type t) {
			ORTypeInfo info = new ORTypeInfo(this, t);
			_infos[t] = info;
			return info;
		}
		/// <summary>
		/// Returns null for a type that was not added.
		/// </summary>
		public ORTypeInfo Find(Type t) {
			ORTypeInfo info = null;
			_infos.TryGetValue(t, out info);
			return info;
		}
	}
}
