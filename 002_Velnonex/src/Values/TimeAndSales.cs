using System;
using System.Collections.Generic;
using Velnonex.Data;

namespace Velnonex.Values
{
	/// <summary>
	/// 1 日分の約定 (歩み値) の列。script では TickData の配列 (TimeAndSales 型)。
	/// </summary>
	public class TimeAndSales : BArray
	{
		List<TickData> _ticks;

		public TimeAndSales()
		{
			_ticks = new List<TickData>();
		}

		public override int Count
		{
			get { return _ticks.Count; }
		}

		public override BV this[int index]
		{
			get { return _ticks[index]; }
		}

		public override BT BT
		{
			get { return TimeAndSalesType.instance; }
		}

		public TickData TickAt(int index)
		{
			return _ticks[index];
		}

		public TickData TickAtOrNull(int index)
		{
			return index >= 0 && index < _ticks.Count ? _ticks[index] : null;
		}

		/// <summary>
		/// 約定がなければ null。
		/// </summary>
		public TickData LastTick
		{
			get { return TickAtOrNull(_ticks.Count - 1); }
		}

		public int LastPrice
		{
			get { return _ticks.Count == 0 ? 0 : LastTick.Price; }
		}

		/// <summary>
		/// 最後の約定値と違う直近の約定値。すべて同じ値ならその値。
		/// </summary>
		public int PreDifferentPrice
		{
			get
			{
				int last = LastPrice;
				for (int i = _ticks.Count - 2; i >= 0; i--) {
					if (_ticks[i].Price != last)
						return _ticks[i].Price;
				}
				return last;
			}
		}

		public void Add(TickData t)
		{
			_ticks.Add(t);
		}

		public void Add(int time, int price, int volume, TickItaRelation rel)
		{
			_ticks.Add(new TickData(time, price, volume, 0, rel));
		}

		public void Clear()
		{
			_ticks.Clear();
		}

		public TimeAndSales Subsequence(int start, int length)
		{
			TimeAndSales r = new TimeAndSales();
			r._ticks.AddRange(_ticks.GetRange(start, length));
			return r;
		}

		/// <summary>
		/// startTime から endTime まで scale 分ごとの足を作る。前場と後場の間は飛ばす。引けちょうどの約定は
		/// その前の足に入れる。約定のない足は直前の値で出来高 0、最初の約定より前なら Nil。
		/// </summary>
		public ConcreteQuote ConvertToQuotes(int startTime, int endTime, StockExchange ex, int scale)
		{
			ConcreteQuote q = new ConcreteQuote(Quote.QuoteUnit.Minutely, scale);
			q.SetQuoteDateMap(new QuoteDateMap(new BDate[] { new BDate(BDate.DateTimeToInt(DateTime.Today)) }));
			int breakStart = MarketUtil.GetZenbaCloseTime(ex).AsInt();
			int breakEnd = MarketUtil.GetGobaOpenTime(ex).AsInt();
			int duration = scale * 60, index = 0, price = 0;
			for (int t = startTime; t < endTime; t += duration) {
				if (t >= breakStart && t < breakEnd)
					continue;
				int next = t + duration;
				bool closing = next == breakStart || next >= endTime;
				Candle c = null;
				while (index < _ticks.Count && (closing ? _ticks[index].Time <= next : _ticks[index].Time < next)) {
					TickData tick = _ticks[index++];
					if (c == null)
						c = new Candle(q, q.Count, t, tick.Price, tick.Volume);
					else
						c.Update(tick.Price, tick.Volume);
				}
				if (c == null) {
					c = new Candle(q, q.Count, t, price, 0);
					if (price == 0)
						c.Flags = CandleFlags.Nil;
				}
				price = c.Close;
				q.Add(c);
			}
			return q;
		}

		/// <summary>
		/// 約定オブジェクトは共有する。
		/// </summary>
		public override void Let(BV v)
		{
			TimeAndSales t = (TimeAndSales)v;
			if (t != this) {
				_ticks.Clear();
				_ticks.AddRange(t._ticks);
			}
			LetNil(v);
		}
	}
}
