/*
 * Keeps one stock's intraday state: one-minute bars, the time-and-sales tick list, a bar still
 * being built for the current minute, and how many bars count as fixed. It is filled either from
 * prepared candles (ResetByQuote) or by rebuilding bars minute by minute from a tick list
 * (ResetByTimeAndSales). After that, live ticks and the periodic timer both go through
 * InternalUpdateByTime, which commits the current-minute bar once its minute has passed and pads
 * skipped minutes with zero-volume bars. Tick, time and reset updates run under lock(this), and
 * EndOfUpdate queues an IntraDay notification after the lock is released.
 */
using System;
using Velnonex.Values;

namespace Velnonex.Data{
    
    public class IntraDayTrade : StockPrimaryData, IPeriodicalDataSubscriber {
        private CurrentPriceInfo _currentPriceInfo; //何よりも最新値取得が肝心であることを考慮しstockと同じ位置に格納
        private Values.TimeAndSales _timeAndSales;
        private Values.ConcreteQuote _minutely;
        /// <summary>
        /// Count of leading bars in _minutely that are addressed by session index. A non-currency
        /// tick whose index is below it updates that bar in place; later ticks go to
        /// _lastMinuteCandle. Updates only raise it (Math.Max); Reset, ReplaceQuotes and
        /// ResetByTimeAndSales set it outright.
        /// </summary>
        private int _fixedLength;
        /// <summary>
        /// Bar for the minute in progress, or Nil when no minute is open. It is one object reused
        /// through Let and Set. InternalUpdateByTime appends new Candle(_lastMinuteCandle) to
        /// _minutely and then sets this one back to Nil.
        /// </summary>
        private Values.Candle _lastMinuteCandle;
        /// <summary>
        /// Bar width in seconds. It is also the period reported through IPeriodicalDataSubscriber,
        /// so the timer fires once per bar.
        /// </summary>
        private int _intervalSec;
        private IntraDayTradeWarnings _warningStatus;
        private bool _enableTimeAndSales;

        /// <summary>
        /// Used only by currency stocks: after each tick it takes the updated bar and the tick's
        /// spread.
        /// </summary>
        private Velnonex.Values.FXCandle _fxCandle;

        public IntraDayTrade(Stock stock)
            : base(stock) {
            _intervalSec = 60;
            Reset();
            _enableTimeAndSales = !stock.Profile.IsCurrency;

            _fxCandle = new Velnonex.Values.FXCandle();

        }
        internal void ReplaceQuotes(Values.ConcreteQuote q) {
            _minutely = q;
            _lastMinuteCandle = new Values.Candle();
            _lastMinuteCandle.Let(Values.CandleType.instance.Nil);
            // All of q is treated as fixed. The open bar is cleared, so the next time update
            // starts a new bar after q's last one.
            _fixedLength = q.Count;
        }
        internal void ReplaceTimeAndSales(Values.TimeAndSales ts) {
            _timeAndSales = ts;
        }
        internal void Reset() {
            // The same CurrentPriceInfo instance is kept and only its contents are reset. It is
            // created only on the first call, from the constructor.
            if (_currentPriceInfo == null)
                _currentPriceInfo = new CurrentPriceInfo();
            else
                _currentPriceInfo.Reset();
            _timeAndSales = new Values.TimeAndSales();
            _minutely = new Values.ConcreteQuote(Velnonex.Values.Quote.QuoteUnit.Minutely);
            // With a single date in the map, date index 0 is today until UpdateDateMapIfNecessary
            // appends days.
            _minutely.SetQuoteDateMap(new Values.QuoteDateMap(new Values.BDate[] { new Values.BDate(Values.BDate.DateTimeToInt(DateTime.Today)) })); //日付情報が必要なので仮に
            _lastMinuteCandle = new Values.Candle();
            _lastMinuteCandle.Let(Values.CandleType.instance.Nil);
            _fixedLength = 0;
        }
        public Values.TimeAndSales TimeAndSales { get { return _timeAndSales; } }
        public Values.ConcreteQuote Minutely { get { return _minutely; } }
        public int FixedLength { get { return _fixedLength; } }
        public Values.Candle LastMinuteCandle { get { return _lastMinuteCandle; } }
        public bool IsLastMinuteCandleAvailable {
            get { return !_lastMinuteCandle.IsNil; }
        }
        public CurrentPriceInfo CurrentPriceInfo { get { return _currentPriceInfo; } }
        public IntraDayTradeWarnings WarningStatus { get { return _warningStatus; } set { _warningStatus = value; } }

