/*
 * Evaluates a body on another stock's quote, aligned with the current chart's quote, and rescales
 * the result onto the current stock's price level. Both the price ratio and the index offset are
 * taken from the candles at or after a comparing time. They are fixed on the first Eval that can
 * compute them and then reused.
 */
namespace Velnonex.Chart {
	using System;
	using Poderosa;
	using Poderosa.Preferences;
	using Poderosa.UI;
	using Poderosa.Util.Drawing;
	using Velnonex.Data;
	using Velnonex.Values;
	using Velnonex.Evaluators;
	using Velnonex.Drawing;

	using Brarevan.ORT;

    public class ReferencingStockEvaluator : IEvaluator {
        /// <summary>
        /// Gives the target quote's last close, or Nil when that quote has no last candle.
        /// </summary>
        public static BInternalExecution CloseDelegate = new BInternalExecution(delegate(BV target, EvalContext extra, BV[] args, BV result) {
            Candle last = ((Quote)target).LastCandle;
            if (last.IsNil)
                return ExecResult.Nil;
            ((BDouble)result).Value = last.Close;
            return ExecResult.OK;
        });

        protected Stock _stock;
        protected Quote _referenceQuote;
        protected int _comparingDateTime;
        protected double _conversionValue;
        protected int _dataIndexDiff;	//Some case, length of the number of Candle is different by session. This value holds this difference.
        protected bool _conversionValueFixed;
        protected BDouble _resultValue;
        protected SubseqQuote _evalContextQuote;
        protected Velnonex.Values.EvalContext _evalContext;

        protected BInternalExecution _body;

        public ReferencingStockEvaluator(Stock stock, Quote quote, int comparingDateTime, BInternalExecution body) {
            _stock = stock;
            _referenceQuote = quote;
            _comparingDateTime = comparingDateTime;
            _resultValue = new BDouble(0);
            _evalContext = new Velnonex.Values.EvalContext();
            _evalContextQuote = new SubseqQuote(null, 0, 0);
            _body = body;
        }

        public BT BT {
            get {
                return Velnonex.Values.BT.Double;
            }
        }

        /// <summary>
        /// A FindNearestFuture result of -1 falls back to the last candle. The method gives up when
        /// either quote is empty. For example, current close 2000 at index 120 and reference close
        /// 500 at index 100 give a ratio of 4.0 and an index difference of 20.
        /// </summary>
        private void FixConversionValue(EvalContext context) {
            Quote cur = (context.ContextValue as SubseqQuote).BaseQuote;
            int cur_tail = cur.FindNearestFuture(_comparingDateTime);
            int tail = _referenceQuote.FindNearestFuture(_comparingDateTime);
            if (cur_tail == -1)
                cur_tail = cur.Count - 1;
            if (tail == -1)
                tail = _referenceQuote.Count - 1;
            if (cur_tail < 0 || tail < 0)
                return;

            _conversionValue = (double)cur.CandleAt(cur_tail).Close / (double)_referenceQuote.CandleAt(tail).Close;
            _dataIndexDiff = cur_tail - tail;
            _conversionValueFixed = true;
        }

        public BV Eval(EvalContext context) {
            // Evaluating a stock against itself yields Nil.
            if (_stock == context.CurrentStock.Stock)
                return BT.Nil;

            if (!_conversionValueFixed) {
                FixConversionValue(context);
                if (!_conversionValueFixed)
                    return BT.Nil;
            }

            int dataIndex = GetDataIndexInReference(context);//context target が Quote の場合のみ。cast操作をしている点に注意
            if (dataIndex == -1)
                return BT.Nil;

            // The body sees only reference candles 0 through dataIndex. The same subsequence,
            // context and result object are reused on every call, so a returned value is
            // overwritten by the next Eval.
            _evalContextQuote.Set(_referenceQuote, 0, dataIndex + 1);
            _evalContext.ContextValue = _evalContextQuote;
            ExecResult res = _body(_evalContextQuote, _evalContext, BV.EmptyArray, _resultValue);
            if (res == ExecResult.Nil)
                return BT.Nil;
            else {
                // Continuing the example, a reference value of 510 becomes 2040 on the current
                // stock's scale.
                _resultValue.Value = _resultValue.Value * _conversionValue;
                return _resultValue;
            }
        }

        /// <summary>
        /// Maps the current quote's last candle index into the reference quote. For example, index
        /// 130 with a difference of 20 gives 110. Indices outside the reference quote give -1.
        /// </summary>
        private int GetDataIndexInReference(EvalContext extra) {
            Quote quote = extra.ContextValue as Quote;

            if (quote.LastCandle == null || quote.LastCandle.IsNil)
                return -1;
            int dataIndex = quote.LastCandle.Index - _dataIndexDiff;

            if (dataIndex < 0 || dataIndex >= _referenceQuote.Count)
                return -1;
            return dataIndex;
        }
    }
}
