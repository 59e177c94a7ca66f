/*
 * Models a time-ordered series of candles for the script language, behind one abstract base with
 * three stores: a list-backed series that can be built and edited, a read-only view over raw
 * memory laid out in 32-byte records, and a window (start, length) onto another series. QuoteType
 * is the singleton script type for these series. It registers the script functions, which pick
 * candles counted from the newest end, slice the series into SubseqQuote results, or compute
 * doubles and double arrays from candle elements. Prices go through an ask/bid and backtest
 * adjustment on the way out. Elements are read either through Candle objects (CandleAt) or through
 * DirectCandleElement, which reads one integer field per candle, and the searches by time assume
 * candles are in ascending time order.
 */
using System;
using System.Collections.Generic;

namespace Velnonex.Values
{
    /// <summary>
    /// 足の列。script では Candle の配列 (Quote 型) として扱われる。足は時刻順に並ぶ。
    /// </summary>
    public abstract class Quote : BArray
    {
        public enum QuoteUnit
        {
            None,
            Minutely,
            Hourly,
            Daily,
            Weekly,
            Monthly,
            per10K
        }

        /// <summary>
        /// Returns the candle at a zero-based position counted from the oldest candle;
        /// implementations index their store directly, so keeping the position in range is the
        /// caller's job (CandleAtOrNull does that check).
        /// </summary>
        public abstract Candle CandleAt(int index);
        public abstract QuoteUnit Unit { get; }
        public abstract int Scale { get; }
        public abstract QuoteDateMap DateMap { get; }
        /// <summary>
        /// Reads one integer element, chosen by prof, of the candle at index without needing a
        /// Candle object. ConcreteQuote returns Nil with result 0 for a nil candle; MMFQuote reads
        /// the field straight from memory and always returns OK.
        /// </summary>
        public abstract ExecResult DirectCandleElement(int index, Candle.ElementProfile prof, out int result);

        public override BV this[int index]
        {
            get { return CandleAt(index); }
        }

        public override BT BT
        {
            get { return QuoteType.instance; }
        }

        /// <summary>
        /// 範囲外なら null。
        /// </summary>
        public Candle CandleAtOrNull(int index)
        {
            return index >= 0 && index < Count ? CandleAt(index) : null;
        }

        public Candle LastCandle
        {
            // On an empty series Count - 1 is -1, which CandleAtOrNull turns into null.
            get { return CandleAtOrNull(Count - 1); }
        }

        /// <summary>
        /// 時刻がちょうど rawTime の足の位置。なければ -1。
        /// </summary>
        public int FindExactly(int rawTime)
        {
            // FindNearestFuture gives the first candle at or after rawTime, so an exact match, if
            // there is one, can only be there. Example: with times 100, 200, 300, rawTime 200
            // gives 1, while rawTime 150 lands on position 1 whose time is 200, so the result is
            // -1.
            int i = FindNearestFuture(rawTime);
            return i != -1 && CandleAt(i).RawTime == rawTime ? i : -1;
        }

        /// <summary>
        /// 時刻が rawTime 以降の最初の足の位置。なければ -1。
        /// </summary>
        public int FindNearestFuture(int rawTime)
        {
            // Lower-bound binary search over [lo, hi): candles before lo are earlier than rawTime
            // and those at or after hi are not, which holds only while times are ascending.
            int lo = 0, hi = Count;
            while (lo < hi) {
                int mid = (lo + hi) / 2;
                if (CandleAt(mid).RawTime < rawTime)
                    lo = mid + 1;
                else
                    hi = mid;
            }
            // lo reaches Count when every candle is earlier. Example: with times 100, 200, 300,
            // rawTime 50 gives 0, 150 gives 1, 300 gives 2 and 400 gives -1.
            return lo < Count ? lo : -1;
        }

        /// <summary>
        /// None and per10K fall through to the empty string.
        /// </summary>
        public string UnitAsString
        {
            get
            {
                switch (Unit) {
                    case QuoteUnit.Minutely: return "分";
                    case QuoteUnit.Hourly: return "時間";
                    case QuoteUnit.Daily: return "日";
                    case QuoteUnit.Weekly: return "週";
                    case QuoteUnit.Monthly: return "月";
                    default: return "";
                }
            }
        }
    }

    /// <summary>
    /// A series held in a List&lt;Candle&gt; that can be appended to, cleared, padded and written
    /// by position.
    /// </summary>
    public class ConcreteQuote : Quote
    {
        List<Candle> _data;
        QuoteUnit _unit;
        int _scale;
        QuoteDateMap _dateMap;

        public ConcreteQuote(QuoteUnit unit, int scale)
        {
            _data = new List<Candle>();
            _unit = unit;
            _scale = scale;
        }