        //IDataSubscriber
        DataThreadToMainThread IDataSubscriber.NotifyDelegate { get { return null; } }

        //IPeriodicalDataSubscriber
        int IPeriodicalDataSubscriber.IntervalSec {
            get { return _intervalSec; }
        }
        void IPeriodicalDataSubscriber.PeriodicalProcess(DataProcessArg args) {
            UpdateByTime(args.LocalTime);
        }
        public override bool FireEventToSubscriberManager() {
            VelnonexRoot.DataSubscriberManager.ReserveExecByStock(_stock, SubscribeDataKind.IntraDay); //Tick毎なので随分と送信量が多くなりそうだが・・・
            return false;
        }
        public override void FireErrorEventToSubscriberManager(string msg) {
            VelnonexRoot.DataSubscriberManager.ReserveErrorByStock(_stock, SubscribeDataKind.IntraDay, msg);
        }

        public void AssertTickDataInitial() {
        }
        //こいつに限りスレッド内で呼ばれうる
        //初期化から必ずしも１本繰りあがっているとは限らない
        public void ResetByQuote(Quote record) {
            // An empty record leaves all state untouched. Otherwise _minutely is sized so the
            // record's last bar time has a slot, and each candle is written at the slot its own
            // time maps to. Slots the record does not cover keep their previous contents.
            if (record.Count == 0) return;

            lock (this) {
                int time = record.LastCandle.Time;
                AssureQuoteSize(time);
                for (int i = 0; i < record.Count; i++) {
                    ImportCandle(record.CandleAt(i));
                }

                // An open bar at or before the record's last bar is stale. A new one starts one
                // interval after the record's last bar, priced from the last close, or it becomes
                // Nil if that time is a close time.
                if (!_lastMinuteCandle.IsNil && _lastMinuteCandle.RawTime <= time)
                    ResetLastMinuteCandle(time + _intervalSec);

                _minutely.SetQuoteDateMap(record.DateMap);
            }
        }
        public void ResetByTimeAndSales(TimeAndSales ts, BTime end_time) { //初期化のためのスレッドから呼ばれるのみ
            lock (this) {
                ConcreteQuote q = new ConcreteQuote(Quote.QuoteUnit.Minutely);
                _timeAndSales = new TimeAndSales();
                MarketOpenTimeRange mr = MarketOpenTimeRange.GetFor(_stock);
                int time = mr.StartTimeAt(0);

                // Index of the first tick in ts not yet consumed. Each minute that finds ticks
                // advances it past that minute's range.
                int range_start = 0;
                int range_end;
                bool ts_empty = true;

                Candle c = null;

                // Example with interval 60, time 600 and ticks at 600, 630 and 670: the bar for
                // 600 takes the first two ticks and range_start becomes 2. At 660 the tick at 670
                // forms the next bar.
                while (time < end_time.AsInt()) {
                    bool b = FindTickRange(ts, time, range_start, out range_end);
                    if (b) {
                        c = CreateMinutelyCandle(ts, time, range_start, range_end);
                        range_start = range_end;
                        ts_empty = false;
                    }
                    else {
                        // No tick in this minute gives an empty bar at the previous tick's price
                        // with volume 0, or at price 0 before any tick. Bars before the first
                        // traded minute are flagged Nil; empty bars after it are not.
                        c = new Candle(q, q.Count, time, range_start == 0 ? 0 : ts.TickAt(range_start - 1).Price, 0);
                        if (ts_empty)
                            c.Flags = CandleFlags.Nil;
                    }
                    q.Add(c);
                    time += _intervalSec;

                    int zf;
                    // When the next minute lands on a section's close time and another section
                    // follows, the walk jumps to that section's start and skips the break.
                    if (mr.IsHikeTime(time, out zf) && zf < mr.SectionCount - 1) //二部以降の場合
                        time = mr.StartTimeAt(zf + 1);
                }
                _minutely = q;
                _minutely.SetQuoteDateMap(new QuoteDateMap(new BDate[] { new BDate(BDate.DateTimeToInt(DateTime.Today)) })); //日付情報が必要なので仮に
                // Every rebuilt bar counts as fixed, so later ticks for these minutes update them
                // in place.
                _fixedLength = _minutely.Count;

                // Ticks in the minute where the walk stopped become the open bar. Consumed ticks
                // were already added to the new _timeAndSales by CreateMinutelyCandle.
                if (FindTickRange(ts, time, range_start, out range_end)) {
                    _lastMinuteCandle = CreateMinutelyCandle(ts, time, range_start, range_end);
                }
                else {
                    _lastMinuteCandle.Let(CandleType.instance.Nil);
                }
            }
        }
        /// <summary>
        /// Finds the run of ticks from start_index whose times lie in [time, time+interval). The
        /// run also includes time+interval when that is a close time, so a close tick joins the
        /// section's last bar. It returns false with end = start_index when there is no tick at
        /// start_index, or that tick is before time or past the minute.
        /// </summary>
        private bool FindTickRange(TimeAndSales ts, int time, int start_index, out int end) {
            int range_end = start_index;
            end = start_index;
            TickData t = ts.TickAtOrNull(range_end);
            if (t == null || t.Time < time) {
                return false;
            }

            int next = time + _intervalSec;
            bool hike = IsHikeTime(next);
            while (t != null && (hike ? t.Time <= next : t.Time < next)) {
                range_end++;
                t = ts.TickAtOrNull(range_end);
            }
            end = range_end;
            return range_end != start_index;
        }
        /// <summary>
        /// Requires end &gt; begin. Each tick in [begin, end) is added to _timeAndSales as new
        /// TickData(t). The bar opens at the first tick's price and volume and then applies Update
        /// for each later tick.
        /// </summary>
        private Candle CreateMinutelyCandle(TimeAndSales ts, int time, int begin, int end) {
            int index = begin;
            TickData t = ts.TickAt(index++);
            _timeAndSales.Add(new TickData(t));
            Candle c = new Candle(_minutely, -1, time, t.Price, t.Volume);
            while (index < end) {
                t = ts.TickAt(index++);
                _timeAndSales.Add(new TickData(t));
                c.Update(t.Price, t.Volume);
            }
            return c;
        }
        //配信用のレコード更新
        public void UpdateBySingleTick(TickData tick) {
            lock (this) {
                ImportSingleTick(tick);
            }
            EndOfUpdate();
        }
        /// <summary>
        /// A non-positive open, high or low leaves the value that ImportSingleTick produced for the
        /// open bar.
        /// </summary>
        public void UpdateBySingleTickAndOHL(TickData tick, int open, int high, int low) {
            lock (this) {
                ImportSingleTick(tick);
                if (open > 0)
                    _lastMinuteCandle.Open = open;
                if (high > 0)
                    _lastMinuteCandle.High = high;
                if (low > 0)
                    _lastMinuteCandle.Low = low;
            }

            EndOfUpdate();
        }
        //tickは一次配列なので同期更新されるタイプの板には対応できないことに注意
        public void UpdateByTicks(TimeAndSales ts) {
            // All ticks are applied under one lock, and a single notification is queued
            // afterwards.
            lock (this) {
                for (int i = 0; i < ts.Count; i++) {
                    ImportSingleTick(ts.TickAt(i));
                }
            }
            EndOfUpdate();
        }
        private void ImportSingleTick(TickData tick) {
            int time = tick.Time;
            // Throws VelnonexException for a tick outside the sessions. A close-time tick is
            // allowed.
            CheckCorrectTime(time, true);

            // A close-time tick that starts the next minute is folded into the open bar before the
            // roll-over, because it belongs to the minute just ending. An empty bar is started at
            // time-60 for it.
            if (time >= GetNextMinute()) { //次の分の開始になったらそれ以外の場合はこの処理の必要は無い
                if (IsHikeTime(time)) { //提示中なら届いた値を格納
                    if (_lastMinuteCandle.IsNil || _lastMinuteCandle.Volume == 0)
                        _lastMinuteCandle.Set(_minutely, _minutely.Count - 1, time - 60, tick.Price, tick.Volume);
                    else
                        _lastMinuteCandle.Update(tick.Price, tick.Volume);
                }

                InternalUpdateByTime(time); //1分足繰上げ可否の判定
            }

            // A tick for the open minute, or the first tick, updates _lastMinuteCandle with volume
            // 0. It is logged only when its price differs from that bar's close. A tick for an
            // earlier minute updates the stored bar found by FindExactly.
            if (_stock.Profile.IsCurrency) { //TimeandSalesは要らない

                int minute_time = BTime.AsMinutelyInt(tick.Time);
                if (_lastMinuteCandle.IsNil || _lastMinuteCandle.RawTime == minute_time) {
                    if (_lastMinuteCandle.IsNil || _lastMinuteCandle.Close != tick.Price) { //終値と違う
                        _timeAndSales.Add(tick);
                    }

                    if (_lastMinuteCandle.IsNil)
                        _lastMinuteCandle.Set(_minutely, _minutely.Count, minute_time, tick.Price, 0);

                    Candle y = _lastMinuteCandle;
                    y.Update(tick.Price, 0);

                    _fxCandle.Let(y);
                    _fxCandle.Spread = tick.Spread;
                }
                else { //遡行して該当する時間要素のバーを探し出す
                    int index = _minutely.FindExactly(minute_time);
                    Candle y = _minutely.CandleAt(index);
                    y.Update(tick.Price, 0);

                    _fxCandle.Let(y);
                    _fxCandle.Spread = tick.Spread;
                }
            
            
            }
            else { //FX以外ならtime&sale記載
                // Every non-currency tick is logged. Below _fixedLength the bar at the tick's
                // session index is updated directly; otherwise the open bar is, and close-time
                // ticks are skipped.
                _timeAndSales.Add(tick);

                int index = MarketOpenTimeRange.GetFor(_stock).TimeToIndex(time);
                if (index < _fixedLength) {
                    Candle c = _minutely.CandleAt(index); //1分足それぞれの場所にアクセスする
                    // A Nil or volume-free bar is Set rather than Updated. This keeps a
                    // placeholder's carried-over price from becoming this bar's open, high or low.
                    if (c.IsNil || c.Volume == 0)
                        c.Set(_minutely, index, c.RawTime, tick.Price, tick.Volume);
                    else
                        c.Update(tick.Price, tick.Volume);
                }
                else { //1分足以降のバーはこの場所で生成する
                    if (!IsHikeTime(time)) {
                        if (_lastMinuteCandle.IsNil || _lastMinuteCandle.Volume == 0) {
                            _lastMinuteCandle.Set(_minutely, index, BTime.AsMinutelyInt(tick.Time), tick.Price, tick.Volume);
                        }
                        else {
                            _lastMinuteCandle.Update(tick.Price, tick.Volume); //1分足が繰り上がっていない場合は最終足に表示する
                        }
                    }
                }
            }
        }

