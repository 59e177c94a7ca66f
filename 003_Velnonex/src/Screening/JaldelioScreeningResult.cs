/*
 * Screens every stock in the global collection over a set of chosen dates: stocks whose trade
 * amount over their last five daily candles reaches a threshold get a tag counting on how many of
 * those dates the price rose, fell or stayed level. Run fills the daily cache if needed, walks the
 * stocks, keeps tags through GetTradeAmount and FillTag, then sorts them. The constructor converts
 * the dates first, and callers read the results afterwards through StockTagCount, GetStockTagAt
 * and TargetDates.
 */
using Velnonex.Forms;
using Velnonex.Values;
using System;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;
using Velnonex.Data;

namespace Velnonex.Screening
{
    internal class JaldelioScreeningResult : IScreeningProgressNotifier
    {
        /// <summary>
        /// One screened stock. For every kept tag, upCount + downCount + sameCount equals the
        /// number of target dates, because FillTag bumps exactly one counter per date.
        /// </summary>
        public class StockTag
        {
            public AbstractStockProfile stock;
            public int upCount;
            public int downCount;
            public int sameCount;
        }

        /// <summary>
        /// Target dates as BDate integers, the form FindExactly searches for; set once in the
        /// constructor.
        /// </summary>
        private List<int> _targetDates;
        private List<JaldelioScreeningResult.StockTag> _data;
        private JaldelioScreeningMethod _method;
        private long _tradeAmountFilter;
        /// <summary>
        /// Stocks that passed the trade amount filter but lacked a candle on a target date or the
        /// candle before it.
        /// </summary>
        private int _dataNotFoundStockCount;
        private bool _sortByUpCount;

        public JaldelioScreeningResult(long tradeAmountFilter, List<DateTime> dates, JaldelioScreeningMethod method, bool sort_by_upcount)
        {
            _tradeAmountFilter = tradeAmountFilter;
            _targetDates = new List<int>();
            _sortByUpCount = sort_by_upcount;
            _method = method;
            foreach (DateTime d in dates)
            {
                _targetDates.Add(BDate.DateTimeToInt(d));
            }
            _data = new List<JaldelioScreeningResult.StockTag>();
        }

        public JaldelioScreeningResult.StockTag GetStockTagAt(int index)
        {
            return _data[index];
        }

        public int StockTagCount
        {
            get
            {
                return _data.Count;
            }
        }

        public List<int> TargetDates
        {
            get
            {
                return _targetDates;
            }
        }

        public int DataNotFoundStockCount
        {
            get
            {
                return _dataNotFoundStockCount;
            }
        }