        /// <summary>
        /// Keeps body itself rather than a copy, so later changes to that list show through here.
        /// It also stamps each candle with this series and its position.
        /// </summary>
        public ConcreteQuote(QuoteUnit unit, int scale, List<Candle> body)
        {
            _data = body;
            _unit = unit;
            _scale = scale;
            for (int i = 0; i < body.Count; i++)
            {
                body[i].SetQuoteAndIndex(this, i);
            }
        }

        /// <summary>
        /// Scale defaults to 1.
        /// </summary>
        public ConcreteQuote(QuoteUnit unit)
            : this(unit, 1)
        {
        }

        public override int Count
        {
            get
            {
                return _data.Count;
            }
        }

        /// <summary>
        /// A list-backed series is never nil, even when it is empty.
        /// </summary>
        public override bool IsNil
        {
            get
            {
                return false;
            }
        }

        public override QuoteDateMap DateMap
        {
            get
            {
                return _dateMap;
            }
        }

        /// <summary>
        /// No constructor sets the date map, so DateMap stays null until this is called.
        /// </summary>
        public void SetQuoteDateMap(QuoteDateMap datemap)
        {
            _dateMap = datemap;
        }

        /// <summary>
        /// Replaces this series' contents with all candles of value, sharing the same Candle
        /// objects; value must be a Quote or the cast throws.
        /// </summary>
        public override void Let(BV value)
        {
            Quote q = (Quote)value;
            Copy(q, 0, this, q.Count);
        }

        public override QuoteUnit Unit
        {
            get
            {
                return _unit;
            }
        }

        public override int Scale
        {
            get
            {
                return _scale;
            }
        }

        public void SetCapacity(int capacity)
        {
            _data.Capacity = capacity;
        }

        /// <summary>
        /// Builds a new candle from raw integers and appends it. Add(Candle) stamps the owner and
        /// index again, so the index is the list length at the moment of the append.
        /// </summary>
        public Candle Add(int time, int open, int high, int low, int close, int volume, int creditlong, int creditshort)
        {
            Candle c = new Candle();
            c.SetQuoteAndIndex(this, _data.Count);
            c.RawTime = time;
            c.Open = open;
            c.High = high;
            c.Low = low;
            c.Close = close;
            c.Volume = volume;
            c.CreditLong = creditlong;
            c.CreditShort = creditshort;

            return Add(c);
        }

        /// <summary>
        /// A single-price candle: open, high, low and close all equal price, and both credit fields
        /// are 0.
        /// </summary>
        public Candle Add(int time, int price, int volume)
        {
            return Add(time, price, price, price, price, volume, 0, 0);
        }

        public Candle Add(Candle y)
        {
            // The index is taken before the append, so it equals the candle's position in the
            // list; for example, the first candle gets 0.
            y.SetQuoteAndIndex(this, _data.Count);
            _data.Add(y);
            return y;
        }

        /// <summary>
        /// Appends q's candles in order without calling SetQuoteAndIndex, so they keep whatever
        /// owner and index they already had, unlike with Add(Candle).
        /// </summary>
        public void AddAllX(Quote q)
        {
            for (int i = 0; i < q.Count; i++)
            {
                _data.Add(q.CandleAt(i));
            }
        }

        public override Candle CandleAt(int index)
        {
            return _data[index];
        }

        public override ExecResult DirectCandleElement(int index, Candle.ElementProfile prof, out int result)
        {
            Candle c = CandleAt(index);
            if (c.IsNil)
            {
                result = 0;
                return ExecResult.Nil;
            }
            result = prof._delegate(c);
            return ExecResult.OK;
        }

        public void Clear()
        {
            _data.Clear();
        }

        /// <summary>
        /// Clears dest first, then appends length candles from src starting at startIndex. The
        /// Candle objects are shared, not duplicated, and their owner and index are left as they
        /// were.
        /// </summary>
        public static void Copy(Quote src, int startIndex, ConcreteQuote dest, int length)
        {
            dest.Clear();
            for (int i = 0; i < length; i++)
            {
                dest._data.Add(src.CandleAt(startIndex + i));
            }
        }

        /// <summary>
        /// Overwrites one slot without re-stamping the candle's owner or index; the slot must
        /// already exist, for example after SetSize.
        /// </summary>
        public void SetDirect(int index, Candle y)
        {
            _data[index] = y;
        }

        /// <summary>
        /// Only grows the list, padding with null entries up to size, and never shrinks it.
        /// Example: with 3 candles, SetSize(5) adds null slots at positions 3 and 4.
        /// </summary>
        public void SetSize(int size)
        {
            while (_data.Count < size)
            {
                _data.Add(null);
            }
        }
    }