        //時刻での更新
        public void UpdateByTime(BTime time) {
            // A time outside the sessions returns without any update or notification.
            if (!IsCorrectTime(time.AsInt(), true)) return;

            lock (this) {
                InternalUpdateByTime(time.AsInt());
            }
            EndOfUpdate();
        }

        //どうやっても1分以下の時間解像度は得られないのでsecの計算はしない
        private void InternalUpdateByTime(int time) { //1分足用の時刻更新
            // True when a stored last bar exists and is not Nil. A volume-free bar that follows a
            // Nil bar is flagged Nil too.
            bool is_empty_candle = _minutely.Count > 0 && !_minutely.LastCandle.IsNil;
            //1分経ったので　1分足作成。本日最初のrecord(_count == 0)は現在値の終値なので先行作成しない
            if (!_lastMinuteCandle.IsNil && _lastMinuteCandle.RawTime + _intervalSec <= time) {
                Candle c = new Candle(_lastMinuteCandle);
                if (_stock.Profile.IsCurrency)
                    c.Flags = CandleFlags.None;
                else //1分足の場合、前足が空足で出来高が生じていなかったら空足確定。
                    c.Flags = is_empty_candle || c.Volume > 0 ? CandleFlags.None : CandleFlags.Nil;

                _minutely.Add(c);
                _lastMinuteCandle.Let(CandleType.instance.Nil);
                is_empty_candle = !c.IsNil;
            }

            int next_minute = GetNextMinute(); //ここで、hike_timeに当たってる場合は繰り上げられない
            if (next_minute == BTime.MaxAsInt) { //繰り上げる足がない（通貨の初回tick前・最終セクション引け後）
                _fixedLength = Math.Max(_fixedLength, _minutely.Count);
                return;
            }
            UpdateDateMapIfNecessary(next_minute);
            // Example on one date: open bar at 600, time 725. Bar 600 is committed and next_minute
            // is 660. Since 660+60 <= 725, a placeholder is added at 660. next_minute becomes 720,
            // and 780 > 725 stops the loop; because 720 <= 725 a new open bar starts at 720.
            while (next_minute + _intervalSec <= time) {
                int last = _minutely.Count > 0 ? _minutely.LastCandle.Close : 0;
                Candle c = _minutely.Add(next_minute, last, 0);
                if (!is_empty_candle) c.Flags = CandleFlags.Nil;

                next_minute = GetNextMinute();
                if (next_minute == BTime.MaxAsInt) break;
                UpdateDateMapIfNecessary(next_minute);
            }
            if (_lastMinuteCandle.IsNil && next_minute <= time && !IsHikeTime(time)) { //板寄せ中には繰り上がらないようにする
                ResetLastMinuteCandle(next_minute);
            }
            _fixedLength = Math.Max(_fixedLength, _minutely.Count);
        }
        /// <summary>
        /// Writes the candle at the slot its time maps to and widens _fixedLength to cover it. A
        /// close-time candle throws, because allow_close is false.
        /// </summary>
        private void ImportCandle(Candle y) {
            CheckCorrectTime(y.RawTime, false);
            MarketOpenTimeRange range = MarketOpenTimeRange.GetFor(_stock);
            int index = range.TimeToIndex(y.RawTime);
            Values.Candle c = _minutely.CandleAt(index);
            if (c == null)
                _minutely.SetDirect(index, new Values.Candle(y));
            else
                c.Let(y);

            _fixedLength = Math.Max(_fixedLength, index + 1);
        }

