using System;
using System.Collections;
using Brarevan.ORT;

namespace Velnonex.Environment {
	/// <summary>
	/// The schemas of one kind in an extension kit. As a field of ExtensionKit it receives the
	/// elements of type T that the kit file holds.
	/// </summary>
	public abstract class ViewSchemaCollection<T> : IORCollectionMember, IORCollectionMemberT<T>, IEnumerable {
		public abstract void Clear();
		public abstract int Count { get; }
		public abstract void Add(T item);
		public abstract T this[int index] { get; }
		public abstract IEnumerator GetEnumerator();

		void IORCollectionMember.Add(OriginReportableObject child) {
			Add((T)(object)child);
		}
	}
}
