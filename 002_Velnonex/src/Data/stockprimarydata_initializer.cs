/*
 * Initializers that finish loading a StockPrimaryData. The abstract base keeps the target and
 * exposes its stock; on failure it sets the target's error status and fires its event.
 * IntraDayTradeInitTick is primed by Initialize with the expected tick count and collects numbered
 * ticks through AddTick. When complete, it either rebuilds an IntraDayTrade's minute bars from
 * those ticks or installs a supplied quote, then registers the trade for periodic time updates.
 */
using System;
using Poderosa;
using Velnonex.Values;

namespace Velnonex.Data {
    
    public abstract class StockPrimaryDataInitializer : IStockPrimaryDataInitializer, IAdaptable {
        private StockPrimaryData _target;
        public StockPrimaryDataInitializer(StockPrimaryData target) {
            _target = target;
        }
        public Stock Stock {
            get {
                return _target.Stock;
            }
        }
        public abstract bool IsCompleted {
            get;
        }
        public abstract void CompleteInitialization();
        public virtual void FailLoading(Exception ex) {
            _target.DataChangeTag.SetErrorStatus(ex.Message);
            _target.FireEventToSubscriberManager();
        }
        public IAdaptable GetAdapter(Type adapter) {
            return BUtil.DefaultGetAdapter(this, adapter);
        }
    }

    //新しく初期化された大量のtickを保持し、既存データ分とマージして適切に配信する
    public class IntraDayTradeInitTick : StockPrimaryDataInitializer {
        private IntraDayTrade _intraDayTrade;
        private IntraDayTradeInitMode _initMode;
        /// <summary>
        /// Expected number of initial ticks. Ticks numbered from this value onward go to
        /// _extraTimeAndSales.
        /// </summary>
        private int _initialTickIndex;
        /// <summary>
        /// Next index expected in the initial range, which equals the number of initial ticks
        /// collected so far.
        /// </summary>
        private int _firstEmptyIndex;
        private Values.TimeAndSales _timeAndSales;
        private Values.TimeAndSales _extraTimeAndSales;
        private bool _completedAndDisposed;

        public IntraDayTradeInitTick(IntraDayTrade dt) : base(dt) {
            _intraDayTrade = dt;
        }

        public IntraDayTrade IntraDayTrade {
            get { return _intraDayTrade; }
        }
        /// <summary>
        /// Must run before AddTick, IsCompleted or ReceivedCount, because it creates both tick
        /// lists.
        /// </summary>
        public void Initialize(IntraDayTradeInitMode mode, int tickCount) {
            _initMode = mode;
            _initialTickIndex = tickCount;
            _timeAndSales = new TimeAndSales();
            _extraTimeAndSales = new TimeAndSales();
            _firstEmptyIndex = 0;
            _completedAndDisposed = false;
        }

        public void AddTick(int index, int time, int price, int volume) {
            AddTick(index, time, price, volume, 0);
        }
        /// <summary>
        /// Each list takes indices strictly in order. Example with tickCount 3: indices 0, 3, 1, 2,
        /// 4 all succeed, while a repeated 1, or 5 before 4, throws.
        /// </summary>
        public void AddTick(int index, int time, int price, int volume, double vwap) {
            if (index == _firstEmptyIndex) {
                _timeAndSales.Add(time, price, volume, Values.TickItaRelation.Unknown);
                _firstEmptyIndex++;
            }
            else if (index == _initialTickIndex + _extraTimeAndSales.Count) {
                _extraTimeAndSales.Add(time, price, volume, Values.TickItaRelation.Unknown);
            }
            else {
                throw new VelnonexException(String.Format("Unexpected tick index {0}, collected={1}", index, _firstEmptyIndex));
            }
        }
        public override bool IsCompleted {
            get {
                if (_completedAndDisposed) return true;

                return _firstEmptyIndex == _initialTickIndex;
            }
        }
        /// <summary>
        /// Extra ticks are appended after the initial ones. The field is then cleared and the flag
        /// keeps IsCompleted true.
        /// </summary>
        internal TimeAndSales CompleteAndDispose() {
            for (int i = 0; i < _extraTimeAndSales.Count; i++) { //致命的に連続tickが切れた場合、何秒かのtimeandsalesが記録されずにtimeoutしてしまうので、
                _timeAndSales.Add(_extraTimeAndSales.TickAt(i)); //finalizeはここにしてしまう
            }

            TimeAndSales s = _timeAndSales; _timeAndSales = null;
            _completedAndDisposed = true;
            return s;
        }
        public override void CompleteInitialization() {
            TimeAndSales s = CompleteAndDispose();

            int final_time;
            if (s.Count == 0)
                final_time = MarketOpenTimeRange.GetFor(_intraDayTrade.Stock).StartTimeAt(0);
            else {
                final_time = s.LastTick.Time;

                // Example: 33005 becomes 33000.
                final_time -= final_time % 60; //time &sales入る場所はわかっているので、分の単位で整数に落して取引中の時刻だったらせめてそこ まで足を落す。以下のif処理で引いた分は足しておくこと

                //あまりに過去のtime&salesはここで止める
                int now_time = VelnonexRoot.TimeManager.Current.AsMinutelyInt();

                // For derivative profiles, once now_time reaches 57600 the comparison uses
                // now_time less 43200, capped at the evening close. Otherwise final_time is raised
                // to the current minute, capped at the goba close.
                if (_intraDayTrade.Stock.Profile is Velnonex.Data.DerivativeStockProfile && now_time >= 57600)
                {
                    now_time -= 43200; //ちょっととばして
                    if (final_time < now_time) {
                        final_time = now_time;
                        final_time = Math.Min(final_time, MarketUtil.GetEveningCloseTime(_intraDayTrade.Stock.Market).AsInt()); //夜間終了時刻までで
                    }
                }
                else
                if (final_time < now_time) {
                    final_time = now_time;
                    final_time = Math.Min(final_time, MarketUtil.GetGobaCloseTime(_intraDayTrade.Stock.Market).AsInt()); //現物市場の終了時刻までで
                }
            }

            // Bars are rebuilt before the trade is registered for periodic updates.
            _intraDayTrade.ResetByTimeAndSales(s, new BTime(final_time));


            VelnonexRoot.DataSubscriberManager.AddPeriodicalSubscriber(_intraDayTrade);
        }

        public void CompleteInitializationByQuote(ConcreteQuote quote, Candle lastMinute) {
            _intraDayTrade.ReplaceQuotes(quote);
            // ReplaceQuotes has already set the open bar to Nil. A real lastMinute is copied into
            // it with Let.
            if (lastMinute == null || lastMinute.IsNil)
                _intraDayTrade.LastMinuteCandle.Flags = CandleFlags.Nil;
            else
                _intraDayTrade.LastMinuteCandle.Let(lastMinute);

            _intraDayTrade.ReplaceTimeAndSales(new TimeAndSales());

            VelnonexRoot.DataSubscriberManager.AddPeriodicalSubscriber(_intraDayTrade);
        }

        public int ReceivedCount {
            get {
                return _timeAndSales.Count;
            }
        }
    }
}
