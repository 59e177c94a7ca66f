namespace Velnonex.Data {
    /// <summary>
    /// 購読要求の（銘柄、種類）の組をそれぞれのプロバイダでOpenし、全部がそろったかどうかを判定します。
    /// 状態はPreparing（非同期のロード待ち）からOKかErrorになります。
    /// </summary>
    public abstract class StockBasedSubscriberHost : SubscriberHost {
        private enum Op { Open, Reload, Release, Lookup }

        protected SubscribeRequest _request;
        protected AsyncOpResult[] _results;
        protected bool[] _opened;
        protected PrimaryDataStatus _status;
        protected string _errorMessage;
        protected bool _resultCalled;

        protected StockBasedSubscriberHost(IStockBasedDataSubscriber subscriber, SubscribeRequest request) : base(subscriber) {
            _request = request;
            _results = new AsyncOpResult[request.Count];
            _opened = new bool[request.Count];
            _status = PrimaryDataStatus.Initial;
        }

        private IStockBasedDataSubscriber StockBasedSubscriber {
            get { return (IStockBasedDataSubscriber)Subscriber; }
        }

        /// <summary>
        /// まだOpenしていない組はOpenし、非同期で待っている組はロードが終わったかを見ます。
        /// 一つでも失敗すればFailed、待ちが残ればAsync、そうでなければSucceededです。
        /// </summary>
        public AsyncOpResult CheckCondition() {
            for (int i = 0; i < _request.Count; i++) {
                if (!_opened[i])
                    OpenPair(i, Op.Open);
                else if (_results[i] == AsyncOpResult.Async && Call(i, Op.Lookup) == AsyncOpResult.Succeeded) {
                    _results[i] = AsyncOpResult.Succeeded;
                    StockBasedSubscriber.NotifyPartialSubscribe(_request.StockAt(i), _request.KindAt(i), AsyncOpResult.Succeeded);
                }
            }
            return UpdateStatus();
        }

        /// <summary>
        /// 全体の結果（SubscribeCompleteかSubscribeFailed）を購読者に伝えます。
        /// </summary>
        public void CallSubscribeResult() {
            _resultCalled = true;
            if (_status == PrimaryDataStatus.Error)
                StockBasedSubscriber.SubscribeFailed(_errorMessage);
            else
                StockBasedSubscriber.SubscribeComplete();
        }

        /// <summary>
        /// Openしてある組はReloadし、そうでない組は新たにOpenします。
        /// </summary>
        public AsyncOpResult StartReload() {
            _resultCalled = false;
            _errorMessage = null;
            StockBasedSubscriber.NotifyStartReload();
            for (int i = 0; i < _request.Count; i++)
                OpenPair(i, _opened[i] ? Op.Reload : Op.Open);
            return UpdateStatus();
        }

        /// <summary>
        /// Openしてある組をすべてReleaseします。何度呼んでもかまいません。
        /// </summary>
        public void CleanupConnection() {
            for (int i = 0; i < _request.Count; i++) {
                if (_opened[i]) {
                    Call(i, Op.Release);
                    _opened[i] = false;
                }
            }
        }

        private void OpenPair(int i, Op op) {
            string message = "";
            AsyncOpResult r = Call(i, op, ref message);
            _opened[i] = r != AsyncOpResult.Failed;
            _results[i] = r;
            if (r == AsyncOpResult.Failed)
                _errorMessage = message;
            StockBasedSubscriber.NotifyPartialSubscribe(_request.StockAt(i), _request.KindAt(i), r);
        }

        private AsyncOpResult UpdateStatus() {
            AsyncOpResult result = AsyncOpResult.Succeeded;
            foreach (AsyncOpResult r in _results) {
                if (r == AsyncOpResult.Failed) {
                    result = AsyncOpResult.Failed;
                    break;
                }
                if (r == AsyncOpResult.Async)
                    result = AsyncOpResult.Async;
            }
            if (result == AsyncOpResult.Failed) {
                _status = PrimaryDataStatus.Error;
                CleanupConnection();
            }
            else
                _status = result == AsyncOpResult.Async ? PrimaryDataStatus.Preparing : PrimaryDataStatus.OK;
            return result;
        }

        private AsyncOpResult Call(int i, Op op) {
            string message = "";
            return Call(i, op, ref message);
        }

        private AsyncOpResult Call(int i, Op op, ref string message) {
            Stock s = _request.StockAt(i);
            switch (_request.KindAt(i)) {
                case SubscribeDataKind.Daily:
                    return Call(VelnonexRoot.DateBasedQuoteProvider, s, op, ref message);
                case SubscribeDataKind.Hourly:
                    return Call(VelnonexRoot.HourlyBasedQuoteProvider, s, op, ref message);
                case SubscribeDataKind.Monthly:
                    return Call(VelnonexRoot.MonthlyBasedQuoteProvider, s, op, ref message);
                case SubscribeDataKind.Ita:
                    return Call(VelnonexRoot.ItaProvider, s, op, ref message);
                case SubscribeDataKind.SnapShot:
                    return Call(VelnonexRoot.LightIntraDayTradeProvider, s, op, ref message);
                default: //IntraDay, Tick_VolOnly
                    return Call(VelnonexRoot.IntraDayTradeProvider, s, op, ref message);
            }
        }

        private static AsyncOpResult Call<PD, INIT>(StockDataProviderBaseT<PD, INIT> provider, Stock s, Op op, ref string message)
            where PD : StockPrimaryData where INIT : IStockPrimaryDataInitializer {
            PD value = null;
            switch (op) {
                case Op.Open:
                    return provider.Open(s, ref value, ref message);
                case Op.Reload:
                    return provider.Reload(s, ref value, ref message);
                case Op.Release:
                    provider.Release(s);
                    return AsyncOpResult.Succeeded;
                default:
                    return provider.Lookup(s) != null ? AsyncOpResult.Succeeded : AsyncOpResult.Async;
            }
        }
    }
}
