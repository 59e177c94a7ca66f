/*
 * Product category passed to IDataSourceHost trade and order-status notifications.
 */
namespace Velnonex.Data {
    public enum OrderStatusCodeCategory {
        Stock,
        Future,
        Option
    }
}