        private void CheckCorrectTime(int time, bool allow_close) {
            if (!IsCorrectTime(time, allow_close)) throw new VelnonexException(String.Format("Invalid time {0}", time));
        }
        /// <summary>
        /// Currency stocks always pass. Otherwise [evening open, evening close) is valid, and
        /// evening close is valid only with allow_close; the zenba and goba windows follow the same
        /// rule. Because the first test rejects anything before evening open, the zenba and goba
        /// windows are reachable only for times after evening close.
        /// </summary>
        private bool IsCorrectTime(int time, bool allow_close) {
            bool is_in_time;
            StockExchange mkt = this.Stock.Market;

            if (_stock.Profile.IsCurrency) return true; //FXでは厳密な時間帯チェックは行わない
            int zen_open = MarketUtil.GetZenbaOpenTime(mkt).AsInt();
            int zen_close = MarketUtil.GetZenbaCloseTime(mkt).AsInt();
            int goba_open = MarketUtil.GetGobaOpenTime(mkt).AsInt();
            int goba_close = MarketUtil.GetGobaCloseTime(mkt).AsInt();

            //夜間取引
            int evening_open = MarketUtil.GetEveningOpenTime(mkt).AsInt();
            int evening_close = MarketUtil.GetEveningCloseTime(mkt).AsInt();

            bool contain_dmy_evening = true;
            if (time < evening_open) {
                is_in_time = false;
            }
            else if (contain_dmy_evening && time < evening_close) {
                return true;
            }
            else if (contain_dmy_evening == true && time == evening_close) { //最終値
                return allow_close;
            }
            else if (time < zen_open) {
                is_in_time = false;
            }
            else if (time < zen_close) {
                is_in_time = true;
            }
            else if (time == zen_close) {
                is_in_time = allow_close;
            }
            else if (time < goba_open) {
                is_in_time = false;
            }
            else if (time < goba_close) {
                is_in_time = true;
            }
            else if (time == goba_close) {
                is_in_time = allow_close;
            }
            else {
                is_in_time = false;
            }
            return is_in_time;
        }

