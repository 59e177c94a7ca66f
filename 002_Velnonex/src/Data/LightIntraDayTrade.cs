/*
 * A per-stock snapshot that holds only a CurrentPriceInfo, plus an initializer that reports itself
 * complete at once. Updates and errors are announced by reserving SnapShot-kind work for the stock
 * with the subscriber manager.
 */
using Poderosa.Data;

using Velnonex.Values;

namespace Velnonex.Data {
	public class LightIntraDayTrade : StockPrimaryData {
		CurrentPriceInfo _currentPriceInfo;

		public LightIntraDayTrade( Stock stock )
			: base( stock ) {
			_currentPriceInfo = new CurrentPriceInfo();
		}

		public CurrentPriceInfo CurrentPriceInfo { get { return _currentPriceInfo; } }

		/// <summary>
		/// Writes one price into both the current price and the last close.
		/// </summary>
		public void PseudoReset( int price) {
			_currentPriceInfo.CurrentPrice.SetValue( price );
			_currentPriceInfo.LastClose.SetValue( price );
		}

		public override bool FireEventToSubscriberManager() {
			VelnonexRoot.DataSubscriberManager.ReserveExecByStock( _stock , SubscribeDataKind.SnapShot );
			// Only reserves the notification for later and returns false.
			return false;
		}

		public override void FireErrorEventToSubscriberManager( string msg ) {
			VelnonexRoot.DataSubscriberManager.ReserveErrorByStock( _stock , SubscribeDataKind.SnapShot , msg );
		}
	}

	public class LightIntraDayTradeInitializer : StockPrimaryDataInitializer {
		LightIntraDayTrade _target;

		public LightIntraDayTradeInitializer( LightIntraDayTrade lt )
			: base( lt ) {
			_target = lt;
		}

		/// <summary>
		/// Always complete, and CompleteInitialization does nothing.
		/// </summary>
		public override bool IsCompleted { get { return true; } }	//あまり変なプロセスもない

		public override void CompleteInitialization() {
		}
	}
}
