using Velnonex.Values;

namespace Velnonex.Data {
    /// <summary>
    /// IRealTimeDataSubscriberの入れ物です。条件がそろって最初の実行で結果を伝え、以後はRealTimeProcessを呼びます。
    /// </summary>
    public class RealTimeSubscriberHost : StockBasedSubscriberHost {
        public RealTimeSubscriberHost(IRealTimeDataSubscriber subscriber, SubscribeRequest request) : base(subscriber, request) {
        }

        public PrimaryDataStatus Status { get { return _status; } }
        public bool IsReadyToExecute { get { return _status == PrimaryDataStatus.OK; } }

        public bool ProcessRequired(Stock stock, SubscribeDataKind kind) {
            for (int i = 0; i < _request.Count; i++) {
                if (_request.StockAt(i) == stock && _request.KindAt(i) == kind)
                    return true;
            }
            return false;
        }

        public bool ProcessRequiredForAnyStock(Brarevan.Collections.HashSet<Stock> stocks, SubscribeDataKind kind) {
            for (int i = 0; i < _request.Count; i++) {
                if (_request.KindAt(i) == kind && stocks.Contains(_request.StockAt(i)))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// ロード待ちだった組はプロバイダから外されているので、Release不要の印をつけます。
        /// 次のデータスレッドでの実行でSubscribeFailedが呼ばれます。
        /// </summary>
        public void SetErrorStatus(Stock stock, string message) {
            _status = PrimaryDataStatus.Error;
            _errorMessage = message;
            _resultCalled = false;
            for (int i = 0; i < _request.Count; i++) {
                if (_request.StockAt(i) == stock && _results[i] == AsyncOpResult.Async) {
                    _results[i] = AsyncOpResult.Failed;
                    _opened[i] = false;
                }
            }
        }

        protected override bool Execute(BTime time) {
            if (!_resultCalled) {
                if (_status == PrimaryDataStatus.OK || _status == PrimaryDataStatus.Error)
                    CallSubscribeResult();
            }
            else if (_status == PrimaryDataStatus.OK)
                ((IRealTimeDataSubscriber)Subscriber).RealTimeProcess(new DataProcessArg(time));
            return false;
        }
    }
}
