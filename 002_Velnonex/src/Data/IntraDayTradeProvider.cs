/*
 * Keeps one intraday trade record per stock and feeds it from a tick data source through the
 * IIntraDayTradeHost callbacks. Opening a stock asks the current source to start tick data. While
 * a record is Preparing, callbacks feed its initializer until it reports completion, and then
 * CompleteLoading is called. Once the record is OK, ticks update the current price info and
 * candles directly. The quote, open/high/low, best bid/ask and swap callbacks write into
 * CurrentPriceInfo and queue refreshes for intraday subscribers.
 */
using System;
using Velnonex.Values;
using Poderosa;

namespace Velnonex.Data
{
	public class IntraDayTradeProvider: StockDataProviderBaseT<IntraDayTrade,IntraDayTradeInitTick>, IIntraDayTradeHost, IPrimaryStreamDataHostBase, IAdaptable {

		

		public IntraDayTradeProvider()
		{			
		}
		
		protected override IntraDayTrade CreateValue(Stock stock) {
			return new IntraDayTrade(stock);
		}

		protected override IntraDayTradeInitTick CreateInitializer(IntraDayTrade value) {
			return new IntraDayTradeInitTick(value);
		}

		protected override AsyncOpResult OpenValue(IntraDayTradeInitTick initializer,QuoteLoadOption loadOption,ref string message) {
			// The data source is resolved on the first open and registered with this provider as
			// its host.
			EnsureDataSource();
			AsyncOpResult result=_dataSource.OpenTickData(initializer.Stock,ref message);
			return result;
		}

		protected override void CloseValue(Stock stock,IntraDayTrade value) {
			// Stops the stock's tick feed and drops its periodic subscription.
			_dataSource.CloseTickData(stock);
			VelnonexRoot.DataSubscriberManager.RemovePeriodicalSubscriber(value);
		}

		public void CloseAll() {
			// Only records in the OK state are unsubscribed. The table is then emptied without
			// calling CloseTickData for each stock.
			foreach(StockTag tag in _data.Values) {
				if(tag.value.DataStatus==PrimaryDataStatus.OK) {
					VelnonexRoot.DataSubscriberManager.RemovePeriodicalSubscriber(tag.value);
				}
			}
			_data.Clear();
		}

		public System.Collections.Generic.List<IntraDayTrade> GetAllActives() {
			// The copy is taken under the provider lock, so callers can iterate it without holding
			// the lock.
			System.Collections.Generic.List<IntraDayTrade> list=new System.Collections.Generic.List<IntraDayTrade>();
			lock(this) {
				System.Collections.IDictionaryEnumerator all=_data.GetEnumerator();
				while(all.MoveNext()) {
					list.Add(((StockTag)all.Value).value);

				}
				return list;
			}
		}


		#region IIntraDayTradeHost

		void IIntraDayTradeHost.OnConnectFailed(Stock stock,string message) {
			FailLoading(stock,message);
		}

		void IIntraDayTradeHost.OnTickData(Stock stock,int index,int time,int price,int volume,double vwap) {
			StockTag tag=GetTagOrNull(stock);		 
		 
			// While preparing, ticks only go to the initializer, and loading completes once it
			// reports IsCompleted. After that, volume accumulates per tick. Total amount is vwap ×
			// cumulative volume × ImplicitPriceFactor; for example, 100.5 × 2000 × 1 gives 201000.
			// VWAP is shown with three decimals.
			if(tag.value.DataStatus==PrimaryDataStatus.Preparing) {
				tag.initializer.AddTick(index,time,price,volume,vwap);
				if(tag.initializer.IsCompleted) {
					tag.initializer.CompleteInitialization();
					CompleteLoading(stock);
				} 
			} else {
				CurrentPriceInfo cpi=tag.value.CurrentPriceInfo;
				cpi.CurrentPrice.SetValue(price,stock.Profile.FormatPrice(price));
				cpi.CurrentPriceTime.SetValue(new BTime(time));
				cpi.Volume.SetValue(cpi.Volume.Value+volume);
				double total_amount=vwap*cpi.Volume.Value*stock.Profile.ImplicitPriceFactor;
				cpi.TotalAmount.SetValue(total_amount,MarketUtil.FormatTotalAmount(total_amount));
				cpi.VWAP.SetValue(vwap,vwap.ToString("F3")); 
				TickData t=new TickData(time,price,volume,0,TickItaRelation.Unknown);
				tag.value.UpdateBySingleTick(t);
			}
		}

