/*
 * Runs a screening query over every stock the inherited enumeration yields. For each stock it
 * evaluates the query's filter and columns against daily quotes cut off at the query's origin
 * date, and it adds each stock that passes to a fresh ScreeningResult. Stocks that are filtered
 * out, lack data or throw are kept in the inherited lists, and AfterExecute hands those lists to
 * the result, sorts it and writes rank numbers. ExecuteMain makes sure the plugin's shared daily
 * data cache is built before any stock asks it for quotes.
 */
using System;
using Poderosa.Commands;

namespace Velnonex.Screening {
    /// <summary>
    /// ScreeningQueryの実体を取得し、結果集合を作ります
    /// </summary>
    public class ScreeningExecutor :ScreeningExecutorBase {
        /// <summary>
        /// Supplies the origin date, filter, columns, sort order and the main and rank column
        /// indices used throughout a run.
        /// </summary>
        private ScreeningQuery _query;
        /// <summary>
        /// Stays null until ExecuteMain runs, and each run replaces it with a new result.
        /// </summary>
        private ScreeningResult _result;

        public ScreeningExecutor(ScreeningQuery query) {
            _query = query;
        }

        public ScreeningQuery Query {
            get {
                return _query;
            }
        }

        public ScreeningResult Result {
            get {
                return _result;
            }
        }

        /// <summary>
        /// Runs after the stock loop. It must sort before writing ranks, or the rank numbers would
        /// follow insertion order instead of the sorted order.
        /// </summary>
        private void AfterExecute() {
            _result.SetExcludedStocks(_insufficientDataStocks, _filteredStocks, _errorStocks);
            _result.Sort();
            int ri = _query.RankColumnIndex;
            // A rank column index of -1 means the query has no rank column.
            if (ri != -1) {
                for (int i = 0; i < _result.Count; i++) {
                    // Whatever sits in the rank slot is overwritten with the 1-based position, so
                    // the third item after sorting gets BInt 3.
                    _result[i].Results[ri] = new Velnonex.Values.BInt(i + 1);
                }
            }
        }

        /// <summary>
        /// Refuses to run when the latest trade date the loader reports is earlier than the origin
        /// date, because no stock could have a candle on that date.
        /// </summary>
        protected override void ExecuteMain() {
            if (VelnonexRoot.DateBasedQuoteProvider.GetDataLoader().GuessLatestTradeDate < _query.OriginDate)
                throw new VelnonexException("基準日の株価データがありません");

            _result = new ScreeningResult(_query);
            //キャッシュ機構の初期化を済ませておく
            if (!ScreeningPlugin.Instance.DailyDataCache.CheckUpdated()) {
                // The cache is rebuilt only when CheckUpdated reports it stale, and this happens
                // before the loop so each Request in ExecuteBrand reads an up-to-date base.
                ScreeningPlugin.Instance.DailyDataCache.BuildQuoteBase(_progressNotifier);
            }

            if (_progressNotifier != null)
                _progressNotifier.InitProgress("実行しています", GetTargetStockCount());
            // Zero-based position passed to OnProgress, against a total of GetTargetStockCount.
            int no = 0;
            foreach (Velnonex.Data.AbstractStockProfile prof in GetStockEnumerable()) {
                try {
                    ExecuteBrandResult res = ExecuteBrand(prof);
                    // Stop ends the loop early, but AfterExecute still sorts and ranks whatever
                    // was collected.
                    if (res == ExecuteBrandResult.Stop) {
                        break;
                    }
                    else if (res == ExecuteBrandResult.Filtered) {
                        _filteredStocks.Add(prof);
                    }
                    else if (res == ExecuteBrandResult.InsufficientData) {
                        _insufficientDataStocks.Add(prof);
                    }

                    if (_progressNotifier != null) {
                        _progressNotifier.OnProgress(no);
                    }
                }
                catch (Exception) {
                    // Any exception from one stock puts it in the error list and the loop moves on
                    // to the next stock.
                    _errorStocks.Add(prof);
                }
                // Counted even after an exception, so the position keeps matching the enumeration.
                no++;
            }
            AfterExecute();
        }

