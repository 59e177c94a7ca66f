/*
 * Ita data source: opens and closes ita data per stock, on top of Prepare and Terminate.
 */
using Poderosa;
using Velnonex.Ordering;

namespace Velnonex.Data {
    public interface IItaDataSource : IPrimaryStreamDataBase, IAdaptable {   //内部的にはStockに依存しているが、すべての銘柄を知らない
        AsyncOpResult OpenItaData(Stock stock, ref string message);
        void CloseItaData(Stock stock);
    }
}
