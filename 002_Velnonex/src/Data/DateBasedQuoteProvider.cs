/*
 * Supplies daily quote sets per stock and loads them asynchronously through one plugin-provided
 * static loader. For derivatives, a set can be built from several underlying contracts.
 * CreateValue decides which stocks a set needs and which merge function combines them. OpenValue
 * and BeginLoad request daily data for the set's NextTarget. Each arrival comes back through
 * CompleteDailyQuoteLoading, which stores it and then either requests the next underlying or,
 * after the last one, runs the merger and completes loading. GetActive only reads what is already
 * prepared, and the loader is resolved lazily by CheckLoader.
 */
using System;
using Velnonex.Values;
using Velnonex.Environment;

namespace Velnonex.Data {
	public class DateBasedQuoteProvider: StockDataProviderBaseT<DateBasedQuoteSet,AsyncDailyLoadProvider> {
		/// <summary>
		/// Stays null until CheckLoader finds exactly one registered daily loader. BeginLoad uses
		/// it without checking, so the entry points call CheckLoader first.
		/// </summary>
		IStaticQuoteDataLoader _dataLoader;

		public DateBasedQuoteProvider() {			
		}
		 
		
		/// <summary>
		/// DBからのデータ取得が非同期であるのと違い、
		/// _data内に用意されているデータ、またはDBなどのキャッシュを1ステップで返す
		/// </summary>
		/// <param name="stock"></param>
		/// <param name="unit"></param>
		/// <param name="split"></param>
		/// <returns></returns>
		public Quote GetActive(Stock stock,Quote.QuoteUnit unit,SplitReflection split) {
			// Lookup only finds sets the base provider already holds. Weekly, monthly and
			// split-adjusted views are derived on demand inside GetOrCreate.
			DateBasedQuoteSet qset=Lookup(stock);
			if(qset!=null) {
				return qset.GetOrCreate(unit,split);
			}
			//キャッシュにもない場合はnull
			return null;
		}

		/// <summary>
		/// DBたなどキャッシュがもしも存在するならば取り出すことができるほかスレッドは中止された実験用関数。
		/// このクラスのほかのインタフェースのように非同期にデータを取得するのではなく同期的に処理して、完成したDateBasedQuoteSetを返してくる
		/// 仕組みとしてここで非同期通信をやっているので当然結果を待たずして応答してくることがある。
		/// キャッシュの存在をチェックしたい場面で使ったが結果にめどがついているのでつかわない。いまのところ参照している人はいない
		/// </summary>
		/// <param name="stock"></param>
		/// <param name="unit"></param>
		/// <param name="split"></param>
		/// <returns></returns>
		public Quote DirectLoad(Stock stock,Quote.QuoteUnit unit,SplitReflection split) {
			CheckLoader();
			// The set is created locally and never entered into the provider's table, so nothing
			// else sees or reuses it.
			DateBasedQuoteSet qset=new DateBasedQuoteSet(stock);
			// The loader is always asked for the daily unit, because weekly and monthly are
			// converted from daily inside GetOrCreate.
			AsyncDailyLoadProvider initializer=new AsyncDailyLoadProvider(qset).SetDirectMode();
			try {
				_dataLoader.Load(stock,Quote.QuoteUnit.Daily,0,initializer,QuoteLoadOption.AllowCache);
				return qset.GetOrCreate(unit,split);
			} catch(Exception) {
				return null;
			}
		}

		public IStaticQuoteDataLoader GetDataLoader() {
			CheckLoader();
			return _dataLoader;
		}
		
		/// <summary>
		/// 指定の銘柄に対してのOpenが成功するかどうかを返す。ここで成功しないのなら後でOpenしても無効であることがわかるので、
		/// 上位は最初にこのメソッドでチェックして、無理なら最初から初期化不能とすることができる。
		/// </summary>
		/// <param name="stock"></param>
		/// <returns></returns>
		public bool CanOpenDailyData(Stock stock) {
			CheckLoader();
			//もうロードに関しては不可逆にした
			if(_dataLoader==null) {
				return false;
			}
			AbstractStockProfile prof=stock.Profile;
			// Hidden profiles and profiles without a Primary stock are rejected before any load is
			// attempted.
			if((prof.Flags & StockProfileFlags.Hidden)!=0) {
				return false;
			}
			if(prof.Primary==null) { 
				return false;
			}
			return true;
		}

