using System;

namespace Velnonex.Values
{
	[Flags]
	public enum CandleFlags
	{
		None = 0,
		/// <summary>データのない足</summary>
		Nil = 1
	}

	/// <summary>
	/// 足ひとつ。生のレコードは int 8 個 (32 バイト): 時刻, 始値, 高値, 安値, 終値, 出来高, 信用買残, 信用売残。
	/// FX では出来高の位置にスプレッド、信用残の位置にスワップが入る。
	/// </summary>
	public class Candle : BV
	{
		public delegate int ElementDelegate(Candle c);

		/// <summary>
		/// 足の要素ひとつの取り出し方。_offset はレコード先頭からのバイト位置。
		/// </summary>
		public class ElementProfile
		{
			public ElementDelegate _delegate;
			public int _offset;
			public bool _askBidAdjustmentRequired;

			public ElementProfile(ElementDelegate d, int offset, bool askBid)
			{
				_delegate = d;
				_offset = offset;
				_askBidAdjustmentRequired = askBid;
			}

			/// <summary>
			/// int* で数えた位置。
			/// </summary>
			public int OffsetByIntPtr
			{
				get { return _offset / 4; }
			}
		}

		public static readonly ElementProfile OpenDelegate = new ElementProfile(c => c._open, 4, true);
		public static readonly ElementProfile HighDelegate = new ElementProfile(c => c._high, 8, true);
		public static readonly ElementProfile LowDelegate = new ElementProfile(c => c._low, 12, true);
		public static readonly ElementProfile CloseDelegate = new ElementProfile(c => c._close, 16, true);
		public static readonly ElementProfile VolumeDelegate = new ElementProfile(c => c._volume, 20, false);
		public static readonly ElementProfile CreditLongDelegate = new ElementProfile(c => c._creditLong, 24, false);
		public static readonly ElementProfile CreditShortDelegate = new ElementProfile(c => c._creditShort, 28, false);
		public static readonly ElementProfile FXSpreadDelegate = new ElementProfile(c => c._volume, 20, false);

		Quote _quote;
		int _index;
		int _time, _open, _high, _low, _close, _volume, _creditLong, _creditShort;
		CandleFlags _flags;

		public Candle()
		{
		}

		public Candle(Candle c)
		{
			Let(c);
		}

		public Candle(Quote q, int index, int time, int price, int volume)
		{
			Set(q, index, time, price, volume);
		}

		public Candle(Quote q, int index, int time, int o, int h, int l, int c, int vol, CandleFlags flags)
		{
			Set(q, index, time, o, h, l, c, vol, flags);
		}

		public void Set(Quote q, int index, int time, int price, int volume)
		{
			Set(q, index, time, price, price, price, price, volume, CandleFlags.None);
		}

		public void Set(Quote q, int index, int time, int o, int h, int l, int c, int vol, CandleFlags flags)
		{
			_quote = q;
			_index = index;
			_time = time;
			_open = o;
			_high = h;
			_low = l;
			_close = c;
			_volume = vol;
			_flags = flags;
			LetNil(false); // nil にした足も値を入れ直せば足に戻る
		}

		public int Open { get { return _open; } set { _open = value; } }
		public int High { get { return _high; } set { _high = value; } }
		public int Low { get { return _low; } set { _low = value; } }
		public int Close { get { return _close; } set { _close = value; } }
		public int Volume { get { return _volume; } set { _volume = value; } }
		public int CreditLong { get { return _creditLong; } set { _creditLong = value; } }
		public int CreditShort { get { return _creditShort; } set { _creditShort = value; } }
		public int RawTime { get { return _time; } set { _time = value; } }
		public CandleFlags Flags { get { return _flags; } set { _flags = value; } }

		public int Index { get { return _index; } }
		public Quote BaseQuote { get { return _quote; } }

		/// <summary>
		/// 0時からの秒数。日付インデックスの部分は除く。
		/// </summary>
		public int Time
		{
			get { return _time % BTime.DateUnit; }
		}

		public int DateIndex
		{
			get { return _time / BTime.DateUnit; }
		}

		public int DateIndexPart
		{
			get { return DateIndex * BTime.DateUnit; }
		}

		/// <summary>
		/// 日付 (yyyymmdd)。日付の対応表を持つ足 (日中足) はそこから引き、日足以上では時刻そのものが yyyymmdd。
		/// </summary>
		public int Date
		{
			get
			{
				QuoteDateMap m = _quote == null ? null : _quote.DateMap;
				return m != null ? m.DateAt(DateIndex).AsInt() : _time;
			}
		}

		public override bool IsNil
		{
			get { return (_flags & CandleFlags.Nil) != 0 || base.IsNil; }
		}

		public void SetQuoteAndIndex(Quote q, int index)
		{
			_quote = q;
			_index = index;
		}

		/// <summary>
		/// 同じ足に約定をひとつ加える。
		/// </summary>
		public void Update(int price, int volume)
		{
			_high = Math.Max(_high, price);
			_low = Math.Min(_low, price);
			_close = price;
			_volume += volume;
		}

		/// <summary>
		/// dest に c の期間を足し込む。dest が null なら c の写しを作る。
		/// </summary>
		public static Candle Update(Candle dest, Candle c)
		{
			if (dest == null)
				return new Candle(c);
			dest.Update(c);
			return dest;
		}

		/// <summary>
		/// この足に c の期間を足し込む。
		/// </summary>
		public void Update(Candle c)
		{
			_high = Math.Max(_high, c._high);
			_low = Math.Min(_low, c._low);
			_close = c._close;
			_volume += c._volume;
		}

		public void Let(Candle c)
		{
			_quote = c._quote;
			_index = c._index;
			_time = c._time;
			_open = c._open;
			_high = c._high;
			_low = c._low;
			_close = c._close;
			_volume = c._volume;
			_creditLong = c._creditLong;
			_creditShort = c._creditShort;
			_flags = c._flags;
			LetNil(c);
		}

		public override void Let(BV v)
		{
			Let((Candle)v);
		}

		public static unsafe Candle FromRawPointer(Quote q, int index, byte* rec)
		{
			int* p = (int*)rec;
			Candle c = new Candle(q, index, p[0], p[1], p[2], p[3], p[4], p[5], CandleFlags.None);
			c._creditLong = p[6];
			c._creditShort = p[7];
			return c;
		}

		public override BT BT
		{
			get { return CandleType.instance; }
		}

		public override void Format(BVFormatter f)
		{
			f.Candle(this);
		}
	}
}
