using System;
using System.Collections;
using System.Collections.Generic;

namespace Velnonex.Ordering {
	public class TradePositionList : IEnumerable<TradePositionItem> {
		private List<TradePositionItem> _items = new List<TradePositionItem>();

		public void AddItem(TradePositionItem item) {
			_items.Add(item);
		}
		public int Count {
			get { return _items.Count; }
		}
		public TradePositionItem this[int index] {
			get { return _items[index]; }
		}
		public void Sort(Comparison<TradePositionItem> comparison) {
			_items.Sort(comparison);
		}
		public IEnumerator<TradePositionItem> GetEnumerator() {
			return _items.GetEnumerator();
		}
		IEnumerator IEnumerable.GetEnumerator() {
			return _items.GetEnumerator();
		}
	}
}