    /// <summary>
    /// Read-only series over unmanaged memory: candle i is a 32-byte record starting at data + 32 *
    /// i, and candlecount such records must be readable there.
    /// </summary>
    public class MMFQuote : Quote
    {
        IntPtr _data;
        int _length;
        QuoteUnit _unit;
        int _scale;

        public MMFQuote(IntPtr data, int candlecount, QuoteUnit unit)
        {
            _data = data;
            _length = candlecount;
            _unit = unit;
            _scale = 1;
        }

        public override QuoteUnit Unit
        {
            get
            {
                return _unit;
            }
        }

        public override int Scale
        {
            get
            {
                return _scale;
            }
        }

        /// <summary>
        /// This store has no date map.
        /// </summary>
        public override QuoteDateMap DateMap
        {
            get
            {
                return null;
            }
        }

        unsafe public override Candle CandleAt(int index)
        {
            byte* p = (byte*)_data.ToPointer();
            // Example: index 3 reads the record that starts 96 bytes into the block.
            return Candle.FromRawPointer(this, index, (byte*)(p + 32 * index));
        }

        public override unsafe ExecResult DirectCandleElement(int index, Candle.ElementProfile prof, out int result)
        {
            byte* ptr = (byte*)_data.ToPointer();
            // Moves to the record, then to the field's byte offset given by the profile, and reads
            // a 4-byte integer; there is no nil test here, so the result is always OK.
            ptr += 32 * index + prof._offset;
            int res = *(int*)ptr;
            result = res;
            return ExecResult.OK;
        }

        public override int Count
        {
            get
            {
                return _length;
            }
        }

        /// <summary>
        /// Assignment is not supported for this store and throws.
        /// </summary>
        public override void Let(BV value)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A window of _length candles that starts at _startPos in another series. Positions are
    /// translated by adding _startPos, and Unit, Scale and DateMap come from the base. The script
    /// functions that slice a Quote write their result into an instance of this class.
    /// </summary>
    public class SubseqQuote : Quote
    {
        Quote _baseQuote;
        int _startPos;
        int _length;

        public SubseqQuote(Quote q, int startPos, int length)
        {
            Set(q, startPos, length);
        }

        public override bool IsNil
        {
            get
            {
                // Nil exactly when there is no base series, as with the instance built from (null,
                // 0, 0).
                return _baseQuote == null;
            }
        }

        public void Set(Quote q)
        {
            Set(q, 0, q.Count);
        }

        public void Set(Quote q, int startPos, int length)
        {
            // Flattens nested windows: while q is itself a window, its start is added and its base
            // is taken, so _baseQuote is never a SubseqQuote and each lookup takes one hop.
            // Example: a window at 5 over a window at 10 over a list becomes a window at 15 over
            // the list. With a null q the loop does not run.
            for (SubseqQuote sq = q as SubseqQuote; sq != null; sq = q as SubseqQuote)
            {
                startPos += sq._startPos;
                q = sq._baseQuote;
            }
            _baseQuote = q;
            _startPos = startPos;
            _length = length;
        }

        public void SetLength(int len)
        {
            // Changes only the length and keeps the start; EachFunction uses this to shorten the
            // window for a while.
            _length = len;
        }

        public override int Count
        {
            get
            {
                return _length;
            }
        }

        public override void Let(BV value)
        {
            Quote q = (Quote)value;
            Set(q, 0, q.Count);
        }

        public override Candle CandleAt(int index)
        {
            Candle c = _baseQuote.CandleAt(_startPos + index);
            return c;
        }

        public override ExecResult DirectCandleElement(int index, Candle.ElementProfile prof, out int result)
        {
            // Passes the translated position to the base, so nil handling is whatever the base
            // store does.
            return _baseQuote.DirectCandleElement(_startPos + index, prof, out result);
        }

        public override QuoteUnit Unit
        {
            get
            {
                return _baseQuote.Unit;
            }
        }

        public override int Scale
        {
            get
            {
                return _baseQuote.Scale;
            }
        }

        public override QuoteDateMap DateMap
        {
            get
            {
                return _baseQuote.DateMap;
            }
        }

        public Quote BaseQuote
        {
            get
            {
                return _baseQuote;
            }
        }

        public int StartPosition
        {
            get
            {
                return _startPos;
            }
        }
    }

    /// <summary>
    /// Singleton script type for Quote values, created by the static constructor. Its nil value and
    /// its fresh instances are empty SubseqQuote objects, which is why the slicing functions can
    /// cast their result to SubseqQuote.
    /// </summary>
    public class QuoteType : BArrayObjectT
    {

        public static QuoteType instance;

        QuoteType()
            : base("Quote", CandleType.instance)
        {
            _nilInstance = new SubseqQuote(null, 0, 0).MakeNil();
        }

        public override BV CreateInstance()
        {
            return new SubseqQuote(null, 0, 0);
        }

