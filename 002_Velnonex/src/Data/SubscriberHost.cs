using System;
using Velnonex.Values;

namespace Velnonex.Data {
    /// <summary>
    /// DataSubscriberManagerの待ち行列に入る購読者の入れ物です。ExecuteInDataThreadはデータスレッドで呼ばれ、
    /// trueを返すと登録が解除されます。
    /// </summary>
    public abstract class SubscriberHost {
        private IDataSubscriber _subscriber;
        private int _reserveTime;
        private Exception _lastException;

        protected SubscriberHost(IDataSubscriber subscriber) {
            _subscriber = subscriber;
        }

        public IDataSubscriber Subscriber { get { return _subscriber; } }
        /// <summary>
        /// 予約した時刻（TimeManager.GetCurrentTimeMillis）。間引きに使われます。
        /// </summary>
        public int ReserveTime { get { return _reserveTime; } set { _reserveTime = value; } }
        public Exception LastException { get { return _lastException; } }

        public bool ExecuteInDataThread(BTime time) {
            try {
                return Execute(time);
            }
            catch (Exception ex) {
                _lastException = ex;
                throw;
            }
        }

        protected abstract bool Execute(BTime time);
    }
}
