/*
 * Keeps one HourlyBasedQuoteSet per stock and fills it from the single registered static quote
 * loader. The inherited provider machinery creates a set and an AsyncHourlyLoadProvider per stock,
 * and OpenValue starts the asynchronous load. The load provider reports back through
 * CompleteHourlyQuoteLoading or FailHourlyQuoteLoading. DirectLoad instead loads synchronously
 * into a fresh set that this provider does not keep.
 */
using System;
using System.Collections.Generic;
using Velnonex.Values;
using Poderosa.Plugins;
using Velnonex.Environment;
using Velnonex.Data.DataProvider;

namespace Velnonex.Data {
	public class HourlyBasedQuoteProvider : StockDataProviderBaseT<HourlyBasedQuoteSet, AsyncHourlyLoadProvider> {
		private IStaticQuoteDataLoader _dataLoader;

		public HourlyBasedQuoteProvider() {
		}

		/// <summary>
		/// Returns null when the stock has no set yet. Otherwise scale goes to the set, where only
		/// 1 and 4 give a quote.
		/// </summary>
		public Quote GetActive(Stock stock, int scale) {
			HourlyBasedQuoteSet qs = Lookup(stock);
			if(qs != null) {
				return qs.GetOrCreate(scale);
			}
			return null;
		}

		#region HourlyBasedData Loading

		/// <summary>
		/// Any exception gives null. That includes one rethrown by the direct-mode load provider,
		/// or one raised because no loader was found.
		/// </summary>
		public Quote DirectLoad(Stock stock, int scale) {
			CheckLoader();
			HourlyBasedQuoteSet qs = new HourlyBasedQuoteSet(stock);
			AsyncHourlyLoadProvider p = new AsyncHourlyLoadProvider(qs).SetDirectMode();
			try {
				_dataLoader.Load(stock, Quote.QuoteUnit.Hourly, 0, p, QuoteLoadOption.AllowComm);
				return qs.GetOrCreate(scale);
			}
			catch(Exception) {
				return null;
			}
		}
		#endregion

		/// <summary>
		/// Drops the stock's set, so a later GetActive returns null until it is loaded again.
		/// </summary>
		public void Clear(Stock stock) {
			_data.Remove(stock);
		}

		#region DataProvider
		public IStaticQuoteDataLoader GetDataLoader() {
			return _dataLoader;
		}

		/// <summary>
		/// True only when exactly one loader extension is registered.
		/// </summary>
		public bool CanOpenDailyData(Stock stock) {
			CheckLoader();
			if(_dataLoader == null) {
				return false;
			}
			return true;
		}

		protected override HourlyBasedQuoteSet CreateValue(Stock stock) {
			return new HourlyBasedQuoteSet(stock);
		}

		protected override AsyncHourlyLoadProvider CreateInitializer(HourlyBasedQuoteSet value) {
			return new AsyncHourlyLoadProvider(value);
		}

		protected override AsyncOpResult OpenValue(AsyncHourlyLoadProvider initializer, QuoteLoadOption loadOption, ref string error) {
			CheckLoader();

			AsyncOpResult dailyload = BeginLoad(initializer, loadOption, ref error);
			return dailyload;
		}

		private AsyncOpResult BeginLoad(AsyncHourlyLoadProvider initializer, QuoteLoadOption loadOption, ref string error) {
			return _dataLoader.AsyncLoad(initializer.Stock, Quote.QuoteUnit.Hourly, 0, initializer, loadOption, ref error);
		}

		protected override void CloseValue(Stock stock, HourlyBasedQuoteSet value) {
		}
		#endregion

		/// <summary>
		/// The quote is stored in the set before CompleteLoading runs, so anything reacting to
		/// completion can already read it.
		/// </summary>
		public void CompleteHourlyQuoteLoading(Stock stock, HourlyBasedQuoteSet qs, ConcreteQuote daily) {
			qs.SetCompleteHourly(daily);
			CompleteLoading(qs.Stock);
		}

		/// <summary>
		/// Reports the failure to the inherited bookkeeping while holding the provider's own lock.
		/// </summary>
		public void FailHourlyQuoteLoading(Stock stock, HourlyBasedQuoteSet qs, string message) {
			lock(this) {
				FailLoading(qs.Stock, message);
			}
		}

		/// <summary>
		/// Looks the loader up lazily. With zero or several extensions it stays null, and the
		/// lookup is repeated on the next call.
		/// </summary>
		public void CheckLoader() {
			if(_dataLoader == null) {
				IStaticQuoteDataLoader[] loaders = (IStaticQuoteDataLoader[])VelnonexPlugin.Instance.DailyDataProviderPoint.GetExtensions();
				_dataLoader = (loaders.Length == 1) ? loaders[0] : null;
			}
		}
	}
}