        static QuoteType()
        {
            instance = new QuoteType();
        }

        public override void RegisterFunctionsTo(FunctionLibrary lib, SystemFunctionLibrary sys)
        {
            BT t = instance;
            // lastCandle and candleAt pick one candle. sublist, last, shift and shiftToTime return
            // a window, with int positions counted back from the newest candle, and dateRange
            // returns a window chosen by times.
            lib.DefineInternalFunction("lastCandle", t, CandleType.instance, FunctionLibrary.noArg, LastCandle);
            lib.DefineInternalFunction("candleAt", t, CandleType.instance, FunctionLibrary.oneIntArg, CandleAt);
            lib.DefineInternalFunction("dateRange", t, this, FunctionLibrary.oneIntArg, DateRange);
            lib.DefineInternalFunction("dateRange", t, this, FunctionLibrary.twoIntArgs, DateRange);
            lib.DefineInternalFunction("sublist", t, this, FunctionLibrary.oneIntArg, SubList);
            lib.DefineInternalFunction("sublist", t, this, FunctionLibrary.twoIntArgs, SubList);
            lib.DefineInternalFunction("last", t, this, FunctionLibrary.oneIntArg, Last);
            lib.DefineInternalFunction("shift", t, this, FunctionLibrary.oneIntArg, Shift);
            lib.DefineInternalFunction("shiftToTime", t, this, FunctionLibrary.oneIntArg, ShiftToTime);

            // Each Element registers three overloads under one name: no arguments for the newest
            // candle's value, one int for that many newest values, and two ints for a range
            // counted from the end.
            new Element(lib, "open", Candle.OpenDelegate, PROpen);
            new Element(lib, "high", Candle.HighDelegate, PRHigh);
            new Element(lib, "low", Candle.LowDelegate, PRLow);
            new Element(lib, "close", Candle.CloseDelegate, PRClose);
            new Element(lib, "volume", Candle.VolumeDelegate, PRVolume);
            new Element(lib, "creditlong", Candle.CreditLongDelegate, PRCreditLong);
            new Element(lib, "creditshort", Candle.CreditShortDelegate, PRCreditShort);

            // With no argument, tradeAmount is volume times adjusted close of the newest candle;
            // with an int n it gives the same amount for each of the newest n candles.
            lib.DefineInternalFunction("tradeAmount", t, BT.Double, FunctionLibrary.noArg, PRTradeAmount);
            lib.DefineInternalFunction("tradeAmount", t, BT.Double.ArrayType(), FunctionLibrary.oneIntArg, PRTailTradeAmount);
            lib.DefineInternalFunction("ma", t, BT.Double, FunctionLibrary.oneIntArg, PRMA);
            lib.DefineInternalFunction("ema", t, BT.Double, FunctionLibrary.twoIntArgs, PREMA);
            lib.DefineInternalFunction("wma", t, BT.Double, FunctionLibrary.oneIntArg, PRWMA);

            // each is registered as a system function because the type of its function argument
            // has to be checked when the call is built.
            sys.Register("each", new EachFunction());
        }

        static ExecResult LastCandle(BV target, EvalContext extra, BV[] args, BV result)
        {
            Quote q = ToQuote(target);
            if (q.Count == 0)
            {
                return ExecResult.Nil;
            }
            else
            {
                ((Candle)result).Let(q.LastCandle);
                return ExecResult.OK;
            }
        }

        static ExecResult CandleAt(BV target, EvalContext extra, BV[] args, BV result)
        {
            Quote q = ToQuote(target);
            // The index counts back from the newest candle, so 0 is the last candle. Example: with
            // 10 candles, index 2 gives position 7, and an index of 10 or more, or below 0, gives
            // Nil.
            int index = ((BInt)args[0]).Value;
            Candle c = q.CandleAtOrNull(q.Count - 1 - index);
            if (c == null)
            {
                return ExecResult.Nil;
            }
            else
            {
                ((Candle)result).Let(c);
                return ExecResult.OK;
            }
        }

        static ExecResult SubList(BV target, EvalContext extra, BV[] args, BV result)
        {
            Quote q = ToQuote(target);
            // The first argument says how far back from the end the window starts, and the
            // optional second gives its length, which otherwise reaches the end. Example: with 100
            // candles, sublist(20, 5) covers positions 80 to 84 and sublist(20) covers 80 to 99.
            int startpos = q.Count - ((BInt)args[0]).Value;
            int len = args.Length == 2 ? ((BInt)args[1]).Value : ((BInt)args[0]).Value;
            // Nil when the start falls before the first candle, the length is not positive, or the
            // window would run past the newest candle.
            if (startpos < 0 || len <= 0 || startpos + len > q.Count)
            {
                return ExecResult.Nil;
            }

            ((SubseqQuote)result).Set(q, startpos, len);
            return ExecResult.OK;
        }