		void IIntraDayTradeHost.OnFXTickData(Stock stock,int time,int price,int spread,int open,int high,int low) {
			StockTag tag=GetTagOrNull(stock);

			CurrentPriceInfo cpi=tag.value.CurrentPriceInfo;
			cpi.CurrentPrice.SetValue(price,stock.Profile.FormatPrice(price));
			cpi.CurrentPriceTime.SetValue(new BTime(time));
		 
			IntraDayTrade int_day=tag.value;

			// The tick time packs a day index above bit 20 and the time below it. Example: index 3
			// and time 615 give 3×1048576+615 = 3146343. The index starts at the last day in the
			// minute date map.
			int index=int_day.Minutely.DateMap.Length-1;
			if(time<60) { //0時台のデータは実はSession2過去データなのでその分をズラしている
				if(int_day.LastMinuteCandle.Time>time) {
					index++; //Session1過去データで新たに0時台はできない
				}
			}
			TickData t=new TickData((index << 20) + time,price,0,spread,TickItaRelation.Unknown);
			int_day.UpdateBySingleTickAndOHL(t,open,high,low);
		}

		void IIntraDayTradeHost.OnFXTickDataBackTrack(Stock stock,int date,int time,int price,int spread,int open,int high,int low) {
			StockTag tag=GetTagOrNull(stock);
			IntraDayTrade int_day=tag.value;
			// Unknown dates are ignored. For a known date, the matching minute candle's high and
			// low are overwritten before the tick is applied.
			int index=int_day.Minutely.DateMap.FindDate(date);
			if(index==-1) {
				return;
			}

			TickData t=new TickData((index << 20) + time,price,0,spread,TickItaRelation.Unknown);
			int cind=int_day.Minutely.FindExactly(t.Time);
			Candle c=int_day.Minutely.CandleAt(cind);
			c.High=high;
			c.Low=low;
			int_day.UpdateBySingleTick(t);
		}

		void IIntraDayTradeHost.OnInitialPriceInfo(Stock stock,IntraDayTradeInitMode mode,int tickCount,InitialPriceInfo info) {
			StockTag tag=GetTagOrNull(stock);

			CurrentPriceInfo cpi=tag.value.CurrentPriceInfo;
			InitCurrentPriceInfo(cpi,info,stock);

			// For a record that is already OK, a requested tick count above the ticks received
			// sets TickSpilled and notifies subscribers. Otherwise the initializer gets the mode
			// and count and completes loading if that suffices.
			if(tag.value.DataStatus==PrimaryDataStatus.OK) {			
				if(tickCount>tag.value.TimeAndSales.Count) {
					tag.value.WarningStatus|=IntraDayTradeWarnings.TickSpilled; //指定したtickcount数の取得が、サーバの制限に引っ掛けられるなどしてできなかった
					tag.value.FireEventToSubscriberManager();
				}
			} else {				
				tag.initializer.Initialize(mode,tickCount); //tickcountは拡張時などの極端に小さい指定では0になることがある

				if(tag.initializer.IsCompleted) {
					tag.initializer.CompleteInitialization();
					CompleteLoading(stock);
				} 
			}
		}

		void IIntraDayTradeHost.OnInitialPriceInfo(Stock stock,IntraDayTradeInitMode mode,InitialPriceInfo info) {
			StockTag tag=GetTagOrNull(stock);
			CurrentPriceInfo cpi=tag.value.CurrentPriceInfo;
			InitCurrentPriceInfo(cpi,info,stock);
			// Loading never completes in this overload; OnCompleteQuote finishes it.
			tag.initializer.Initialize(mode,0);	//終値があることしか解らないので、取得タイプだけを渡す。ロード終了はCompleteQuoteで
		}