        /// <summary>
        /// Ignored stocks (not a BasicStockProfile, obsolete, statically excluded, or nil in the
        /// main column) are recorded nowhere, unlike Filtered and InsufficientData.
        /// </summary>
        private ExecuteBrandResult ExecuteBrand(Velnonex.Data.AbstractStockProfile prof_) {
            Velnonex.Data.BasicStockProfile prof = prof_ as Velnonex.Data.BasicStockProfile;
            if (prof == null || (prof.Primary.StockFlags & Velnonex.Data.StockFlags.Obsolete) != 0) {
                return ExecuteBrandResult.Ignored;
            }
            int basedate = _query.OriginDate;
            if (ExcludesByStaticFilter(prof, _query))
                return ExecuteBrandResult.Ignored;

            Velnonex.Values.Quote quote = ScreeningPlugin.Instance.DailyDataCache.Request(prof);
            // The quote must reach at least the base date, otherwise the stock counts as lacking
            // data.
            if (quote == null || quote.Count == 0 || quote.LastCandle.RawTime < basedate) {
                return ExecuteBrandResult.InsufficientData;
            }

            Velnonex.Values.BV[] result = null;
            bool retry;
            // Whenever the filter or a column yields nil and the cache can extend this stock's
            // history, quote is replaced and the whole evaluation starts again with the longer
            // data.
            do {
                retry = false;
                Velnonex.Values.EvalContext ctx;
                // When the last candle falls after the base date, the quote is cut at the
                // base-date candle so later data is invisible, e.g. base date at index 99 gives
                // SubseqQuote(quote, 0, 100).
                if (quote.LastCandle.RawTime == basedate) {
                    ctx = new Velnonex.Values.EvalContext(new Velnonex.Values.SubseqQuote(quote, 0, quote.Count));
                }
                else {
                    // Needs an exact date match, so a missing base-date candle means insufficient
                    // data even when nearby days exist.
                    int indexLast = quote.FindExactly(basedate);
                    if (indexLast < 0) { //データがない
                        return ExecuteBrandResult.InsufficientData;
                    }
                    ctx = new Velnonex.Values.EvalContext(new Velnonex.Values.SubseqQuote(quote, 0, indexLast + 1));
                }
                ctx.CurrentStock = new Velnonex.Values.StockRef(prof.Primary);
                ctx.UnderBacktest = true; //控えめに

                // 抽出条件による実行
                if (_query.FilterEvaluator != null) {
                    Velnonex.Values.BV filtervalue = _query.FilterEvaluator.Eval(ctx);
                    if (filtervalue.IsNil) {
                        if (ScreeningPlugin.Instance.DailyDataCache.ExtendDataIfPossible(prof, ref quote)) {
                            retry = true;
                            // continue jumps to the while test, and retry is true, so the loop
                            // starts again.
                            continue;
                        }
                        else {
                            return ExecuteBrandResult.Filtered; //データ不足なので除外する
                        }
                    }
                    else if (!((Velnonex.Values.BBoolean)filtervalue).Value) {
                        return ExecuteBrandResult.Filtered;
                    }
                }

                // 各列で評価
                result = new Velnonex.Values.BV[_query.Columns.Length];
                // Special columns get no evaluation here and their slots stay null.
                for (int i = 0; i < result.Length; i++) {
                    Velnonex.Values.BV v = null;
                    ScreeningQuery.Column c = _query.Columns[i];
                    if (c.specialColumn == ScreeningQuery.SpecialColumn.None) {
                        Velnonex.Values.BV.Let(ref v, c.evaluator.Eval(ctx));
                        if (v.IsNil) {
                            if (ScreeningPlugin.Instance.DailyDataCache.ExtendDataIfPossible(prof, ref quote)) {
                                retry = true;
                                // break leaves only the column loop; the do-while then repeats
                                // because retry is set.
                                break;
                            }
                            else if (_query.MainColumnIndex == i) { //ランクに使う列だけは...
                                return ExecuteBrandResult.Ignored;
                            }
                        }
                        result[i] = v;
                    }
                }
            } while (retry);
            //結果を生成
            _result.AddResult(new ScreeningResultItem(prof, result));
            return ExecuteBrandResult.Succeeded;
        }

    }
}
