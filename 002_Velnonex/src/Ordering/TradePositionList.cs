using System;
using System.Collections;
using System.Collections.Generic;
using Velnonex.Data;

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
		/// <summary>
		/// The first position of the stock with the same deal type, side and account, or null.
		/// </summary>
		public TradePositionItem FindByPositionType(Stock stock, OrderDealType dealType, LongShort longShort, OrderKouza kouza) {
			foreach(TradePositionItem item in _items) {
				if(item.Stock==stock && item.DealType==dealType && item.LongShort==longShort && item.OrderKouza==kouza)
					return item;
			}
			return null;
		}
		public IEnumerator<TradePositionItem> GetEnumerator() {
			return _items.GetEnumerator();
		}
		IEnumerator IEnumerable.GetEnumerator() {
			return _items.GetEnumerator();
		}
	}
}
