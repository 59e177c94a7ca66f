/*
 * Collects monthly records pushed by a quote loader and builds the finished monthly quote for a
 * MonthlyBasedQuoteSet. The loader calls InitializeStream first, AddRecord per record, and
 * Complete last, which runs CompleteInitialization, or it calls FailLoading on error. Normally the
 * result or the error message goes through the global monthly provider. In direct mode, chosen
 * before loading, the quote is stored straight into the set and the exception is rethrown.
 */
using System;
using System.Collections.Generic;
using Velnonex.Values;
using Velnonex.Data.DataProvider;
using Poderosa;

namespace Velnonex.Data {
	public class AsyncMonthlyLoadProvider : StockPrimaryDataInitializer, IStaticQuoteWriteStream, IAdaptable {
		/// <summary>
		/// Replaced by a reversed copy when records arrive newest first, so read Result only after
		/// completion.
		/// </summary>
		private ConcreteQuote _monthly;
		private MonthlyBasedQuoteSet _target;

		private Stock _stock;
		private QuoteDateMap _dateMap;
		private bool _reverse;
		private bool _volumeAvailable;
		private bool _completed;
		private bool _directMode;
		private SplitReflection _splitReflected;

		public AsyncMonthlyLoadProvider(MonthlyBasedQuoteSet target) : base(target) {
			_stock = target.Stock;
			_target = target;
			_monthly = new ConcreteQuote(Quote.QuoteUnit.Monthly, 1);
		}

		public ConcreteQuote Result {
			get {
				return _monthly;
			}
		}
		public override bool IsCompleted {
			get {
				return _completed;
			}
		}
		public SplitReflection SplitReflected {
			get {
				return _splitReflected;
			}
		}

		/// <summary>
		/// Call before loading, chained on the constructor, since completion and failure check the
		/// flag when they happen.
		/// </summary>
		public AsyncMonthlyLoadProvider SetDirectMode() {
			_directMode = true;
			return this;
		}

		/// <summary>
		/// Stores the options for CompleteInitialization and presizes the quote to record_count.
		/// </summary>
		public void InitializeStream(int record_count, bool reverse, bool volumeAvailable, SplitReflection split) {
			_reverse = reverse;
			_splitReflected = split;
			_volumeAvailable = volumeAvailable;
			_monthly.SetCapacity(record_count);
		}

		public void AddRecord(int date, int open, int high, int low, int close, int volume, int creditlong, int creditshort) {
			_monthly.Add(date, open, high, low, close, volume, creditlong, creditshort);
		}

		void IStaticQuoteWriteStream.Complete(QuoteDateMap optionalDateMap) {
			_dateMap = optionalDateMap;
			CompleteInitialization();
		}

		public override void CompleteInitialization() {
			// Reverses the order: records added as 3, 2, 1 become 1, 2, 3.
			if(_reverse) {
				List<Candle> allcandles = new List<Candle>(_monthly.Count);
				for(int i = 0; i < _monthly.Count; i++) {
					allcandles.Add(_monthly.CandleAt(_monthly.Count - 1 - i));
				}
				_monthly = new ConcreteQuote(Quote.QuoteUnit.Monthly, 1, allcandles);
			}
			// Each zero-volume candle copies the close of the last earlier candle that had volume
			// into all four prices, with volume 0. With no such candle yet, it is flagged Nil.
			// Filled candles never become previous.
			if(_volumeAvailable) {
				Candle previous = null;
				for(int i = 0; i < _monthly.Count; i++) {
					Candle c = _monthly.CandleAt(i);
					if(c.Volume == 0) {
						if(previous == null) {
							c.Flags = CandleFlags.Nil;
						}
						else {
							int close = previous.Close;
							c.Set(c.BaseQuote, c.Index, c.RawTime, close, close, close, close, 0, CandleFlags.None);
						}
					}
					else {
						previous = c;
					}
				}
			}

			// Set before the result is handed on, so observers of the hand-off already see
			// IsCompleted as true.
			_completed = true;
			if(_dateMap != null) {
				_monthly.SetQuoteDateMap(_dateMap);
			}
			if(_directMode == false) {
				VelnonexRoot.MonthlyBasedQuoteProvider.CompleteMonthlyQuoteLoading(_stock, _target, _monthly);
			}
			else {
				_target.SetCompleteMonthly(_monthly);
			}
		}

		public override void FailLoading(Exception ex) {
			if(_directMode == false) {
				VelnonexRoot.MonthlyBasedQuoteProvider.FailMonthlyQuoteLoading(_stock, _target, ex.Message);
			}
			else {
				throw ex;
			}
		}
	}
}