		/// <summary>
		/// Concatenated futures get the contract chain from GetConcatinatedFutureSources, merged by
		/// MergeFuture. A non-concatenated derivative whose own setting is Default follows the
		/// global chart preference. A Daytime or Default preference loads the single matching code
		/// through MergeOne; any other preference loads both codes through MergeEveningToToday.
		/// Plain stocks, and derivatives with an explicit session setting, get a set that loads
		/// their own stock.
		/// </summary>
		protected override DateBasedQuoteSet CreateValue(Stock stock) {
			DerivativeStockProfile dprofile=stock.Profile as DerivativeStockProfile;
			if(dprofile!=null) {
				if(dprofile.ConcatinatedFuture) {						
					return new DateBasedQuoteSet(stock,GetConcatinatedFutureSources(dprofile.Brand),new DateBasedQuoteSet.MergeDelegate(MergeFuture));					
				} else {
					if(dprofile.EveningSessionAware==EveningSessionAware.Default) {						
						EveningSessionAware esa=VelnonexRoot.FixedPreferences.Chart.EveningSessionAware;
						GlobalStockCollection collection=VelnonexRoot.GlobalStockCollection;
						if(esa==EveningSessionAware.Daytime) {
							return new DateBasedQuoteSet(
								stock,
								new Stock[] { collection.FindDerivativeStockProfile(DerivativeStockProfile.FormatCode(dprofile.CodeForDataSource(),EveningSessionAware.Daytime),true).Primary },
								new DateBasedQuoteSet.MergeDelegate(MergeOne));

						} else if(esa==EveningSessionAware.Default) {
							return new DateBasedQuoteSet(
								stock,
								new Stock[] { collection.FindDerivativeStockProfile(DerivativeStockProfile.FormatCode(dprofile.CodeForDataSource(),EveningSessionAware.Default),true).Primary },
								new DateBasedQuoteSet.MergeDelegate(MergeOne));

						} else { //Both
							// Order matters here: index 0 is the Default-session code and index 1
							// the Daytime code, which is how MergeEveningToToday reads them.
							return new DateBasedQuoteSet(
								stock,
								new Stock[] 
								{ 
									collection.FindDerivativeStockProfile(DerivativeStockProfile.FormatCode(dprofile.CodeForDataSource(),EveningSessionAware.Default),true).Primary,
									collection.FindDerivativeStockProfile(DerivativeStockProfile.FormatCode(dprofile.CodeForDataSource(),EveningSessionAware.Daytime),true).Primary 
								},
								new DateBasedQuoteSet.MergeDelegate(MergeEveningToToday));
						}
					}
				}
			}
			
			return new DateBasedQuoteSet(stock);
		}	

		protected override AsyncDailyLoadProvider CreateInitializer(DateBasedQuoteSet value) {
			return new AsyncDailyLoadProvider(value);
		}

		protected override AsyncOpResult OpenValue(AsyncDailyLoadProvider initializer,QuoteLoadOption loadOption,ref string error) {
			CheckLoader();

			Stock stock=initializer.QuoteSet.NextTarget;
			AsyncOpResult result=BeginLoad(initializer,loadOption,ref error);
			return result;
		}		

		/// <summary>
		/// Loads the set's NextTarget. That is the stock itself for a plain set, or the first
		/// underlying still without data. Communication is added only when the data source status
		/// is Connected or Disconnected; otherwise only the caller's options apply.
		/// </summary>
		AsyncOpResult BeginLoad(AsyncDailyLoadProvider initializer,QuoteLoadOption loadOption,ref string error) {
			Stock stock=initializer.QuoteSet.NextTarget;
			if(VelnonexRoot.DataSourceHost.CurrentStatus==DataSourceStatus.Connected || VelnonexRoot.DataSourceHost.CurrentStatus==DataSourceStatus.Disconnected ) {
				loadOption|=QuoteLoadOption.AllowComm;
			}
			return _dataLoader.AsyncLoad(stock,Quote.QuoteUnit.Daily,0,initializer,loadOption,ref error);
		}

