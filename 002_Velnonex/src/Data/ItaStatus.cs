namespace Velnonex.Data {
    /// <summary>
    /// ITA情報の「現状判定開始概要」情報を表します。
    /// </summary>
    public enum ItaStatus {
        OK,
        Yorimae, //寄前
        Kehai, //特別気配
        Hike //引け
    }
}
