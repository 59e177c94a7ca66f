using System;
using System.Collections.Generic;
using Velnonex.Data;
using Velnonex.Values;

namespace Velnonex.Ordering {
	/// <summary>
	/// One position (the lots held of one stock).
	/// </summary>
	public class TradePositionItem {
		/// <summary>
		/// One lot (建玉) of the position.
		/// </summary>
		public class Element {
			private string _uniqueID;
			private BDate _date;
			private int _price100;
			private int _volume;
			private int _orderingVolume;

			/// <summary>
			/// The broker's code of the lot.
			/// </summary>
			public string UniqueID {
				get { return _uniqueID; }
				set { _uniqueID = value; }
			}
			/// <summary>
			/// 建日
			/// </summary>
			public BDate Date {
				get { return _date; }
				set { _date = value; }
			}
			public int DateAsInt {
				get { return _date==null? 0 : _date.AsInt(); }
			}
			/// <summary>
			/// 建単価 times 100.
			/// </summary>
			public int Price100 {
				get { return _price100; }
				set { _price100 = value; }
			}
			public int Volume {
				get { return _volume; }
				set { _volume = value; }
			}
			/// <summary>
			/// The part of the volume that close orders already cover.
			/// </summary>
			public int OrderingVolume {
				get { return _orderingVolume; }
				set { _orderingVolume = value; }
			}
			public Element Clone() {
				return (Element)MemberwiseClone();
			}
		}

		private Stock _stock;
		private List<Element> _elements;
		private OrderDealType _dealType;
		private LongShort _longShort;
		private OrderKouza _orderKouza;
		private OrderRestriction _orderRestriction;
		private int _currentPrice100;
		private int _totalKeihi;
		private int _totalRisoku;

		public TradePositionItem(Stock stock) {
			_stock = stock;
			_elements = new List<Element>();
		}

		public Stock Stock {
			get { return _stock; }
		}
		public OrderDealType DealType {
			get { return _dealType; }
			set { _dealType = value; }
		}
		public LongShort LongShort {
			get { return _longShort; }
			set { _longShort = value; }
		}
		public OrderKouza OrderKouza {
			get { return _orderKouza; }
			set { _orderKouza = value; }
		}
		public OrderRestriction OrderRestriction {
			get { return _orderRestriction; }
			set { _orderRestriction = value; }
		}
		/// <summary>
		/// 現在値 times 100.
		/// </summary>
		public int CurrentPrice100 {
			get { return _currentPrice100; }
			set { _currentPrice100 = value; }
		}
		/// <summary>
		/// 支払諸経費 (costs paid) and 受取利息 (interest received), in yen, as the broker reports them.
		/// </summary>
		public int TotalKeihi {
			get { return _totalKeihi; }
			set { _totalKeihi = value; }
		}
		public int TotalRisoku {
			get { return _totalRisoku; }
			set { _totalRisoku = value; }
		}

		public void AddPositionElement(Element e) {
			_elements.Add(e);
		}
		public int ElementCount {
			get { return _elements.Count; }
		}
		public Element GetPositionAt(int index) {
			return _elements[index];
		}
		/// <summary>
		/// The last lot added, or null when there is none.
		/// </summary>
		public Element LastTradeItem {
			get { return _elements.Count==0? null : _elements[_elements.Count-1]; }
		}
		public List<Element> ElementCollectionCopy() {
			return new List<Element>(_elements);
		}

		public int TotalVolume {
			get {
				int v = 0;
				foreach(Element e in _elements)
					v += e.Volume;
				return v;
			}
		}
		public int TotalOrderingVolume {
			get {
				int v = 0;
				foreach(Element e in _elements)
					v += e.OrderingVolume;
				return v;
			}
		}
		/// <summary>
		/// The volume no close order covers yet.
		/// </summary>
		public int LeftVolume {
			get { return TotalVolume - TotalOrderingVolume; }
		}
		/// <summary>
		/// The average of the lots' prices weighted by volume, in yen.
		/// </summary>
		public string AveragePriceAsString(string format) {
			long amount = 0;
			foreach(Element e in _elements)
				amount += (long)e.Price100 * e.Volume;
			int volume = TotalVolume;
			return (volume==0? 0d : amount / 100.0 / volume).ToString(format);
		}
		/// <summary>
		/// 評価損益 in yen: the difference of the current price and each lot's price times its
		/// volume, reversed for a short position.
		/// </summary>
		public double TotalProfit {
			get {
				double p = 0;
				foreach(Element e in _elements)
					p += (double)(_currentPrice100 - e.Price100) * e.Volume / 100.0;
				return _longShort==LongShort.Long? p : -p;
			}
		}

		/// <summary>
		/// A copy with its own list of copied lots.
		/// </summary>
		public TradePositionItem Clone() {
			TradePositionItem r = (TradePositionItem)MemberwiseClone();
			r._elements = new List<Element>();
			foreach(Element e in _elements)
				r._elements.Add(e.Clone());
			return r;
		}
	}
}
