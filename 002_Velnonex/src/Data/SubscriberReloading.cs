/*
 * Reloads one subscriber through the subscriber manager, but only when no other subscriber is
 * still loading; otherwise it shows a warning and does nothing.
 */
namespace Velnonex.Data {
	public class SubscriberReloading {
		private IRealTimeDataSubscriber _subscriber;
		public SubscriberReloading(IRealTimeDataSubscriber subscriber) {
			_subscriber = subscriber;
		}

		public void StartReload() {
			if(VelnonexRoot.DataSubscriberManager.LoadingSubscriberExists) {
				BUtil.ShowWarningMessageBox("ロード中のデータがあるため新規のリロードはできません");
				return;
			}

			VelnonexRoot.DataSubscriberManager.ReloadSubscriber(_subscriber);
		}


	
	}
}
