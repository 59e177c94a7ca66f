/*
 * Collects stock profiles into a list through AddStock.
 */
using Poderosa;

namespace Velnonex.Data {
    /// <summary>
    /// 銘柄リストを構成するのに役立つインターフェイス
    /// </summary>
    public interface IStockListConstructor : IAdaptable {
        void AddStock(AbstractStockProfile stock);
    }
}