        static ExecResult Last(BV target, EvalContext extra, BV[] args, BV result)
        {
            Quote q = ToQuote(target);
            int len = ((BInt)args[0]).Value;
            // Gives the newest len candles, or Nil when len is not positive or exceeds Count.
            // Example: with 100 candles, last(30) gives positions 70 to 99.
            if (q.Count - len < 0 || len <= 0)
            {
                return ExecResult.Nil;
            }

            ((SubseqQuote)result).Set(q, q.Count - len, len);
            return ExecResult.OK;
        }

        static ExecResult Shift(BV target, EvalContext extra, BV[] args, BV result)
        {
            Quote q = ToQuote(target);
            int n = ((BInt)args[0]).Value;
            // A positive n drops the newest n candles and keeps the start; an n of Count or more
            // would leave nothing, so it gives Nil. Example: with 100 candles, shift(3) gives
            // positions 0 to 96.
            if (n >= q.Count)
            {
                return ExecResult.Nil;
            }
            if (n < 0)
            {
                // A negative n grows a window forward into later candles of its base, which only a
                // SubseqQuote has, and the new end must stay within the base. Example: for a
                // window at 10 with 50 candles over a base of 100, shift(-5) gives 55 candles
                // ending at position 64.
                SubseqQuote sq = q as SubseqQuote;
                if (sq != null && sq.StartPosition + sq.Count - n <= sq.BaseQuote.Count)
                {
                    ((SubseqQuote)result).Set(sq.BaseQuote, sq.StartPosition, sq.Count - n);
                }
                else
                {
                    return ExecResult.Nil;
                }

            }
            else
            {
                ((SubseqQuote)result).Set(q, 0, q.Count - n);
            }
            return ExecResult.OK;
        }

        static ExecResult ShiftToTime(BV target, EvalContext extra, BV[] args, BV result)
        {
            Quote q = ToQuote(target);
            int time = ((BInt)args[0]).Value;
            // Cuts the series so it ends at the candle whose time is exactly the argument, that
            // candle included, and gives Nil when no candle has that time.
            int index = q.FindExactly(time);
            if (index == -1)
            {
                return ExecResult.Nil;
            }
            else
            {
                ((SubseqQuote)result).Set(q, 0, index + 1);
                return ExecResult.OK;
            }
        }


        static ExecResult DateRange(BV target, EvalContext extra, BV[] args, BV result)
        {
            Quote q = ToQuote(target);
            // start is the first candle at or after the first time. The exclusive end is the first
            // candle at or after the second time, or Count with one argument. If no candle is at
            // or after the second time, end is -1 and the call gives Nil. Example: with times 100,
            // 200, 300, 400, dateRange(150, 350) gives positions 1 and 2.
            int start = q.FindNearestFuture(((BInt)args[0]).Value);
            if (start == -1)
            {
                return ExecResult.Nil;
            }
            int end = args.Length == 2 ? q.FindNearestFuture(((BInt)args[1]).Value) : q.Count;
            if (start >= end)
            {
                return ExecResult.Nil;
            }
            ((SubseqQuote)result).Set(q, start, end - start);
            return ExecResult.OK;
        }

        /// <summary>
        /// The single-value getters read the newest candle; open, close, high and low go through
        /// AdjustYonhonnePrice, while volume and the credit fields are returned as stored.
        /// </summary>
        static ExecResult PROpen(BV target, EvalContext extra, BV[] args, BV result)
        {
            Quote q = ToQuote(target);
            if (q.Count == 0)
            {
                return ExecResult.Nil;
            }

            ((BDouble)result).Value = AdjustYonhonnePrice(q.LastCandle.Open, extra, q.LastCandle);
            return ExecResult.OK;
        }

        static ExecResult PRClose(BV target, EvalContext extra, BV[] args, BV result)
        {
            Quote q = ToQuote(target);
            if (q.Count == 0)
            {
                return ExecResult.Nil;
            }

            ((BDouble)result).Value = AdjustYonhonnePrice(q.LastCandle.Close, extra, q.LastCandle);
            return ExecResult.OK;
        }

        static ExecResult PRHigh(BV target, EvalContext extra, BV[] args, BV result)
        {
            Quote q = ToQuote(target);
            if (q.Count == 0)
            {
                return ExecResult.Nil;
            }

            ((BDouble)result).Value = AdjustYonhonnePrice(q.LastCandle.High, extra, q.LastCandle);
            return ExecResult.OK;
        }

