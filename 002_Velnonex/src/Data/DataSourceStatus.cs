/*
 * Data source states: Empty, Disconnected, Offline or Connected.
 */
namespace Velnonex.Data {
    /// <summary>
    /// データソースの現在の状態の種類
    /// </summary>
    public enum DataSourceStatus {
        Empty,
        Disconnected,
        Offline,

        Connected,
    }
}
