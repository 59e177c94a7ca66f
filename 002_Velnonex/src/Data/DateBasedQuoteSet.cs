/*
 * Holds one stock's daily quotes and derives weekly, monthly and split-adjusted views on demand. A
 * set either stands for its own stock or for a fixed list of underlyings that are loaded one at a
 * time in array order. NextTarget and SetElementDaily drive that order, and the merge delegate
 * produces the final daily series via SetCompleteDaily. Derived series are cached and dropped
 * whenever new daily data is stored.
 */
using Velnonex.Values;

namespace Velnonex.Data {
	/// <summary>
	/// クォートデータセット
	/// </summary>
	public class DateBasedQuoteSet :StockPrimaryData {

		public DateBasedQuoteSet(Stock stock) : base(stock) {
		}

		public DateBasedQuoteSet(Stock stock,Stock[] underlyings,MergeDelegate merger) :base(stock) {
			// Each underlying starts with a null quote. NextTarget and AreUnderlyingsComplete read
			// null as "not loaded yet".
			_underlyings=new Brarevan.Collections.Pair<Stock,ConcreteQuote>[underlyings.Length];
			for(int i=0;i<underlyings.Length;i++) {
				_underlyings[i]=new Brarevan.Collections.Pair<Stock,ConcreteQuote>(underlyings[i],null);
			}
			_mergeDelegate=merger;

		}

		Brarevan.Collections.Pair<Stock,ConcreteQuote>[] _underlyings; //ひとつめが主になる銘柄
		MergeDelegate _mergeDelegate;

		public MergeDelegate Merger {
			get {
				return _mergeDelegate;
			}
		}

		public Brarevan.Collections.Pair<Stock,ConcreteQuote>[] UnderlyingQuotes {
			get {
				return _underlyings;
			}
		}

		/// <summary>
		/// Returns the own stock when there are no underlyings, otherwise the first unloaded
		/// underlying, and null once all are loaded.
		/// </summary>
		public Stock NextTarget {
			get {				
				if(_underlyings==null) {
					return _stock;
				}				
				for(int i=0;i<_underlyings.Length;i++) {
					if(_underlyings[i].second==null) {
						return _underlyings[i].first;
					}
				}
				return null;
			}
		}

		public bool AreUnderlyingsComplete {
			get {
				if(_underlyings==null) {
					return true;
				}
				for(int i=0;i<_underlyings.Length;i++) {
					if(_underlyings[i].second==null) {
						return false;
					}
				}
				return true;
			}
		}
		
		/// <summary>
		/// Returns the entry after the one just stored, so underlyings are expected to arrive in
		/// array order; null follows the last. A set without underlyings takes the data as final.
		/// </summary>
		public Stock SetElementDaily(Stock stock,ConcreteQuote daily) {
			if(_underlyings==null) {
				SetCompleteDaily(daily);
				return null;
			}
			int ind;
			for(ind=0;ind<_underlyings.Length;ind++) {
				if(stock==_underlyings[ind].first) { 
					_underlyings[ind].second=daily;
					break;
				}
			}
			if(ind!=_underlyings.Length-1) {
				return _underlyings[ind+1].first;
			}
			return null;
		}

		/// <summary>
		/// Caches a daily series plus weekly and monthly series converted from it on first request.
		/// Any other unit returns null.
		/// </summary>
		struct DWM {
			public Quote daily;
			public Quote weekly;
			public Quote monthly;

			public Quote GetOrCreate(AbstractStockProfile prof,Quote.QuoteUnit unit) {
				if(unit==Quote.QuoteUnit.Daily) {
					return daily;
				} else if(unit==Quote.QuoteUnit.Weekly) {
					if(weekly==null) {
						weekly=QuoteConverter.DailyToWeekly(prof,daily);
					}
					return weekly;
				} else if(unit==Quote.QuoteUnit.Monthly) {
					if(monthly==null) {
						monthly=QuoteConverter.DailyToMonthly(daily);
					}
					return monthly;
				} else {
					return null;
				}
			}

			public void Clear() {
				daily=null;
				weekly=null;
				monthly=null;
			}
		}

		DWM _raw;
		DWM _splitApplied;

		/// <summary>
		/// Both caches are cleared so that every derived series is rebuilt from the new daily data.
		/// </summary>
		public void SetCompleteDaily(ConcreteQuote daily) {
			_raw.Clear();
			_splitApplied.Clear();
			_raw.daily=daily;
		}

		public Quote GetOrCreate(Quote.QuoteUnit unit,SplitReflection splitreflect) {
			// The raw series is used when the profile has no split info or the caller asks for
			// unadjusted data. Otherwise the adjusted daily series is built once from the raw one,
			// and weekly and monthly are derived from it.
			if(_stock.Profile.SplitInfo==null || splitreflect==SplitReflection.NotRefrected) {
				return  _raw.GetOrCreate(_stock.Profile, unit);
			}

			//分割補正をしたデータを生成 
			if(_splitApplied.daily==null) {
				SplitInfo[] splits=_stock.Profile.SplitInfo;
				_splitApplied.daily=QuoteConverter.ReflectSplit(_raw.daily,splits);				
			}
			return _splitApplied.GetOrCreate(_stock.Profile,unit);
		}

		public override bool FireEventToSubscriberManager() {			
			VelnonexRoot.DataSubscriberManager.ReserveExecByStock(_stock,SubscribeDataKind.Daily);			
			// Only queues a refresh for the stock's daily subscribers, and always returns false.
			return false;							
		}

		public override void FireErrorEventToSubscriberManager(string msg) {
			VelnonexRoot.DataSubscriberManager.ReserveErrorByStock(_stock,SubscribeDataKind.Daily,msg);
		}
		/// <summary>
		/// QuoteSetの一つ要素に対するマージ
		/// </summary>
		/// <param name="quotes"></param>
		public delegate void MergeDelegate(DateBasedQuoteSet quotes);
	}
}