		void InitCurrentPriceInfo(CurrentPriceInfo cp,InitialPriceInfo info,Stock stock) {
			// A zero value means absent and leaves the field unchanged. Swaps use int.MaxValue for
			// absent and are shown with an explicit sign, for example 25 becomes "+25" and -3
			// stays "-3".
			if(info.lastCloseDate!=0) { //最近はすべてサーバ側で処理している
				BDate d=new BDate(info.lastCloseDate);			
				cp.LastCloseDate.SetValue(d,BDate.FormatYYMMDD(d)); //LastCloseDate, LastClose どちらも、表示用の前日比算出に使われるだけ
			}
			if(info.lastCloseValue!=0) {
				cp.LastClose.SetValue(info.lastCloseValue);
			}

			if(info.creditLong!=0) {
				cp.CreditLongVolume.SetValue(info.creditLong);
			}
			if(info.creditShort!=0) {
				cp.CreditShortVolume.SetValue(info.creditShort);
			}
			if(info.currentPrice!=0) {
				cp.CurrentPrice.SetValue(info.currentPrice,stock.Profile.FormatPrice(info.currentPrice));
			}
			if(info.currentPriceTime!=0) {
				cp.CurrentPriceTime.SetValue(new BTime(info.currentPriceTime));
			}

			if(info.currentVolume!=0) {
				cp.Volume.SetValue(info.currentVolume);
			}
			if(info.currentVWAP!=0.0) {
				cp.VWAP.SetValue(info.currentVWAP);
			}
			if(info.currentTotalAmount!=0.0) {
				cp.TotalAmount.SetValue(info.currentTotalAmount,MarketUtil.FormatTotalAmount(info.currentTotalAmount));
			}
			
			//意図的に極端な値が指定された場合は表示しない
			if(info.longSwap!=int.MaxValue) {
				cp.LongSwap.SetValue(info.longSwap,String.Format("{0}{1}",info.longSwap>=0?"+":"",info.longSwap));
			}
			if(info.shortSwap!=int.MaxValue) {
				cp.ShortSwap.SetValue(info.shortSwap,String.Format("{0}{1}",info.shortSwap>=0?"+":"",info.shortSwap));
			}

			// Best ask and bid are always cleared here; only OnBestBidAsk fills them again.
			cp.AskPrice.SetEmpty();
			cp.AskVolume.SetEmpty();
			cp.BidPrice.SetEmpty();
			cp.BidVolume.SetEmpty();

		}


		void IIntraDayTradeHost.OnCompleteQuote(Stock stock,ConcreteQuote quote,Candle lastMinute) {
			StockTag tag=GetTagOrNull(stock);
			// Initialization is finished from a complete quote plus the last minute candle instead
			// of from individual ticks.
			tag.initializer.CompleteInitializationByQuote(quote,lastMinute);
			CompleteLoading(stock);
		}

		
		void IIntraDayTradeHost.OnOpenHighLow(Stock stock,OpenHighLow ohl,int time,int price,int spread) {
			StockTag tag=GetTagOrNull(stock);
			if(tag==null) {
				return;
			}
			CurrentPriceInfo cpi=tag.value.CurrentPriceInfo;

			// A negative time means no time is known, so only the price is updated. Values other
			// than Open, High and Low are ignored.
			BTime tmvalue=time<0?null:new BTime(time);
			string tmdisplay=time<0?null:BTime.FormatHHMM(tmvalue);			
			AbstractStockProfile prof=stock.Profile;
			if(ohl==OpenHighLow.Open) {
				cpi.OpenPrice.SetValue(price,spread,prof.FormatPrice(price));
				if(tmvalue!=null) {
					cpi.OpenTime.SetValue(tmvalue,tmdisplay);
				}
			} else if(ohl==OpenHighLow.High) {
				cpi.HighPrice.SetValue(price,spread,prof.FormatPrice(price));
				if(tmvalue!=null) {
					cpi.HighTime.SetValue(tmvalue,tmdisplay);
				}
			} else if(ohl==OpenHighLow.Low) {
				cpi.LowPrice.SetValue(price,spread,prof.FormatPrice(price));
				if(tmvalue!=null) {
					cpi.LowTime.SetValue(tmvalue,tmdisplay);
				}
			}
	
		}
		/// <summary>
		/// ミニマル板情報（最良気配）
		/// </summary>
		/// <param name="stock"></param>
		/// <param name="ask_bid"></param>
		/// <param name="price"></param>
		/// <param name="volume"></param>
		/// <param name="remark"></param>
		void IIntraDayTradeHost.OnBestBidAsk(Stock stock,AskBid ask_bid,int price,int volume,SashineRemark remark) {
			// A zero price or volume keeps the previous value. A refresh is queued only when
			// DataChangeTag reports IsOK.
			StockTag tag=GetTagOrNull(stock);
			if(tag==null) {
				return;
			}
			CurrentPriceInfo cpi=tag.value.CurrentPriceInfo;
			if(ask_bid==AskBid.Ask) {

				if(price!=0) {
					cpi.AskPrice.SetValue(price,stock.Profile.FormatPrice(price));
				}
				if(volume!=0) {
					cpi.AskVolume.SetValue(volume);
				}
			
			} else {

				if(price!=0) {
					cpi.BidPrice.SetValue(price,stock.Profile.FormatPrice(price));
				}
				if(volume!=0) {
					cpi.BidVolume.SetValue(volume);
				}

			}
			if(tag.value.DataChangeTag.IsOK) { 
				VelnonexRoot.DataSubscriberManager.ReserveExecByStock(stock,SubscribeDataKind.IntraDay); //「板情報変動」
			}
		}

