/*
 * Provides RealtimeIta order books per stock and acts as host for the ita data source's callbacks.
 * Partial updates write single price levels into the ask and bid working books. EndItaUpdate then
 * either fires an update event, when the book is already OK, or completes initialization and
 * loading the first time. SetItaAll copies whole books level by level and ends through the same
 * EndItaUpdate path. The source is fetched and prepared on first open.
 */
using System;

using Poderosa;
using Poderosa.Data;

using Velnonex.Data;
using Velnonex.Values;

namespace Velnonex.Data {
	public class RealtimeItaProvider : StockDataProviderBaseT<RealtimeIta , RealtimeItaInitializer> , IItaDataHost {
		IItaDataSource _dataSource;

		protected override RealtimeIta CreateValue( Stock stock ) {
			// Book depth is chosen per stock by MarketUtil.ItaSize.
			return new RealtimeIta( stock , MarketUtil.ItaSize( stock ) );
		}

		protected override RealtimeItaInitializer CreateInitializer( RealtimeIta value ) {
			return new RealtimeItaInitializer( value );
		}

		protected override AsyncOpResult OpenValue( RealtimeItaInitializer initializer , QuoteLoadOption loadOption , ref string message ) {
			EnsureDataSource();
			AsyncOpResult result = _dataSource.OpenItaData( initializer.Stock , ref message );
			return result;
		}

		protected override void CloseValue( Stock stock , RealtimeIta value ) {
			_dataSource.CloseItaData( stock );
		}


		/// <summary>
		/// A connection failure from the source becomes a failed load for that stock, carrying the
		/// message.
		/// </summary>
		void IItaDataHost.OnConnectFailed( Stock stock , string message ) {
			FailLoading( stock , message );
		}

		//これで気配値が更新される
		void IItaDataHost.OnPartialItaData( Stock stock , AskBid askbid , int index , bool visible , int price , int volume , SashineRemark remark ) {
			StockTag tag = GetTagOrNull( stock );
			RealtimeIta ita = tag.value;
			// Levels at or past the ask book's size are dropped; the same bound is applied to bid
			// levels.
			if( index >= ita.AskWork.Size )	//いらない気配値がパケットに飛んでくる可能性もありうる
				return;
			
			//万が一配達完了なく二重目が飛んできた時，IPCOMはなおもこのSetを呼ぶことがあるらしい
			//更新途中に呼ばれるSetなので，一貫性はそんなに保証しなくてもよかろう
			Sashine s = ( askbid== AskBid .Ask )? ita.AskWork.SashineAt( index ):ita.BidWork.SashineAt( index );
			s.Visible = visible;
			s.Price = price;
			s.Volume = volume;
			s.Remark = remark;
		}

		//これでCook状態になるごとに(i.e. 始端,気配値発注数変わり時,perfect update後)に通知される
		void IItaDataHost.EndItaUpdate( Stock stock ) {
			//PerfectUpdateが初期化時に起こった時(通常)，Providerの支配する主にOnAfterAddを呼ばねばならない。０件銘柄に登録を続けることはできない
			//InitializerのCompleteを使うことにした
			StockTag tag = this.GetTagOrNull( stock );
			// Until the status is OK, the call goes through the initializer and CompleteLoading;
			// after that, each call only fires the data update event.
			if( tag.value.DataStatus==PrimaryDataStatus.OK )	//internalにやる。変わるだけでイベントを発火する
				tag.value.FireDataUpdateEvent();
			else {
				tag.initializer.CompleteInitialization();
				CompleteLoading( stock );
			}
		}


		//FIXED-Provider(IPCOM,MARKETSPEED用)
		void IItaDataHost.SetItaAll( Stock stock , Ita ask , Ita bid ) {
			StockTag tag = this.GetTagOrNull( stock );
			RealtimeIta safety = tag.value;
			// Copies AskWork.Size levels from each source book, including visibility, order count
			// and remark.
			for( int i = 0 , c = safety.AskWork.Size ; i<c ; i++ ) {
				//Ita生成直後のものをコピーするのであれば，pollutionの虞はないものと思える
				Sashine s = ask.SashineAt( i );
				safety.AskWork.SetDirect( i , s.Price , s.Volume , s.OrderCount , s.Remark , s.Visible );
				s = bid.SashineAt( i );
				safety.BidWork.SetDirect( i , s.Price , s.Volume , s.OrderCount , s.Remark , s.Visible );
			}
			( ( IItaDataHost )this ).EndItaUpdate( stock );
		}

		IAdaptable IAdaptable.GetAdapter( Type adapter ) {
			return BUtil.DefaultGetAdapter( this , adapter );
		}

		void EnsureDataSource() {
			if( _dataSource!=null )
				return;
			_dataSource = VelnonexRoot.DataSourceHost.ExternalEnvironment.ItaDataSource;
			_dataSource.Prepare( this );
		}
	}
}