        private void UpdateDateMapIfNecessary(int raw_time) {
            int new_index = new BTime(raw_time).DateIndex;
            // Example: with one date in the map (Length 1), a time whose DateIndex is 1 appends
            // the last date plus one calendar day. Indexes two or more past the end are not
            // filled.
            if (new_index == _minutely.DateMap.Length) {

                DateTime last_date = BDate.ToDateTime(_minutely.DateMap.LastDate.AsInt());
                BDate dt = new BDate(BDate.DateTimeToInt(last_date.AddDays(1)));
                _minutely.DateMap.AddDate(dt);
            }
            if (new_index != _minutely.DateMap.Length - 1) {
                System.Diagnostics.Debugger.Break(); //デバッグ時にだけsomehowで不整合が起きる
            }
        }

        private void AssureQuoteSize(int time) {
            CheckCorrectTime(time, true);
            // Throws for an out-of-session time. Otherwise it sizes the quote to index+1 so that
            // index is a valid slot.
            _minutely.SetSize(MarketOpenTimeRange.GetFor(_stock).TimeToIndex(time) + 1);
        }
        /// <summary>
        /// Order of choice: a close time gives Nil; existing bars give a new bar at their last
        /// close; with no bars, CurrentPriceInfo.LastClose places the bar at its session index;
        /// with neither, the result is Nil.
        /// </summary>
        private void ResetLastMinuteCandle(int time) {
            if (IsHikeTime(time)) {
                _lastMinuteCandle.Let(CandleType.instance.Nil);
            }
            else if (_minutely.Count > 0) {
                _lastMinuteCandle.Set(_minutely, _minutely.Count, time, _minutely.LastCandle.Close, 0);
            }
            else if (!_currentPriceInfo.LastClose.IsEmpty) {
                //初日は発生
                _lastMinuteCandle.Set(_minutely, MarketOpenTimeRange.GetFor(_stock).TimeToIndex(time), time, _currentPriceInfo.LastClose.Value, 0);
            }
            else {
                _lastMinuteCandle.Let(CandleType.instance.Nil);
            }
        }

