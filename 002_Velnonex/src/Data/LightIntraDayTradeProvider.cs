/*
 * Supplies LightIntraDayTrade objects per stock through the generic provider base, and acts as
 * host for the index data source's callbacks. Opening a value fetches the source from the data
 * source host's environment on first use and registers this provider with Prepare before asking
 * for the stock. The source then pushes previous close, swap points and ask/bid into the stock's
 * CurrentPriceInfo. SetInitialData finishes loading, and EndUpdate reserves one SnapShot
 * notification for a set of updated stocks.
 */
using System;

using Poderosa;
using Poderosa.Util.Collections;
using Poderosa.Data;

using Velnonex.Commands;
using Velnonex.Data;
using Velnonex.Values;

namespace Velnonex.Data {


	public class LightIntraDayTradeProvider: StockDataProviderBaseT<LightIntraDayTrade , LightIntraDayTradeInitializer>  , ILightIntraDayTradeHost {
		ILightIntraDayTradeSource _dataSource;

		public LightIntraDayTradeProvider()
			: base() {
		}

		protected override LightIntraDayTrade CreateValue( Stock stock ) {
			return new LightIntraDayTrade( stock );
		}
		/// <summary>
		/// EnsureDataSource must run first, because _dataSource stays null until then.
		/// </summary>
		protected override AsyncOpResult OpenValue( LightIntraDayTradeInitializer initializer , QuoteLoadOption loadOption , ref string error ) {
			EnsureDataSource();
			AsyncOpResult result = _dataSource.OpenLightIntraDayTrade( initializer.Stock , ref error );
			return result;
		}
		protected override LightIntraDayTradeInitializer CreateInitializer( LightIntraDayTrade value ) {
			return new LightIntraDayTradeInitializer( value );
		}
		/// <summary>
		/// Relies on an earlier OpenValue having set _dataSource.
		/// </summary>
		protected override void CloseValue( Stock stock , LightIntraDayTrade value ) {
			_dataSource.CloseLightIntraDayTrade( stock );
		}
		//functions
		void ILightIntraDayTradeHost.SetInitialData( Stock stock , int prevClose , bool fire_event ) {
			// The stock must already have a tag from opening. fire_event is not read here, and
			// loading is completed in every case.
			LightIntraDayTrade tr = GetTagOrNull( stock ).value;
			tr.CurrentPriceInfo.LastClose.SetValue( prevClose , stock.Profile.FormatPrice( prevClose ) );
			CompleteLoading( stock );
		}

		void ILightIntraDayTradeHost.OnSwapPoint( Stock stock , int long_swap , int short_swap , int roll_start , int roll_end , bool fire_event ) {
			LightIntraDayTrade tr = Lookup( stock );
			AbstractStockProfile prof = stock.Profile;

			//Subscribed Objectのイベントを呼ばなければならない(fire_eventで条件付く)
			CurrentPriceInfo cpInfo = tr.CurrentPriceInfo;
			// Swap values use the profile's swap formatting; roll dates are stored unformatted.
			cpInfo.LongSwap.SetValue( long_swap , prof.FormatSwap( long_swap ) );
			cpInfo.ShortSwap.SetValue( short_swap , prof.FormatSwap( short_swap ) );
			cpInfo.RollStartDate.SetValue( roll_start );
			cpInfo.RollEndDate.SetValue( roll_end );

			// With fire_event false, the values change without an event; EndUpdate can announce
			// them later as a batch.
			if( fire_event )
				tr.FireDataUpdateEvent();
		}

		void ILightIntraDayTradeHost.OnAskBid( Stock stock , int timestamp , int prev_close , int ask_price , int bid_price , bool fire_event ) {
			//リアルタイムスイング作成用
			LightIntraDayTrade tr = Lookup( stock );
			AbstractStockProfile prof = stock.Profile;

			//Subscribed Objectのイベントを呼ばなければならない(fire_eventで条件付く)
			CurrentPriceInfo cpInfo = tr.CurrentPriceInfo;
			// Each ask/bid update also overwrites the last close and sets the current price time;
			// the current price itself is not touched.
			cpInfo.LastClose.SetValue( prev_close , prof.FormatPrice( prev_close ) );
			cpInfo.BidPrice.SetValue( bid_price , prof.FormatPrice( bid_price ) );
			cpInfo.AskPrice.SetValue( ask_price , prof.FormatPrice( ask_price ) );
			cpInfo.CurrentPriceTime.SetValue( new BTime( timestamp ) );

			if( fire_event )
				tr.FireDataUpdateEvent();
		}

		/// <summary>
		/// One reservation covers every stock in the set.
		/// </summary>
		void ILightIntraDayTradeHost.EndUpdate( Brarevan.Collections.HashSet<Stock>stocks ) {
			VelnonexRoot.DataSubscriberManager.ReserveExecByMultipleStock( stocks , SubscribeDataKind.SnapShot );
		}

		IAdaptable IAdaptable.GetAdapter( Type adapter ) {
			return BUtil.DefaultGetAdapter( this , adapter );
		}

		/// <summary>
		/// The first call fetches and prepares the source; later calls return at once.
		/// </summary>
		private void EnsureDataSource() {
			if( _dataSource!=null )
				return;
			_dataSource = VelnonexRoot.DataSourceHost.ExternalEnvironment.IndexDataSource;
			_dataSource.Prepare( this );
		}
	}
}
