/*
 * Event kind given to IDataSourceHost.UpdateOrderStatus, from Accepted through Ignore.
 */
namespace Velnonex.Data {
    /// <summary>
    /// 連絡にあった部分注文の更新状態を意味する列挙型です。
    /// </summary>
    public enum OrderStatusEvent {
        Accepted,   
        Changed,
        Cancelled,
        Expired,
        Failed,
        Ignore
    }
}
