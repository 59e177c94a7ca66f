using System;
using System.Collections.Generic;

using Velnonex.Values;

namespace Velnonex.Data {
	/// <summary>
	/// デモンストレーション用の銘柄。値段は乱数で呼値単位に上下し、その日の約定をすべて覚えている。
	/// </summary>
	public class RandomStock : AbstractStockProfile {
		private Random _random;
		private int _lastClose;
		private int _price;
		private List<TickData> _ticks;
		private double _amount;
		private long _volume;

		public RandomStock(string name, string code, int initialPrice, int seed) : base(name, code, StockProfileFlags.None, 100) {
			_random = new Random(seed);
			_lastClose = initialPrice;
			_price = initialPrice;
			_ticks = new List<TickData>();
			CreatePrimary(StockExchange.T, StockExchangeSubType.Ichibu, StockFlags.None);
		}

		public override string VolumeUnitString {
			get {
				return "株";
			}
		}
		public override int ImplicitPriceFactor {
			get {
				return 1;
			}
		}
		public override string CodeForDataSource() {
			return _code;
		}

		/// <summary>
		/// The close before today's first trade.
		/// </summary>
		public int LastClose {
			get {
				return _lastClose;
			}
		}
		public int CurrentPrice {
			get {
				lock (this) {
					return _price;
				}
			}
		}
		public int TickCount {
			get {
				lock (this) {
					return _ticks.Count;
				}
			}
		}
		/// <summary>
		/// The volume-weighted average price of today's trades so far; the last close before any.
		/// </summary>
		public double VWAP {
			get {
				lock (this) {
					return _volume == 0 ? _lastClose : _amount / _volume;
				}
			}
		}
		public TickData TickAt(int index) {
			lock (this) {
				return _ticks[index];
			}
		}

		/// <summary>
		/// Moves the price by up to two price steps either way and records a trade of 1 to 10 units
		/// at time (seconds of the day).
		/// </summary>
		public TickData NextTick(int time) {
			lock (this) {
				int move = _random.Next(5) - 2;
				for (; move > 0; move--)
					_price = MarketUtil.YobineIncrement(_primary, _price);
				for (; move < 0 && _price > 1; move++)
					_price = MarketUtil.YobineDecrement(_primary, _price);
				TickData t = new TickData(time, _price, (_random.Next(10) + 1) * _volumeUnit, 0, TickItaRelation.Unknown);
				_ticks.Add(t);
				_amount += (double)t.Price * t.Volume;
				_volume += t.Volume;
				return t;
			}
		}
	}
}