        private void EndOfUpdate() {
            // Callers invoke this after leaving the lock.
            VelnonexRoot.DataSubscriberManager.ReserveExecByStock(this.Stock, SubscribeDataKind.IntraDay);
        }

        private int GetNextMinute() {
            // Returns the date index shifted left 20 bits plus the time, rolling past 86400 into
            // the next date. Example: date 1, next 30 gives 1048606. It returns MaxAsInt before
            // any bar exists.
            if (_stock.Profile.IsCurrency) {
                if (this._lastMinuteCandle.IsNil && _minutely.Count == 0)
                    return BTime.MaxAsInt;
                Values.Candle t = this._lastMinuteCandle.IsNil ? _minutely.LastCandle : _lastMinuteCandle;
                int next = t.Time + _intervalSec;
                int date = t.DateIndex;
                if (next >= 86400) {
                    next -= 86400;
                    date++;
                }
                return  (date << 20) + next;
            }

            if (!_lastMinuteCandle.IsNil)
                return _lastMinuteCandle.Time + _intervalSec;
            else {
                MarketOpenTimeRange r = MarketOpenTimeRange.GetFor(_stock);
                if (_minutely.Count == 0)
                    return r.StartTimeAt(0);

                // The candidate minute is moved to the next section's start when it falls in a
                // break. It is MaxAsInt once it reaches the last section's end; EndTimeAt is
                // exclusive here.
                int t = _minutely.LastCandle.Time + _intervalSec;
                int date = (int)_minutely.LastCandle.DateIndexPart;
                for (int z = 0; z < r.SectionCount; z++) {
                    if (t < r.StartTimeAt(z))
                        return r.StartTimeAt(z) | date;
                    else if (t < r.EndTimeAt(z))
                        return t | date;
                }
                return BTime.MaxAsInt;
            }

        }
        private bool IsHikeTime(int time) {
            if (_stock.Profile.IsCurrency) 
                return false;
            StockExchange mkt = this.Stock.Market;
            // Only exact equality with one of the three close times counts; currency stocks never
            // have one.
            return time == MarketUtil.GetZenbaCloseTime(mkt).AsInt() ||
                    time == MarketUtil.GetGobaCloseTime(mkt).AsInt() ||
                    time == MarketUtil.GetEveningCloseTime(mkt).AsInt();
        }
        private int ModifyMinuteEndTimeForTS(int time) {
            // A close time is moved one unit later; every other time is returned unchanged.
            if (IsHikeTime(time))
                return time + 1;
            else
                return time;
        }

        


    }
}