        static ExecResult PRLow(BV target, EvalContext extra, BV[] args, BV result)
        {
            Quote q = ToQuote(target);
            if (q.Count == 0)
            {
                return ExecResult.Nil;
            }

            ((BDouble)result).Value = AdjustYonhonnePrice(q.LastCandle.Low, extra, q.LastCandle);
            return ExecResult.OK;
        }

        static ExecResult PRVolume(BV target, EvalContext extra, BV[] args, BV result)
        {
            Quote q = ToQuote(target);
            if (q.Count == 0)
            {
                return ExecResult.Nil;
            }

            ((BDouble)result).Value = q.LastCandle.Volume;
            return ExecResult.OK;
        }

        static ExecResult PRCreditLong(BV target, EvalContext extra, BV[] args, BV result)
        {
            Quote q = ToQuote(target);
            if (q.Count == 0)
            {
                return ExecResult.Nil;
            }

            ((BDouble)result).Value = q.LastCandle.CreditLong;
            return ExecResult.OK;
        }

        static ExecResult PRCreditShort(BV target, EvalContext extra, BV[] args, BV result)
        {
            Quote q = ToQuote(target);
            if (q.Count == 0)
            {
                return ExecResult.Nil;
            }

            ((BDouble)result).Value = q.LastCandle.CreditShort;
            return ExecResult.OK;
        }

        static ExecResult PRTradeAmount(BV target, EvalContext extra, BV[] args, BV result)
        {
            Quote q = ToQuote(target);
            if (q.Count == 0)
            {
                return ExecResult.Nil;
            }

            Candle c = q.LastCandle;
            ((BDouble)result).Value = c.Volume * AdjustYonhonnePrice(c.Close, extra, c);
            return ExecResult.OK;
        }

        static ExecResult PRTailTradeAmount(BV target, EvalContext extra, BV[] args, BV result)
        {
            Quote q = ToQuote(target);
            int num = ((BInt)args[0]).Value;
            // Elements are read through DirectCandleElement rather than Candle objects, and the
            // adjustment uses the variant that reads the spread the same way.
            int count = q.Count;
            if (num <= 0 || count < num)
            {
                return ExecResult.Nil;
            }

            // The output runs oldest first: with 10 candles and num 3, positions 7, 8 and 9 go to
            // indices 0, 1 and 2.
            int pos = count - num;
            BRegularArray arr = (BRegularArray)result;
            arr.Extend(num);

            for (int i = 0; i < num; i++)
            {
                int v, c;
                ExecResult res = q.DirectCandleElement(pos + i, Candle.VolumeDelegate, out v);
                if (res == ExecResult.Nil)
                {
                    return ExecResult.Nil;
                }
                res = q.DirectCandleElement(pos + i, Candle.CloseDelegate, out c);
                if (res == ExecResult.Nil)
                {
                    return ExecResult.Nil;
                }

                ((BDouble)arr[i]).Value = v * AdjustYonhonnePrice_WithDirectCandleElement(c, extra, q, pos + i);
            }

            return ExecResult.OK;
        }

        static ExecResult PRMA(BV target, EvalContext extra, BV[] args, BV result)
        {
            Quote q = ToQuote(target);
            // Simple mean of the adjusted closes of the newest num candles. Example: closes 10,
            // 20, 30 in mid mode outside a backtest give 20 for num 3.
            int num = ((BInt)args[0]).Value;
            int count = q.Count;
            if (num <= 0 || count < num)
            {
                return ExecResult.Nil;
            }

            double sum = 0;
            for (int i = 0; i < num; i++)
            {

                Candle c = q.CandleAt(count - 1 - i);
                if (c.IsNil)
                {
                    return ExecResult.Nil;
                }
                sum += AdjustYonhonnePrice(c.Close, extra, c);
            }

            ((BDouble)result).Value = sum / num;
            return ExecResult.OK;
        }

        static ExecResult PREMA(BV target, EvalContext extra, BV[] args, BV result)
        {
            Quote q = ToQuote(target);
            int num = ((BInt)args[0]).Value;
            int n = ((BInt)args[1]).Value;
            int count = q.Count;
            // Needs num + n candles. The seed is the simple mean of the num closes that end n
            // candles before the newest one; then n smoothing steps run over the newest n closes,
            // oldest first, with weight 2 / (num + 1).
            if (num <= 0 || count < num + n)
            {
                return ExecResult.Nil;
            }
            double sum = 0;
            int i;
            Candle c;
            for (i = 0; i < num; i++)
            {
                c = q.CandleAt(count - 1 - n - i);
                if (c.IsNil)
                {
                    return ExecResult.Nil;
                }
                sum += AdjustYonhonnePrice(c.Close, extra, c);
            }
            double tmp = sum / num;
            // Example: with 10 candles, num 3 and n 2, the seed averages positions 5 to 7, a is
            // 0.5, and the steps use positions 8 and 9; with n 0 the result is the simple mean of
            // the newest 3.
            double a = 2.0 / (num + 1);
            for (i = 0; i < n; i++)
            {
                c = q.CandleAt(count - n + i);
                if (c.IsNil)
                {
                    return ExecResult.Nil;
                }
                tmp = a * AdjustYonhonnePrice(c.Close, extra, c) + (1 - a) * tmp;
            }

            ((BDouble)result).Value = tmp;
            return ExecResult.OK;
        }

