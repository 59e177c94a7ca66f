/*
 * Collects daily candle records pushed through IStaticQuoteWriteStream into a ConcreteQuote, then
 * normalizes the series and hands it on. The writer calls InitializeStream first, then AddRecord
 * once per row, then Complete, which runs CompleteInitialization. Completion puts the candles in
 * oldest-first order when they arrived reversed, and fills zero-volume candles from the last
 * traded close. It then reports the quote to the global date-based quote provider or, in direct
 * mode, sets it on the target set itself; failures take the same two routes.
 */
using System;
using System.Collections.Generic;

using Velnonex.Values;
using Velnonex.Forms;
using Velnonex.Environment;
using Poderosa;

namespace Velnonex.Data {
	public class AsyncDailyLoadProvider : StockPrimaryDataInitializer , IStaticQuoteWriteStream {
		DateBasedQuoteSet _target;
		ConcreteQuote _daily;
		Stock _stock;
		/// <summary>
		/// _reverse means records arrive newest-first. _volumeAvailable turns on zero-volume
		/// filling. _completed backs IsCompleted and is set only near the end of
		/// CompleteInitialization.
		/// </summary>
		bool _reverse , _volumeAvailable , _completed;
		/// <summary>
		/// Set only by SetDirectMode. It sends the result to the target set instead of the global
		/// provider, and makes FailLoading rethrow.
		/// </summary>
		bool _directMode;
		SplitReflection _splitReflected;

		public AsyncDailyLoadProvider( DateBasedQuoteSet target ) :base(target) {
			// The stock is taken from target.NextTarget once, at construction, and is what
			// completion and failure later report under.
			_stock = target.NextTarget;
			_target = target;
			_daily = new ConcreteQuote( Quote.QuoteUnit.Daily , 1 );
		}

		public DateBasedQuoteSet QuoteSet { get { return _target; } }
		public ConcreteQuote Result { get { return _daily; } }
		public override bool IsCompleted { get { return _completed; } }

		public SplitReflection SplitReflected { get { return _splitReflected; } }

		/// <summary>
		/// Returns this, so it can be chained onto the constructor.
		/// </summary>
		public AsyncDailyLoadProvider SetDirectMode() {
			_directMode = true;
			return this;
		}

		public void InitializeStream( int record_count , bool reverse , bool volumeAvailable , SplitReflection split ) {
			_reverse = reverse;
			_volumeAvailable = volumeAvailable;
			_splitReflected = split;
			// record_count only presizes the quote; the number of AddRecord calls decides the real
			// count.
			_daily.SetCapacity( record_count );
		}
		public void AddRecord( int date , int open , int high , int low , int close , int volume , int creditlong , int creditshort ) {
			_daily.Add( date , open , high , low , close , volume , creditlong , creditshort );
		}
		/// <summary>
		/// The date map argument is not used; this behaves exactly like calling
		/// CompleteInitialization.
		/// </summary>
		void IStaticQuoteWriteStream.Complete( QuoteDateMap optionalDateMap ) {
			this.CompleteInitialization();
		}

		public override void CompleteInitialization() {
			//複数銘柄クオートのプロバイダでは骨は正順序で構築される
			if( _reverse ) {
				// Reads index Count-1-i, so records stored as [d3,d2,d1] are copied as [d1,d2,d3].
				List<Candle> l = new List<Candle>( _daily.Count );
				for( int i = 0 ; i<_daily.Count ; i++ )
					l.Add( _daily.CandleAt( _daily.Count - 1 - i ) );
				// A new quote object replaces the old one, so Result returns a different instance
				// after this when _reverse is set.
				_daily = new ConcreteQuote( Quote.QuoteUnit.Daily , 1 , l );
			}
			if( _volumeAvailable ) {
				Candle last = null;
				for( int i = 0 ; i<_daily.Count ; i++ ) {
					Candle c = _daily.CandleAt( i );
					// Zero-volume candles before any traded candle are flagged Nil. Later ones
					// become flat at the last traded close: after a close of 100, a zero-volume
					// candle gets open, high, low and close of 100 with volume 0.
					if( c.Volume == 0 ) {
						if( last == null )
							c.Flags = CandleFlags.Nil;
						else {
							int v = last.Close;
							c.Set( c.BaseQuote , c.Index , c.RawTime , v , v , v , v , 0 , CandleFlags.None );
						}
					}
					else
						last = c;
				}	
			}
			// Set before handing the quote on, so IsCompleted is already true when the provider or
			// the target sees it.
			_completed = true;
			if( !_directMode )
				VelnonexRoot.DateBasedQuoteProvider.CompleteDailyQuoteLoading( _stock , _target , _daily );
			else
				_target.SetCompleteDaily( _daily );
		}

		/// <summary>
		/// Outside direct mode, only the exception's message is passed on.
		/// </summary>
		public override void FailLoading( Exception ex ) {
			//エラーメッセージは一元化されて認識されている
			if( !_directMode )
				VelnonexRoot.DateBasedQuoteProvider.FailDailyQuoteLoading( _stock , _target , ex.Message );
			else
				throw ex;
		}
	}
}
