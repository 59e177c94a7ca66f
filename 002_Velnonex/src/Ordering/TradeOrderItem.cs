using System;
using System.Collections.Generic;
using Velnonex.Data;
using Velnonex.Values;

namespace Velnonex.Ordering {
	/// <summary>
	/// One order and the trades made on it.
	/// </summary>
	public class TradeOrderItem {
		/// <summary>
		/// One trade (fill) of the order.
		/// </summary>
		public class Element {
			private BTime _time;
			private int _price;
			private int _volume;

			public BTime Time {
				get { return _time; }
				set { _time = value; }
			}
			public int Price {
				get { return _price; }
				set { _price = value; }
			}
			public int Volume {
				get { return _volume; }
				set { _volume = value; }
			}
		}

		private Stock _stock;
		private string _uniqueString;
		private string _uniqueStringEx;
		private OrderStatusEvent _lastStatusEvent;
		private List<Element> _trades;
		private OrderStatus _orderStatus;
		private OrderTransactionStatus _transactionStatus;
		private string _orderStatusMessage;
		private OrderRestriction _orderRestriction;
		private OrderDealType _dealType;
		private LongShort _longShort;
		private OrderNewClose _newOrClose;
		private OrderKouza _kouza;
		private OrderLimitDate _limitDate;
		private BDate _limitDateValue;
		private int _volume;
		private OrderCondition _condition;
		private int _sashine;
		private OrderTriggerType _triggerType;
		private int _triggerPrice;
		private SpecialOrderClose _specialClose;
		private int _ptsOrder;
		private BDate _orderDate;
		private BTime _orderTime;
		private string[] _marketAsText;
		private TradePositionItem _targetPosition;
		private TradePositionItem.Element _targetPositionElement;
		private PositionAndVolumeList _closePositionDetail;

		public TradeOrderItem(Stock stock) {
			_stock = stock;
			_lastStatusEvent = OrderStatusEvent.Ignore;
			_trades = new List<Element>();
		}

		public Stock Stock {
			get { return _stock; }
		}
		/// <summary>
		/// The order code the broker gave.
		/// </summary>
		public string UniqueString {
			get { return _uniqueString; }
			set { _uniqueString = value; }
		}
		public OrderStatusEvent LastStatusEvent {
			get { return _lastStatusEvent; }
			set { _lastStatusEvent = value; }
		}
		/// <summary>
		/// The order code as the lists show it.
		/// </summary>
		public string UniqueStringEx {
			get { return _uniqueStringEx==null? _uniqueString : _uniqueStringEx; }
			set { _uniqueStringEx = value; }
		}
		public IEnumerable<Element> Trades {
			get { return _trades; }
		}
		public void AddTrade(Element e) {
			_trades.Add(e);
		}
		public int ElementCount {
			get { return _trades.Count; }
		}
		/// <summary>
		/// The latest trade, or null before the first.
		/// </summary>
		public Element LastTradeItem {
			get { return _trades.Count==0? null : _trades[_trades.Count-1]; }
		}
		public int TradedVolume {
			get {
				int v = 0;
				foreach(Element e in _trades)
					v += e.Volume;
				return v;
			}
		}
		/// <summary>
		/// Some but not all of the volume is traded.
		/// </summary>
		public bool IsPartialTraded {
			get {
				int v = TradedVolume;
				return v > 0 && v < _volume;
			}
		}
		/// <summary>
		/// 約定代金: the sum of price times volume of the trades, in yen.
		/// </summary>
		public long TotalTradeAmount {
			get {
				long a = 0;
				foreach(Element e in _trades)
					a += (long)AdjustPriceI(e.Price) * e.Volume;
				return a;
			}
		}
		/// <summary>
		/// 平均約定単価 in yen; read it only when ElementCount is not 0.
		/// </summary>
		public double AverageTradePrice {
			get { return (double)TotalTradeAmount / TradedVolume; }
		}

