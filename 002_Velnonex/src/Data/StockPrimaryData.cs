namespace Velnonex.Data {
    /// <summary>
    /// 銘柄ごとのデータ（日足セット、歩み値、気配など）の基底です。状態はDataChangeTagが持ちます。
    /// </summary>
    public abstract class StockPrimaryData {
        protected Stock _stock;
        private DataChangeTag _dataChangeTag;

        public StockPrimaryData(Stock stock) {
            _stock = stock;
            _dataChangeTag = new DataChangeTag();
        }

        public Stock Stock { get { return _stock; } }
        public DataChangeTag DataChangeTag { get { return _dataChangeTag; } }
        public PrimaryDataStatus DataStatus { get { return _dataChangeTag.Status; } }

        /// <summary>
        /// 更新回数を進めて、DataSubscriberManagerに通知を予約します。
        /// </summary>
        public void FireDataUpdateEvent() {
            _dataChangeTag.Increment();
            FireEventToSubscriberManager();
        }

        public abstract bool FireEventToSubscriberManager();
        public abstract void FireErrorEventToSubscriberManager(string msg);
    }
}