		/// <summary>
		/// Sets hold no external resources, so closing needs no cleanup.
		/// </summary>
		protected override void CloseValue(Stock stock,DateBasedQuoteSet value) {
		}

		//ロード関連--------------------
		/// <summary>
		/// たとえば先物なら各限月データをマージする命令を発行する
		/// </summary>		
		public void CompleteDailyQuoteLoading(Stock stock,DateBasedQuoteSet qs,ConcreteQuote daily) {
			// The data is stored under the provider lock. SetElementDaily then returns the
			// following underlying, or null after the last. Example: a both-sessions set [Default,
			// Daytime] first receives Default and gets Daytime back, which starts another load;
			// when Daytime arrives, null comes back and the merger runs.
			Stock next;
			lock(this) {
				next=qs.SetElementDaily(stock,daily);
			}
			
			if(next==null) {
				// Plain sets have no merger, because SetElementDaily already stored their data as
				// complete.
				if(qs.Merger!=null) {
					qs.Merger(qs);
				}
				Candle cd=daily.LastCandle;
				CompleteLoading(qs.Stock);
			} else {
				//マージ先の銘柄の値を取りに行く。
				string err="";				
				// Each follow-up load uses a new initializer over the same set and always allows
				// both communication and cache. Only an immediate Failed result is reported from
				// here.
				AsyncOpResult r=BeginLoad(new AsyncDailyLoadProvider(qs),QuoteLoadOption.AllowComm|QuoteLoadOption.AllowCache,ref err);
				if(r==AsyncOpResult.Failed) {
					FailLoading(qs.Stock,err);
				}
			}
		}

		public void FailDailyQuoteLoading(Stock stock,DateBasedQuoteSet qs,string message) {
			// Off the main thread, the failure goes straight to the base provider. On the main
			// thread, it is only queued as a daily error for the stock's subscribers.
			lock(this) {				
				if(!BUtil.IsExecutingInMainThread) {
					FailLoading(qs.Stock,message);	
				} else {					
					VelnonexRoot.DataSubscriberManager.ReserveErrorByStock(qs.Stock,SubscribeDataKind.Daily,message);
				}				
				return;
			}
		}

		#region 取得先の自動切り替え時の二つのプロバイダの取得
		
		public void CheckLoader() {
			// Resolution is retried on every call until it succeeds. If exactly one daily data
			// extension is registered, it is kept; zero or several leave the field null.
			if(_dataLoader==null) {
				//ひとつのライブラリにローダが二つあると行けない。
				IStaticQuoteDataLoader[] loaders=(IStaticQuoteDataLoader[])VelnonexPlugin.Instance.DailyDataProviderPoint.GetExtensions();
				_dataLoader=loaders.Length==1 ? loaders[0] : null;
			}
		}
		#endregion


		#region 先物銘柄への対処

		/// <summary>
		/// Builds the futures chain newest first, with ConcatinateFutureCount entries. Slot 0 is
		/// the current large or mini contract, switched to its Daytime variant when the preference
		/// is Daytime. Each later slot is the contract month before, as given by
		/// GetPrevFutureGengetsu. Once stepping back reaches year 2007 month 9, that contract and
		/// all older ones are looked up with the Default session.
		/// </summary>
		static Stock[] GetConcatinatedFutureSources(DerivativeStockProfile.BrandT t) {
			Stock[] results=new Stock[VelnonexRoot.FixedPreferences.Chart.ConcatinateFutureCount]; //先物の場合はつねにこの本数の銘柄を取りに行く

			EveningSessionAware esa=VelnonexRoot.FixedPreferences.Chart.EveningSessionAware;
			DerivativeStockProfile one=(t==DerivativeStockProfile.BrandT.Large)?VelnonexRoot.GlobalStockCollection.CurrentLarge : VelnonexRoot.GlobalStockCollection.CurrentMini;
			if(esa==EveningSessionAware.Daytime) {
				one=VelnonexRoot.GlobalStockCollection.FindDerivativeStockProfile(one.CodeForDataSource(),true,esa);
			}
			int year,month;
			one.GetYearMonth(out year,out month);

			
			for(int i=0;i<results.Length;i++) {
				results[i]=one.Primary;
				MarketUtil.GetPrevFutureGengetsu(ref year,ref month);
				if(year==2007 && month==9 ) {
					esa=EveningSessionAware.Default;
				}
				one=VelnonexRoot.GlobalStockCollection.FindDerivativeStockProfile(DerivativeStockProfile.FormatNineCode(one.Brand,year,month),true,esa);
			}
			return results;
		}
		
