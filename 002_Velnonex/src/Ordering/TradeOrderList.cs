using System;
using System.Collections;
using System.Collections.Generic;

namespace Velnonex.Ordering {
	public class TradeOrderList : IEnumerable<TradeOrderItem> {
		private List<TradeOrderItem> _items = new List<TradeOrderItem>();

		public void AddItem(TradeOrderItem item) {
			_items.Add(item);
		}
		public void RemoveItem(TradeOrderItem item) {
			_items.Remove(item);
		}
		public int Count {
			get { return _items.Count; }
		}
		public TradeOrderItem this[int index] {
			get { return _items[index]; }
		}
		public void Sort(Comparison<TradeOrderItem> comparison) {
			_items.Sort(comparison);
		}
		public IEnumerator<TradeOrderItem> GetEnumerator() {
			return _items.GetEnumerator();
		}
		IEnumerator IEnumerable.GetEnumerator() {
			return _items.GetEnumerator();
		}
	}
}