		void IIntraDayTradeHost.OnSwapPoint(Stock stock,int long_swap,int short_swap,int roll_start,int roll_end) {
			StockTag tag=GetTagOrNull(stock);
			CurrentPriceInfo cpi=tag.value.CurrentPriceInfo;
			// A refresh is queued only when a swap or the roll start changed; a change in roll end
			// alone does not trigger one.
			bool is_sw_changed=cpi.LongSwap.Value!=long_swap || cpi.ShortSwap.Value!=short_swap || cpi.RollStartDate.Value!=roll_start;

			cpi.LongSwap.SetValue(long_swap,tag.stock.Profile.FormatSwap(long_swap));
			cpi.ShortSwap.SetValue(short_swap,tag.stock.Profile.FormatSwap(short_swap));
			cpi.RollStartDate.SetValue(roll_start);
			cpi.RollEndDate.SetValue(roll_end);
			
			if(tag.value.DataChangeTag.IsOK) {
				if(is_sw_changed) {
					VelnonexRoot.DataSubscriberManager.ReserveExecByStock(stock,SubscribeDataKind.IntraDay);
				}
			}
		}

		/// <summary>
		/// StreamDataが再接続して、最初からデータを取り直した時に呼ばれる
		/// </summary>
		/// <param name="stock"></param>
		void IIntraDayTradeHost.DynamicReset(Stock stock) {
			IntraDayTrade intraday=Lookup(stock);
			CurrentPriceInfo cp=intraday.CurrentPriceInfo;
			// The last traded price (when not -1) becomes LastClose after the reset, so price
			// changes are measured from it. The board is then reset and resent in full.
			int last_price=intraday.TimeAndSales.LastPrice;
			intraday.Reset();
			if(last_price!=-1) {
				cp.LastClose.SetValue(last_price);
			}

			RealtimeIta rita=VelnonexRoot.ItaProvider.Lookup(stock);
			if(rita!=null) {
				rita.Reset();

				IItaDataHost ita_data=VelnonexRoot.ItaProvider; //ItaのデータをIntraDayに送る
				ita_data.SetItaAll(intraday.Stock,rita.AskWork,rita.BidWork);
			}
			VelnonexRoot.DataSubscriberManager.ReserveExecByStock(stock,SubscribeDataKind.IntraDay);
		}
		#endregion


		#region IAdaptable
		IAdaptable IAdaptable.GetAdapter(Type adapter) {
			return BUtil.DefaultGetAdapter(this,adapter);
		}
		#endregion

		/// <summary>
		/// The field is filled on first use by EnsureDataSource.
		/// </summary>
		IIntraDayDataSource _dataSource=null; //datasourceが切り替わる可能性があるので、必要な時に取るようにする
		void EnsureDataSource() {
			if(_dataSource!=null) {
				return;
			}			
			_dataSource=VelnonexRoot.DataSourceHost.ExternalEnvironment.TickDataSource;
			((IPrimaryStreamDataBase)_dataSource).Prepare(this);
		}
	}
}