		public OrderStatus OrderStatus {
			get { return _orderStatus; }
			set { _orderStatus = value; }
		}
		public OrderTransactionStatus TransactionStatus {
			get { return _transactionStatus; }
			set { _transactionStatus = value; }
		}
		/// <summary>
		/// A comment of the broker on the status, or null.
		/// </summary>
		public string OrderStatusMessage {
			get { return _orderStatusMessage; }
			set { _orderStatusMessage = value; }
		}
		public OrderRestriction OrderRestriction {
			get { return _orderRestriction; }
			set { _orderRestriction = value; }
		}
		public OrderDealType DealType {
			get { return _dealType; }
			set { _dealType = value; }
		}
		public LongShort LongShort {
			get { return _longShort; }
			set { _longShort = value; }
		}
		public OrderNewClose NewOrClose {
			get { return _newOrClose; }
			set { _newOrClose = value; }
		}
		/// <summary>
		/// A new long or the close of a short buys.
		/// </summary>
		public bool IsBuying {
			get { return (_longShort==LongShort.Long) == (_newOrClose==OrderNewClose.New); }
		}
		public OrderKouza Kouza {
			get { return _kouza; }
			set { _kouza = value; }
		}
		public OrderLimitDate LimitDate {
			get { return _limitDate; }
			set { _limitDate = value; }
		}
		/// <summary>
		/// The last day the broker keeps the order, or null when only LimitDate is known.
		/// </summary>
		public BDate LimitDateValue {
			get { return _limitDateValue; }
			set { _limitDateValue = value; }
		}
		public int Volume {
			get { return _volume; }
			set { _volume = value; }
		}
		public OrderCondition Condition {
			get { return _condition; }
			set { _condition = value; }
		}
		/// <summary>
		/// 指値, as entered for stocks and times 100 for derivatives (see AdjustPriceI).
		/// </summary>
		public int Sashine {
			get { return _sashine; }
			set { _sashine = value; }
		}
		public OrderTriggerType TriggerType {
			get { return _triggerType; }
			set { _triggerType = value; }
		}
		public int TriggerPrice {
			get { return _triggerPrice; }
			set { _triggerPrice = value; }
		}
		public SpecialOrderClose SpecialClose {
			get { return _specialClose; }
			set { _specialClose = value; }
		}
		/// <summary>
		/// Not 0 for an order of the night session (PTS).
		/// </summary>
		public int PTSOrder {
			get { return _ptsOrder; }
			set { _ptsOrder = value; }
		}
		public BDate OrderDate {
			get { return _orderDate; }
			set { _orderDate = value; }
		}
		/// <summary>
		/// 0 when the order date is not known.
		/// </summary>
		public int OrderDateAsInt {
			get { return _orderDate==null? 0 : _orderDate.AsInt(); }
		}
		public BTime OrderTime {
			get { return _orderTime; }
			set { _orderTime = value; }
		}
		/// <summary>
		/// One or two lines of the market column of the order list.
		/// </summary>
		public string[] MarketAsText {
			get { return _marketAsText; }
			set { _marketAsText = value; }
		}
		/// <summary>
		/// The position a close order closes.
		/// </summary>
		public TradePositionItem TargetPosition {
			get { return _targetPosition; }
			set { _targetPosition = value; }
		}
		public TradePositionItem.Element TargetPositionElement {
			get { return _targetPositionElement; }
			set { _targetPositionElement = value; }
		}
		/// <summary>
		/// The volume closed of each element when a close covers several.
		/// </summary>
		public PositionAndVolumeList ClosePositionDetail {
			get { return _closePositionDetail; }
			set { _closePositionDetail = value; }
		}
		public bool IsClosePositionDetailAvailable {
			get { return _closePositionDetail!=null; }
		}

		/// <summary>
		/// A copy with its own list of trades and close detail.
		/// </summary>
		public TradeOrderItem Clone() {
			TradeOrderItem r = (TradeOrderItem)MemberwiseClone();
			r._trades = new List<Element>(_trades);
			if(_closePositionDetail!=null)
				r._closePositionDetail = _closePositionDetail.Clone();
			return r;
		}

		/// <summary>
		/// Order prices of derivatives are kept times 100 (an entry of 25000 is 2500000); stock
		/// prices are kept in yen. This gives the price in yen.
		/// </summary>
		public int AdjustPriceI(int price) {
			return _stock.Profile.IsDerivative? price / 100 : price;
		}
		/// <summary>
		/// The reverse of AdjustPriceI, for prices in yen from the data source.
		/// </summary>
		public int AdjustReversePriceI(int price) {
			return _stock.Profile.IsDerivative? price * 100 : price;
		}
	}
}
