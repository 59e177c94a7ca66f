/*
 * Holds the stock being shown and its realtime order board, and manages the subscription for that
 * stock. With no stock the status is Empty. After a subscribe request it is Loading, and
 * `SubscribeComplete` sets it to Complete once the board is looked up from `ItaProvider`. Changing
 * or clearing the stock removes the old realtime subscription first.
 */
using Velnonex.Data;
using Velnonex.Environment;

using Poderosa.Document;

namespace Velnonex.Chart {
    public class ItaDocument : VelnonexDocumentBase, IRealTimeDataSubscriber, IStockBasedDataSubscriber, IDataSubscriber {
        private Stock _stock;
        private RealtimeIta _realtimeIta;

        public ItaDocument(Stock stock) {
            Init(stock);
        }

        public void SetCurrentStock(Stock stock) {
            // Unsubscribes before `Init` replaces the stock.
            if (_stock != null)
                VelnonexRoot.DataSubscriberManager.RemoveRealTimeSubscriber(this);
            Init(stock);
        }

        public Stock Stock {
            get {
                return _stock;
            }
        }

        private void Init(Stock stock) {
            _stock = stock;
            if (stock == null) {
                // `RealTimeIta` is null unless the status is Complete, so readers check the status
                // first.
                _realtimeIta = null;
                _documentStatus = VelnonexDocumentStatus.Empty;
            } else {
                this._documentStatus = VelnonexDocumentStatus.Loading;
                VelnonexRoot.DataSubscriberManager.AddRealtimeSubscriber(this, new SubscribeRequest(stock, SubscribeDataKind.Ita));
            }
        }

        //Disposeデリゲートの消去など、ドキュメントが使用するリソースを開放
        public void Dispose() {
            if (_stock != null)
                VelnonexRoot.DataSubscriberManager.RemoveRealTimeSubscriber(this);
        }


        public RealtimeIta RealTimeIta {
            get {
                return _realtimeIta;
            }
        }



        #region for IRealTimeDataSubscriber
        int IRealTimeDataSubscriber.ThinningTime {
            get {
                // Zero thinning time.
                return 0;
            }
        }

        /// <summary>
        /// Does nothing; the control reads the board object that was looked up when the
        /// subscription completed.
        /// </summary>
        void IRealTimeDataSubscriber.RealTimeProcess(DataProcessArg arg) {
        }
        #endregion

        #region for IStockBasedDataSubscriber
        void IStockBasedDataSubscriber.NotifyPartialSubscribe(Stock stock, SubscribeDataKind kind, AsyncOpResult result) { }
        void IStockBasedDataSubscriber.NotifyStartReload() { }

        void IStockBasedDataSubscriber.SubscribeComplete() {
            // The board is assigned before the status becomes Complete, so Complete is never seen
            // without it.
            this._realtimeIta = VelnonexRoot.ItaProvider.Lookup(this._stock);
            this._documentStatus = VelnonexDocumentStatus.Complete;
        }
        void IStockBasedDataSubscriber.SubscribeFailed(string reason) {
            base.DefaultSubscribeFailed(reason);
        }

        #endregion
        #region for IDataSubscriber
        /// <summary>
        /// Returns the delegate stored in the base, which `ItaControl` sets in its constructor.
        /// </summary>
        DataThreadToMainThread Velnonex.Data.IDataSubscriber.NotifyDelegate {
            get {
                return this._notifyDelegate;
            }
        }
        #endregion
    } //end of class
}//end of namespace