        /// <summary>
        /// The cache is rebuilt before any Request, with this object as the notifier whose
        /// callbacks do nothing. Calling Run again appends another set of tags to _data and adds to
        /// the not-found count.
        /// </summary>
        public void Run()
        {
            if (ScreeningPlugin.Instance.DailyDataCache.CheckUpdated() == false)
            {
                ScreeningPlugin.Instance.DailyDataCache.BuildQuoteBase(this);
            }
            foreach (AbstractStockProfile s in VelnonexRoot.GlobalStockCollection)
            {

                Quote q = ScreeningPlugin.Instance.DailyDataCache.Request(s);
                double trade_amount = GetTradeAmount(q);
                if (trade_amount >= (double)_tradeAmountFilter)
                {
                    JaldelioScreeningResult.StockTag tag = new JaldelioScreeningResult.StockTag();
                    tag.stock = s;
                    // A tag that fails FillTag is dropped, so its partial counts never reach
                    // _data.
                    if (this.FillTag(tag, q))
                    {
                        _data.Add(tag);
                    }
                    else
                    {
                        _dataNotFoundStockCount++;
                    }
                }
            }
            // Both branches sort ascending by a ratio over the dates that were not level; a stock
            // level on every date divides by nothing and scores 0.0, so it sorts first.
            if (_sortByUpCount)
            {
                // With the flag set the key is downCount / (dates minus sameCount), e.g. 10 dates,
                // 2 level and 5 down gives 5 / 8 = 0.625.
                _data.Sort(delegate(StockTag t1, StockTag t2)
                {
                    int nov1 = (_targetDates.Count - t1.sameCount);
                    int nov2 = (_targetDates.Count - t2.sameCount);
                    double v1 = nov1 == 0 ? 0.0 : ((double)t1.downCount / (double)nov1);
                    double v2 = nov2 == 0 ? 0.0 : ((double)t2.downCount / (double)nov2);
                    return v1.CompareTo(v2);
                });
            }
            else
            {
                // Without the flag the key is upCount / (dates minus sameCount), e.g. 5 up of 8
                // non-level dates gives 0.625.
                _data.Sort(delegate(StockTag t1, StockTag t2)
                {
                    int nov1 = (_targetDates.Count - t1.sameCount);
                    int nov2 = (_targetDates.Count - t2.sameCount);
                    double v1 = nov1 == 0 ? 0.0 : ((double)t1.upCount / (double)nov1);
                    double v2 = nov2 == 0 ? 0.0 : ((double)t2.upCount / (double)nov2);
                    return v1.CompareTo(v2);
                });
            }
        }

        /// <summary>
        /// Sums Close * Volume over the five most recent candles; five candles each closing at 100
        /// with volume 1000 give 500,000, which passes a filter of 500,000 because Run compares
        /// with &gt;=.
        /// </summary>
        private double GetTradeAmount(Quote q)
        {
            const int DayCount = 5;
            // No data or fewer than 5 candles returns -1, so the stock fails any filter of zero or more.
            if (q == null || q.Count < DayCount)
            {
                return (double)-1;
            }
            double sum = 0;
            for (int i = q.Count - DayCount; i < q.Count; i++)
            {
                Candle c = q.CandleAt(i);
                sum += (double)c.Close * c.Volume;
            }
            return sum;
        }

        private bool FillTag(JaldelioScreeningResult.StockTag tag, Quote q)
        {
            for (int i = 0; i < _targetDates.Count; i++)
            {
                int targetDate = _targetDates[i];
                int idx = q.FindExactly(targetDate);
                // Index 0 is rejected as well because the candle before it is read below for
                // either method.
                if (idx == -1 || idx == 0)
                {
                    return false;
                }
                Candle current = q.CandleAt(idx);
                Candle prev = q.CandleAt(idx - 1);
                int diff;
                // CloseAfterClose compares with the previous candle's close; any other method
                // compares the day's close with its own open.
                if (_method == JaldelioScreeningMethod.CloseAfterClose)
                {
                    diff = current.Close - prev.Close;
                }
                else
                {
                    diff = current.Close - current.Open;
                }
                if (diff > 0)
                {
                    tag.upCount++;
                }
                else if (diff < 0)
                {
                    tag.downCount++;
                }
                else
                {
                    tag.sameCount++;
                }
            }
            return true;
        }

        /// <summary>
        /// Joins the dates with commas and no trailing separator; an empty list gives an empty
        /// string.
        /// </summary>
        public string FormatDateList()
        {
            StringBuilder sb = new StringBuilder();
            foreach (int date in _targetDates)
            {
                if (sb.Length > 0) sb.Append(',');
                sb.Append(date.ToString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// All notifier callbacks are empty, so the cache build in Run reports nothing.
        /// </summary>
        void IScreeningProgressNotifier.InitProgress(string comment, int limit_count)
        {
        }

        void IScreeningProgressNotifier.OnProgress(int count)
        {
        }

        void IScreeningProgressNotifier.OnComplete()
        {
        }

        void IScreeningProgressNotifier.OnFail(string message)
        {
        }

        void IScreeningProgressNotifier.OnAbort()
        {
        }
    }
}
