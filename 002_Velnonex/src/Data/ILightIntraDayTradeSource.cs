/*
 * A light intraday source opens and closes streams per stock. Its host takes the initial previous
 * close, swap points and ask and bid updates, each with fire_event choosing whether an event is
 * raised, and EndUpdate with a set of stocks.
 */
using Poderosa;

namespace Velnonex.Data {
    public interface ILightIntraDayTradeSource : IPrimaryStreamDataBase, IAdaptable {
        AsyncOpResult OpenLightIntraDayTrade(Stock stock, ref string message);
        void CloseLightIntraDayTrade(Stock stock);
    }

    public interface ILightIntraDayTradeHost : IPrimaryStreamDataHostBase, IAdaptable {
        void SetInitialData(Stock stock, int prevClose, bool fire_event);
        void OnSwapPoint(Stock stock, int long_swap, int short_swap, int roll_start, int roll_end, bool fire_event);
        void OnAskBid(Stock stock, int timestamp, int prev_close, int ask_price, int bid_price, bool fire_event);
        void EndUpdate(Brarevan.Collections.HashSet<Stock> stocks);
    }
}
