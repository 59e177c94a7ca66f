/*
 * Collects hourly records pushed by a quote loader and turns them into the finished one-hour quote
 * for a HourlyBasedQuoteSet. The loader calls InitializeStream once, then AddRecord for each
 * record, then Complete, which runs CompleteInitialization. Failures arrive through FailLoading.
 * By default the result and any failure go through the global hourly provider. Direct mode stores
 * the quote straight into the set and rethrows failures to the caller.
 */
using System;
using System.Collections.Generic;
using Velnonex.Values;
using Velnonex.Data.DataProvider;
using Poderosa;

namespace Velnonex.Data {
	public class AsyncHourlyLoadProvider : StockPrimaryDataInitializer, IStaticQuoteWriteStream, IAdaptable {
		/// <summary>
		/// Replaced by a reversed copy in CompleteInitialization when records arrive newest first,
		/// so Result is only final after completion.
		/// </summary>
		private ConcreteQuote _hourly;
		private HourlyBasedQuoteSet _target;

		private Stock _stock;
		private QuoteDateMap _dateMap;
		private bool _reverse;
		private bool _volumeAvailable;
		private bool _completed;
		private bool _directMode;
		private SplitReflection _splitReflected;

		public AsyncHourlyLoadProvider(HourlyBasedQuoteSet target) : base(target) {
			_stock = target.Stock;
			_target = target;
			_hourly = new ConcreteQuote(Quote.QuoteUnit.Hourly, 1);
		}
		public ConcreteQuote Result {
			get {
				return _hourly;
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
		/// Must be called before loading starts. It returns this so it can be chained onto the
		/// constructor.
		/// </summary>
		public AsyncHourlyLoadProvider SetDirectMode() {
			_directMode = true;
			return this;
		}

		/// <summary>
		/// Only records the options. Reversal and zero-volume filling wait until every record is
		/// in.
		/// </summary>
		public void InitializeStream(int record_count, bool reverse, bool volumeAvailable, SplitReflection split) {
			_reverse = reverse;
			_splitReflected = split;
			_volumeAvailable = volumeAvailable;
			_hourly.SetCapacity(record_count);
		}

		public void AddRecord(int date, int open, int high, int low, int close, int volume, int creditlong, int creditshort) {
			_hourly.Add(date, open, high, low, close, volume, creditlong, creditshort);
		}

		void IStaticQuoteWriteStream.Complete(QuoteDateMap optionalDateMap) {
			_dateMap = optionalDateMap;
			CompleteInitialization();
		}

		public override void CompleteInitialization() {
			// Rebuilds the quote oldest first: records added as 3, 2, 1 end up as 1, 2, 3.
			if(_reverse) {
				List<Candle> allcandles = new List<Candle>(_hourly.Count);
				for(int i = 0; i < _hourly.Count; i++) {
					allcandles.Add(_hourly.CandleAt(_hourly.Count - 1 - i));
				}
				_hourly = new ConcreteQuote(Quote.QuoteUnit.Hourly, 1, allcandles);
			}
			// A zero-volume candle becomes flat at the close of the nearest earlier candle with
			// volume, so after a close of 1500 its open, high, low and close are all 1500.
			// Zero-volume candles before any traded one are flagged Nil instead. previous only
			// ever points at a candle with volume.
			if(_volumeAvailable) {
				Candle previous = null;
				for(int i = 0; i < _hourly.Count; i++) {
					Candle c = _hourly.CandleAt(i);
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

			// Marked complete before the hand-off, so IsCompleted already reads true for whatever
			// the hand-off triggers.
			_completed = true;
			if(_dateMap != null) {
				_hourly.SetQuoteDateMap(_dateMap);
			}
			if(_directMode == false) {
				VelnonexRoot.HourlyBasedQuoteProvider.CompleteHourlyQuoteLoading(_stock, _target, _hourly);
			}
			else {
				_target.SetCompleteHourly(_hourly);
			}
		}

		public override void FailLoading(Exception ex) {
			if(_directMode == false) {
				VelnonexRoot.HourlyBasedQuoteProvider.FailHourlyQuoteLoading(_stock, _target, ex.Message);
			}
			else {
				throw ex;
			}
		}
	}
}
