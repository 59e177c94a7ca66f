/*
 * OK and COMPLETED alias Succeeded, and BEGUN aliases Async; they share those values.
 */
namespace Velnonex.Data {
    /// <summary>
    /// 同期、非同期処理を区別するための結果列挙型です。
    /// </summary>
    public enum AsyncOpResult {
        Succeeded,
        Failed,
        Async,
        OK = Succeeded, COMPLETED = Succeeded, BEGUN = Async
    }
}
