using System.Collections;
using System.Collections.Generic;

namespace Brarevan.ORT {
	/// <summary>
	/// What the reader adds repeated child elements to.
	/// </summary>
	public interface IORCollectionMember {
		void Add(OriginReportableObject child);
	}
	/// <summary>
	/// Tells the reader the element type T of a collection field (ORTypeInfo finds it by name).
	/// </summary>
	public interface IORCollectionMemberT<T> {
	}

	/// <summary>
	/// Repeated child elements, in document order.
	/// </summary>
	public class ORCollectionMember<T> : IORCollectionMember, IORCollectionMemberT<T>, IEnumerable<T> where T : OriginReportableObject {
		private List<T> _items = new List<T>();

		public int Count {
			get { return _items.Count; }
		}
		public T this[int index] {
			get { return _items[index]; }
		}
		public void Add(T item) {
			_items.Add(item);
		}
		void IORCollectionMember.Add(OriginReportableObject child) {
			_items.Add((T)child);
		}
		public IEnumerator<T> GetEnumerator() {
			return _items.GetEnumerator();
		}
		IEnumerator IEnumerable.GetEnumerator() {
			return _items.GetEnumerator();
		}
	}
}
