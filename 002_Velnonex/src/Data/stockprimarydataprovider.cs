/*
 * Reference-counted, per-stock cache of primary data objects; subclasses supply creation, opening
 * and closing. Open returns existing data when ready, reports Async while loading, and otherwise
 * creates a value and initializer and calls OpenValue. A Failed result or an exception removes the
 * entry and marks the value errored. Asynchronous loads end in CompleteLoading or FailLoading,
 * which set the status, call ResultNotifier and fire the value's events. Release closes a value
 * only once its count reaches zero while loaded, and a load that finishes with a zero count is
 * closed in CompleteLoading.
 */
using System;
using System.Collections.Generic;

namespace Velnonex.Data {

    public class InitialPriceInfo {
        public const int INVALID_SWAP = 0x7fffffff;
        public int lastCloseDate;
        public int lastCloseValue;

        public int creditLong;
        public int creditShort;

        public int currentPrice;
        public int currentPriceTime;
        public int currentVolume;

        public double currentVWAP;
        public double currentTotalAmount;

        public int longSwap;
        public int shortSwap;
    }

    public abstract class StockDataProviderBaseT<PD, INIT> where PD : StockPrimaryData where INIT : IStockPrimaryDataInitializer {
        protected class StockTag {
            public Stock stock;
            /// <summary>
            /// Number of Open calls not yet matched by Release. Reload keeps it, so existing
            /// holders stay counted on the new value.
            /// </summary>
            public int count;
            public PD value;
            public INIT initializer;
        }

        protected Dictionary<Stock, StockTag> _data;
        private ResultNotifierDeleagate _notifier;

        protected abstract PD CreateValue(Stock stock);
        protected abstract INIT CreateInitializer(PD value);
        protected abstract AsyncOpResult OpenValue(INIT initializer, QuoteLoadOption loadOption, ref string error);
        protected abstract void CloseValue(Stock stock, PD value);

        public StockDataProviderBaseT() {
            _data = new Dictionary<Stock, StockTag>();
        }
        /// <summary>
        /// Returns null both when the stock is absent and when its data is still loading or in
        /// error.
        /// </summary>
        public PD Lookup(Stock stock) {
            lock (this) {
                StockTag t = GetTagOrNull(stock);
                return t == null || !t.value.DataChangeTag.IsOK ? null : t.value;
            }
        }

        public delegate void ResultNotifierDeleagate(Stock stock, AsyncOpResult result, string msg); //非同期から接続エラーが発生した時に必要
        public ResultNotifierDeleagate ResultNotifier { get { return _notifier; } set { _notifier = value; } }

        //TimeAndSaleの場合によってはAsync
        public AsyncOpResult Open(Stock stock, ref PD value, ref string message) {
            lock (this) {
                // GetTagOrNull also locks this; Monitor allows the same thread to re-enter.
                StockTag t = GetTagOrNull(stock);
                if (t != null) {
                    PrimaryDataStatus s = t.value.DataStatus;
                    if (s == PrimaryDataStatus.OK) {
                        value = t.value;
                        t.count++;
                        return AsyncOpResult.Succeeded; //既にVALID
                    }
                    else if (s == PrimaryDataStatus.Preparing) {
                        t.count++;
                        return AsyncOpResult.Async; //ロード中
                    }
                    else {
                        _data.Remove(stock); //使えないデータは削除
                    }
                }

                //新規OPEN
                value = CreateValue(stock);
                t = new StockTag();
                t.stock = stock;
                t.count = 1;
                t.initializer = CreateInitializer(value);
                t.value = value;
                _data.Add(stock, t);
                try {
                    // A first open may use the cache, whereas Reload passes AllowComm only.
                    AsyncOpResult r = OpenValue(t.initializer, QuoteLoadOption.AllowComm | QuoteLoadOption.AllowCache, ref message);
                    if (r == AsyncOpResult.Failed) {
                        _data.Remove(stock);
                        value = null;
                        t.value.DataChangeTag.SetErrorStatus(message);
                    }
                    else if (r == AsyncOpResult.Async) {
                        // Preparing makes later Open calls count up and return Async, and it keeps
                        // Release from closing the value mid-load.
                        t.value.DataChangeTag.SetStatus(PrimaryDataStatus.Preparing);
                    }
                    return r;
                }
                catch (Exception ex) {
                    _data.Remove(stock);
                    value = null;
                    message = ex.Message;
                    t.value.DataChangeTag.SetErrorStatus(message);
                    return AsyncOpResult.Failed;
                }
            }
        }

