/*
 * Contracts that objects implement to receive data-source events. IStockBasedDataSubscriber hears
 * overall subscribe success or failure, per-stock partial results for each SubscribeDataKind, and
 * the start of a reload. IPeriodicalDataSubscriber is processed on an interval.
 * IRealTimeDataSubscriber adds real-time processing under a thinning time to the stock-based
 * callbacks. Both processing calls receive a DataProcessArg.
 */
using Poderosa.Util;

namespace Velnonex.Data {
    /// <summary>
    /// ITradeDataSourceからバックグラウンド通知する際に常に実行されるデリゲートの型
    /// </summary>
    public delegate void DataThreadToMainThread();

    /// <summary>
    /// ITradeDataSourceのイベントを受ける側のオブジェクトが実装するインタフェイスです。
    /// </summary>
    public interface IDataSubscriber {
        /// <summary>
        /// ITradeDataSourceからバックグラウンド通知する際に常に実行されるデリゲートを取得します。
        /// </summary>
        DataThreadToMainThread NotifyDelegate { get ; }
    }

    /// <summary>
    /// IStockBasedDataSubscriberは、銘柄に関連する情報の通知を受けます。
    /// </summary>
    public interface IStockBasedDataSubscriber : IDataSubscriber {
        void SubscribeComplete();
        void SubscribeFailed(string reason);

        /// <summary>
        /// result reports, for one stock and one data kind, whether that part succeeded, failed or
        /// went asynchronous.
        /// </summary>
        void NotifyPartialSubscribe(Stock stock, SubscribeDataKind kind, AsyncOpResult result);

        void NotifyStartReload();
    }

    /// <summary>
    /// リアルタイム性を意識せず、定期的に更新を行います。
    /// </summary>
    public interface IPeriodicalDataSubscriber : IDataSubscriber {
        int IntervalSec { get; }  //呼び出しの最短間隔（秒）  さほど正確ではない
        void PeriodicalProcess(DataProcessArg arg);
    }

    /// <summary>
    /// リアルタイムの更新通知を受けます
    /// </summary>
    public interface IRealTimeDataSubscriber : IStockBasedDataSubscriber, IDataSubscriber {
        /// <summary>
        /// 間引き間隔を取得します（秒）
        /// </summary>
        int ThinningTime { get; }
        /// <summary>
        /// リアルタイムで情報が来た時
        /// </summary>
        /// <param name="arg"></param>
        void RealTimeProcess(DataProcessArg arg);
    }
}
