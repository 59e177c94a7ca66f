/*
 * Contracts between intraday stream sources and their hosts. IPrimaryStreamDataBase is prepared
 * with a host site and terminated, and the tick source opens and closes tick data per stock. The
 * host base exposes the data-source host and the subscriber, marks preparation and open success or
 * failure, fires the initial data events, and connects. IIntraDayTradeHost receives initial price
 * info, ticks, FX ticks, completed quotes, open, high and low changes, best bid and ask, and swap
 * points.
 */
using System;
using Poderosa;
using Velnonex.Ordering;

using Velnonex.Values;
using System.Windows.Forms;

namespace Velnonex.Data {
    public interface IPrimaryStreamDataBase : IAdaptable {
        void Prepare(IPrimaryStreamDataHostBase site);
        void Terminate();
    }

    public interface IIntraDayDataSource : IPrimaryStreamDataBase, IAdaptable {   //内部的にはStockに依存しているが、すべての銘柄を知らない
        AsyncOpResult OpenTickData(Stock stock, ref string message);
        void CloseTickData(Stock stock);
    }

    public interface IIntraDayTradeHost : IPrimaryStreamDataHostBase, IAdaptable {   //これは銘柄が固定
        void OnConnectFailed(Stock stock, string message);
        void DynamicReset(Stock stock);

        //証券会社によって一括でティックデータを返すか、存在する過去１００本の部分だけ返すかが異なる
        void OnInitialPriceInfo(Stock stock , IntraDayTradeInitMode mode, int tickCount, InitialPriceInfo info);
        /// <summary>
        /// This overload has no tickCount; the other overload takes one as well.
        /// </summary>
        void OnInitialPriceInfo(Stock stock, IntraDayTradeInitMode mode, InitialPriceInfo info);

        void OnTickData(Stock stock, int index, int time, int price, int volume, double vwap);
        void OnFXTickData(Stock stock, int time, int price, int spread, int open, int high, int low);
        void OnFXTickDataBackTrack(Stock stock, int date, int time, int price, int spread, int open, int high, int low);

        void OnCompleteQuote(Stock stock, ConcreteQuote quote, Candle lastMinute);

        void OnOpenHighLow(Stock stock, OpenHighLow ohl, int time, int price, int spread);
        void OnBestBidAsk(Stock stock, Velnonex.Values.AskBid ask_bid, int price, int volume, SashineRemark remark);

        void OnSwapPoint(Stock stock, int long_swap, int short_swap, int roll_start, int roll_end);
    }

    /// <summary>
    /// Declared as flags, so warnings can be combined; None is zero.
    /// </summary>
    [Flags]
    public enum IntraDayTradeWarnings {
        None = 0x0,
        TickSpilled = 0x01
    }

    public interface IPrimaryStreamDataHostBase : IAdaptable {
        IDataSourceHost Host {get;}
        IDataSubscriber Subscriber { get; }

        void BeginPrepare();
        void OpenSuccess();
        void OpenFailed(string reason);
        void FireInitialDataEvents();

        AsyncOpResult Connect();
    }

    /// <summary>
    /// Passed to OnInitialPriceInfo to say whether initialization comes from ticks or from a quote.
    /// </summary>
    public enum IntraDayTradeInitMode {
        Ticks,
        Quote
    }
}