        static ExecResult PRWMA(BV target, EvalContext extra, BV[] args, BV result)
        {
            Quote q = ToQuote(target);
            // Linearly weighted mean: the newest close has weight num, the next num - 1, and so on
            // down to 1 for the oldest. Example: num 3 with closes 10, 20, 30 from oldest to
            // newest gives (30*3 + 20*2 + 10*1) / 6 = 140 / 6 ≈ 23.33.
            int num = ((BInt)args[0]).Value;
            int count = q.Count;
            if (num <= 0 || count < num)
            {
                return ExecResult.Nil;
            }

            double sum = 0, sumweight = 0;
            for (int i = 0; i < num; i++)
            {
                Candle c = q.CandleAt(count - 1 - i);
                if (c.IsNil)
                {
                    return ExecResult.Nil;
                }
                sum += AdjustYonhonnePrice(c.Close, extra, c) * (num - i);
                sumweight += num - i;
            }

            ((BDouble)result).Value = sum / sumweight;
            return ExecResult.OK;
        }

        /// <summary>
        /// Turns a stored integer price into the price the script sees: under backtest it is scaled
        /// by 0.1. In ask or bid mode the candle is first loaded into the context's FXCandle, which
        /// each call overwrites, and MidToAsk or MidToBid converts the mid price. Any other mode
        /// gives 0. Example: 1234 in mid mode under backtest gives 123.4.
        /// </summary>
        static double AdjustYonhonnePrice(int value, EvalContext ctx, Candle src)
        {
            double factor = ctx.UnderBacktest ? 0.1 : 1.0;
            switch (ctx.AskBidMode)
            {
                case AskBid.Mid:
                    return value * factor;
                case AskBid.Ask:
                    ctx.FXCandle.Let(src);
                    return ctx.FXCandle.MidToAsk(value) * factor;
                case AskBid.Bid:
                    ctx.FXCandle.Let(src);
                    return ctx.FXCandle.MidToBid(value) * factor;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Same adjustment for values read directly: instead of using a Candle it reads the
        /// candle's spread element and moves by half of it, halved by a right shift. Example: value
        /// 1000 and spread 5 give 1002 for ask and 998 for bid, before the backtest factor.
        /// </summary>
        static double AdjustYonhonnePrice_WithDirectCandleElement(double value, EvalContext ctx, Quote quote, int index)
        {
            double factor = ctx.UnderBacktest ? 0.1 : 1.0;
            int fx = 0;
            switch (ctx.AskBidMode)
            {
                case AskBid.Mid:
                    return value * factor;
                case AskBid.Ask:
                    quote.DirectCandleElement(index, Candle.FXSpreadDelegate, out fx);
                    return (value + (fx >> 1)) * factor;
                case AskBid.Bid:
                    quote.DirectCandleElement(index, Candle.FXSpreadDelegate, out fx);
                    return (value - (fx >> 1)) * factor;
                default:
                    return 0;
            }
        }

        static bool IsQuote(BT value)
        {
            return value == instance;
        }

        static Quote ToQuote(BV value)
        {
            return (Quote)value;
        }

        /// <summary>
        /// Binds one candle element profile to its script functions; nothing stores the instance,
        /// but its TailArray and RangeArray methods, registered as delegates, keep it and its _prof
        /// reachable.
        /// </summary>
        class Element
        {
            string _name;
            Candle.ElementProfile _prof;

            public Element(FunctionLibrary lib, string name, Candle.ElementProfile prof, BInternalExecution noArgFunction)
            {
                _name = name;
                _prof = prof;
                BT t = instance;
                BT at = BT.Double.ArrayType();
                if (noArgFunction != null)
                {
                    lib.DefineInternalFunction(_name, t, BT.Double, FunctionLibrary.noArg, noArgFunction);
                }
                lib.DefineInternalFunction(_name, t, at, FunctionLibrary.oneIntArg, TailArray);
                lib.DefineInternalFunction(_name, t, at, FunctionLibrary.twoIntArgs, RangeArray);
            }

            ExecResult TailArray(BV target, EvalContext extra, BV[] args, BV result)
            {
                Quote quote = ToQuote(target);
                int size = ((BInt)args[0]).Value;
                // One int n means the newest n values: a start n from the end with length n.
                return ElementArray(quote, extra, size, size, result);
            }

            ExecResult RangeArray(BV target, EvalContext extra, BV[] args, BV result)
            {
                Quote quote = ToQuote(target);
                int startIndex = ((BInt)args[0]).Value;
                int length = ((BInt)args[1]).Value;
                return ElementArray(quote, extra, startIndex, length, result);
            }

            private ExecResult ElementArray(Quote quotes, EvalContext extra, int start_arg, int len, BV result)
            {
                // Uses the same bounds rule as sublist. Example: with 50 candles, close(10, 3)
                // fills positions 40, 41 and 42, and close(10) fills 40 to 49. Only profiles
                // flagged for ask/bid adjustment go through
                // AdjustYonhonnePrice_WithDirectCandleElement, so only they get the spread and
                // backtest factor.
                int startpos = quotes.Count - start_arg;
                if (startpos < 0 || len <= 0 || startpos + len > quotes.Count)
                {
                    return ExecResult.Nil;
                }

                BRegularArray arr = (BRegularArray)result;
                arr.Extend(len);

                for (int i = 0; i < len; i++)
                {
                    int eval;
                    ExecResult exec = quotes.DirectCandleElement(startpos + i, _prof, out eval);
                    if (exec == ExecResult.Nil)
                    {
                        return ExecResult.Nil;
                    }

                    double adjusted = eval;
                    if (_prof._askBidAdjustmentRequired)
                    {
                        adjusted = AdjustYonhonnePrice_WithDirectCandleElement(adjusted, extra, quotes, startpos + i);
                    }

                    ((BDouble)arr[i]).Value = adjusted;
                }

                return ExecResult.OK;
            }
        }

        /// <summary>
        /// Implements each(n, f) on a Quote context: f is called n times on growing prefixes of the
        /// series, and the results are collected into an array.
        /// </summary>
        class EachFunction : Evaluators.IBSystemFunction
        {
            public Velnonex.Evaluators.BSystemFunctionArg CreateArgEvaluators(Evaluators.EvaluatorBuilder builder, Script.InvokeExpression expr)
            {
                // Checked when the call is built: exactly two arguments, a Quote context, an int
                // count, and a function taking one Quote. The result type is an array of that
                // function's return type, and anything else throws VelnonexException.
                if (expr.ArgCount == 2 && builder.Context.ContextType == instance)
                {
                    Evaluators.Evaluator[] eval = new Evaluators.Evaluator[2];
                    //n
                    eval[0] = expr[0].Apply<Evaluators.Evaluator>(builder);
                    if (eval[0].BT == BT.Int)
                    {
                        //f(Quote)
                        Evaluators.Evaluator fev = expr[1].Apply<Evaluators.Evaluator>(builder);
                        BFunctionT ft = fev.BT as BFunctionT;
                        if (ft != null && ft.ArgTypes.Length == 1 && ft.ArgTypes[0] == instance)
                        {
                            eval[1] = fev;
                            return new Evaluators.BSystemFunctionArg(ft.ReturnType.ArrayType(), eval);
                        }
                    }
                }

                throw new VelnonexException("eachはQuoteに対し(int, (Quote=>T))の形で呼び出さなければいけません");
            }

            public ExecResult Execute(EvalContext context, Evaluators.Evaluator[] evaluators, BV result)
            {
                // The context value must be a SubseqQuote. Its length is changed in place during
                // the loop and set back to len on both returns that follow.
                SubseqQuote originalQuote = (SubseqQuote)context.ContextValue;
                int len = originalQuote.Count;
                BRegularArray arr = (BRegularArray)result;
                BInt count = (BInt)evaluators[0].Eval(context);
                arr.Extend(count.Value);
                BFunction func = (BFunction)evaluators[1].Eval(context);     // ローカル関数の決定

                // Nil when more results are asked for than there are candles; the array has
                // already been extended at that point.
                if (arr.Count > originalQuote.Count)
                {
                    return ExecResult.Nil;
                }

                // The same quote object is passed to every call, so f sees each shortened length
                // through it.
                BV[] fargs = new BV[] { originalQuote };
                for (int i = 0; i < arr.Count; i++)
                {
                    // Call i sees the series ending count - 1 - i candles before the newest one,
                    // so the last call sees the whole series. Example: 100 candles and count 3
                    // give lengths 98, 99 and 100, in that order.
                    originalQuote.SetLength(len - (arr.Count - 1 - i));

                    BV temp = arr[i];
                    ExecResult exec = func.Execute(null, context, fargs, temp);
                    if (exec == ExecResult.Nil)
                    {
                        originalQuote.SetLength(len);
                        return ExecResult.Nil;
                    }
                    arr.LetAt(i, temp);
                }

                originalQuote.SetLength(len);
                return ExecResult.OK;
            }
        }
    }
}
