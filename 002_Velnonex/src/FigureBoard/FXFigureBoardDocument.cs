/*
 * Holds the currency pairs a realtime rate board shows and manages their realtime snapshot
 * subscription. Data notifications are moved onto the main thread so the session's view can
 * refresh there.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using Velnonex.Data;
using Velnonex.Environment;

using Poderosa.Xml;

namespace Velnonex.FigureBoard {
	internal class FXFigureBoardDocument : VelnonexDocumentBase, IRealTimeDataSubscriber {

		private FXFigureBoardSession _session;
		private List<Stock> _stocks;	//現在選ばれている通貨ペアのリスト

		//realtimeデータ
		private SubscribeRequest _subscribeRequest;

		public FXFigureBoardDocument(FXFigureBoardSession session) {
			_session = session;
			// The base class uses this delegate to hop from the data thread to the main thread,
			// where NotifyToMainThread refreshes the view.
			_notifyDelegate = new DataThreadToMainThread(NotifyToMainThread);
		}

		private void AddDemoStock(string code) {
			_stocks.Add(VelnonexRoot.GlobalStockCollection.FindExact(code).Primary);
		}

		public List<Stock> GetStockList() {
			return _stocks;
		}


		public IEnumerable<Stock> Items {
			get {
				return _stocks;
			}
		}

		//mainスレッドで呼ばれる
		private void NotifyToMainThread() {
			// Skips the refresh while the view has no container control yet.
			System.Windows.Forms.Control ctrl = _session.ViewContent.ContainerControl;
			if (ctrl != null) {
				_session.ViewContent.DataUpdate();
			}
		}

		public void StartSubscribe(List<Stock> stocks) {

			// Copies the list so later edits by the caller do not change what the document tracks.
			// An empty list registers no subscription at all.
			_stocks = new List<Stock>(stocks);		
			_subscribeRequest = _stocks.Count == 0 ? null: new SubscribeRequest(_stocks.ToArray(), SubscribeDataKind.SnapShot);
			// Resetting the status to Loading lets SubscribeComplete run its one-time work again
			// for each new set of stocks.
			_documentStatus = VelnonexDocumentStatus.Loading;

			if (_subscribeRequest != null)
				VelnonexRoot.DataSubscriberManager.AddRealtimeSubscriber(this, _subscribeRequest);
		}

		public void TerminateSubscribe() {

			//実時間サブスクリプション解除
			if (_subscribeRequest != null) {
				VelnonexRoot.DataSubscriberManager.RemoveRealTimeSubscriber(this);
				_subscribeRequest = null;
			}
		}

		public void Dispose() {
		}

		//デフォルト実装
		public int ThinningTime {
			get {
				return 0;
			}
		}

		public void RealTimeProcess(DataProcessArg arg) {
		}
		void IStockBasedDataSubscriber.NotifyPartialSubscribe(Stock stock, SubscribeDataKind kind, AsyncOpResult result) {
		}
		void IStockBasedDataSubscriber.NotifyStartReload() {
		}

		public void SubscribeComplete() {
			if (_documentStatus == VelnonexDocumentStatus.Complete)
				return;	//二回目以降は無視

			// Asks the view to rebuild its UI from the now-complete data before the status is
			// marked Complete.
			_session.ViewContent.SetInitUIRequired();
			_documentStatus = VelnonexDocumentStatus.Complete;
		}

		public void SubscribeFailed(string reason) {
			BUtil.ShowWarningMessageBox(reason);
			DefaultSubscribeFailed(reason);	
		}
	}
}