		/// <summary>
		/// 先物が複数のものが集合している場合のマージ関数
		/// </summary>
		/// <param name="qs"></param>
		static void MergeFuture(DateBasedQuoteSet qs) {
			// Walks the underlyings from the oldest (last index) to the newest. Each contract
			// contributes candles from the SQ date of the preceding contract month onward. A
			// candle not later than the last merged one replaces that candle instead of being
			// appended. Example: if the older contract's data ends on SQ day D and the newer one
			// starts on D, the newer D candle wins.
			ConcreteQuote current=new ConcreteQuote(Quote.QuoteUnit.Daily);
			for(int j=qs.UnderlyingQuotes.Length-1;j>=0;j--) {
				DerivativeStockProfile one=qs.UnderlyingQuotes[j].first.Profile as DerivativeStockProfile;
				ConcreteQuote qt=qs.UnderlyingQuotes[j].second;

				int year,month;
				one.GetYearMonth(out year,out month);
				MarketUtil.GetPrevFutureGengetsu(ref year,ref month);
			
				//前月限月納会日のデータから取得（SQ日。9月は表記上10月のところをずらしている）
				int sq=MarketUtil.GetSQDate(year,month);
				//先物は全ての限月が必ずしも個別データ持っている訳ではないので、対応する限月が存在しない場合がある。
				//その場合はマージしない。
				int ind=qt.FindExactly(sq);
				// A missing SQ date stops the whole merge, so only the older contracts already
				// merged are kept. If this happens on the first contract, the result is empty.
				if(ind==-1) {
					BUtil.ShowWarningMessageBox(string.Format("{0}に必要な日付のデータが収録されていません。取得可能データのみで表示します。",one.Name));
					break;
				}
				//足を右から左に持ってくる
				while(ind<qt.Count) {
					Candle c=new Candle(qt.CandleAt(ind));
					Candle lastmerged=current.LastCandle;
					if(lastmerged==null || lastmerged.RawTime<c.RawTime) { //最後の足でマージ
						current.Add(c);
					} else { //同じ足が複数の銘柄に存在する場合は後の銘柄の値で置き換える
						current.SetDirect(current.Count-1,c);
					}
					ind++;
				}
			}
			qs.SetCompleteDaily(current);
		}

		static void MergeEveningToToday(DateBasedQuoteSet qs) {
			ConcreteQuote current=new ConcreteQuote(Quote.QuoteUnit.Daily);

			ConcreteQuote oneday=qs.UnderlyingQuotes[0].second;
			ConcreteQuote eveningday=qs.UnderlyingQuotes[1].second;

			//ナイトセッションは毎日出来ている訳ではない
			int i=0;
			// FindExactly returns -1 when the first evening candle's time is absent from the day
			// series. Adding one then gives zero, which is taken as no data, and an empty daily
			// series is stored.
			int j=oneday.FindExactly(eveningday.CandleAt(0).RawTime)+1;
			if(j==0) { //データが存在しなかった場合
				qs.SetCompleteDaily(current);
				return;
			}

			// Steps both series in parallel until one runs out. The evening index stops one short
			// of its end, because each step also reads the next evening candle.
			while(i<eveningday.Count-1 && j<oneday.Count) { //データのベースは翌日なので、i==I.Count-1と等しくなるまで作る
				Candle another=eveningday.CandleAt(i);
				Candle oneday1=oneday.CandleAt(j);
				Candle eve1=eveningday.CandleAt(i+1);
				i++;j++;				
			}
			qs.SetCompleteDaily(current);
		}

		//ナイトセッションも当日セッションもどちらも分析に利用しない場合はナイトセッションだけを見ているわけなのでプライマリの考え方は当日になる
		static void MergeOne(DateBasedQuoteSet qs) {
			// The single underlying at index 0 becomes the complete daily series unchanged.
			qs.SetCompleteDaily(qs.UnderlyingQuotes[0].second);
		}

		#endregion
	
	}
}