        public void Release(Stock stock) {
            lock (this) {
                StockTag t = GetTagOrNull(stock);
                if (t == null) return;

                // The count drops even while loading. When it reaches zero during Preparing, the
                // entry stays so CompleteLoading can close it.
                t.count--;
                if (t.count == 0 && t.value.DataStatus == PrimaryDataStatus.OK) { //無条件にCloseSomethingを呼ぶと非同期の実行中（t.value.DataChangeTagがPreparing）にキャンセルされてしまうので if で条件を追加した
                    //Open中に切断するとPrepareが中途半端な状態。切断中はRELEASEできないはず
                    CloseValue(stock, t.value); //Valueの個々の問題なのでValueが常にCloseする
                    _data.Remove(stock);
                }
            }
        }

        public AsyncOpResult Reload(Stock stock, ref PD value, ref string message) {
            lock (this) {
                StockTag t = GetTagOrNull(stock);
                // An absent or errored entry falls back to Open. A loaded one gets a fresh value
                // and initializer while keeping its tag and count.
                if (t == null || t.value.DataStatus == PrimaryDataStatus.Error) { //存在しなかった場合はOpenするのみ
                    return this.Open(stock, ref value, ref message);
                }
                else {
                    if (t.value.DataStatus == PrimaryDataStatus.Preparing) { //非同期更新中は受け付けない
                        message = "重複リロードはできません";
                        return AsyncOpResult.Failed;
                    }

                    //新規OPEN
                    value = CreateValue(stock);
                    t.initializer = CreateInitializer(value);
                    t.value = value;
                    try {
                        AsyncOpResult r = OpenValue(t.initializer, QuoteLoadOption.AllowComm, ref message);
                        if (r == AsyncOpResult.Failed) {
                            _data.Remove(stock);
                            value = null;
                            t.value.DataChangeTag.SetErrorStatus(message);
                        }
                        else if (r == AsyncOpResult.Async) {
                            t.value.DataChangeTag.SetStatus(PrimaryDataStatus.Preparing);
                        }
                        return r;
                    }
                    catch (Exception ex) {
                        _data.Remove(stock);
                        value = null;
                        message = ex.Message;
                        t.value.DataChangeTag.SetErrorStatus(message);
                        return AsyncOpResult.Failed;
                    }
                }
            }
        }

        //タイムアウト接続エラーの後呼ばれる
        public void PurgeWaitingData() {
            lock (this) {
                // Targets are gathered first because FailLoading removes entries from _data, which
                // cannot change while it is being enumerated.
                List<StockTag> purge_target = new List<StockTag>();
                foreach (KeyValuePair<Stock, StockTag> kv in _data) {
                    if (kv.Value.value.DataStatus == PrimaryDataStatus.Preparing)
                        purge_target.Add(kv.Value);
                }
                foreach (StockTag t in purge_target) {
                    FailLoading(t.stock, "接続が切れました");
                }
            }
        }

        protected StockTag GetTagOrNull(Stock stock) {
            lock (this) {
                StockTag t;
                return _data.TryGetValue(stock, out t) ? t : null;
            }
        }
        public void ClearAll() {
            // Entries are dropped without calling CloseValue.
            _data.Clear(); //利用できるコネクションがゼロになった場合呼ばれる
        }

        protected void CompleteLoading(Stock stock) {
            StockTag t = GetTagOrNull(stock);
            t.value.DataChangeTag.SetStatus(PrimaryDataStatus.OK);
            // A zero count means every holder released during loading, so the value is closed and
            // removed instead of announced.
            if (t.count == 0) { //Listを開いた直後に削除したために既にtagがなくなったケース
                CloseValue(stock, t.value);
                _data.Remove(stock);
            }
            else {
                if (_notifier != null)
                    _notifier(stock, AsyncOpResult.Succeeded, null);
                t.value.FireDataUpdateEvent();
            }
        }
        protected void FailLoading(Stock stock, string msg) {
            // The notifier runs before the status is set and the entry is removed. The error event
            // fires last.
            StockTag t = GetTagOrNull(stock);
            if (_notifier != null)
                _notifier(stock, AsyncOpResult.Failed, msg);
            t.value.DataChangeTag.SetErrorStatus(msg); //_notifierの場合は通信モジュールベースの接続エラー通知とはことなり
            _data.Remove(stock);
            t.value.FireErrorEventToSubscriberManager(msg);
        }

        // IPrimaryStreamDataHostBase: ストリーム系のプロバイダが実装する。データソースが呼ぶ側の既定の動作
        public virtual IDataSourceHost Host { get { return VelnonexRoot.DataSourceHost; } }
        public virtual IDataSubscriber Subscriber { get { return null; } }
        public virtual void BeginPrepare() { }
        public virtual void OpenSuccess() { }
        public virtual void OpenFailed(string reason) { }
        public virtual void FireInitialDataEvents() { }
        public virtual AsyncOpResult Connect() { return AsyncOpResult.Succeeded; }
    }
}
