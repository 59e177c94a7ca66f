namespace Velnonex
{
    /// <summary>
    /// デバッグ用のフラグ群
    /// </summary>
    internal static class BDebugOpts
    {
        /// <summary>
        /// 自動更新の何秒目なのかの情報をControllerBarに表示
        /// </summary>
        public static bool TRACE_TIME = false;
        
        /// <summary> DDE通信に関するリクエストのログ</summary>
        public static bool TRACE_DDE = false;

        /// <summary> MinutelyQuote周辺の動きのログ </summary>
        public static bool TRACE_MINUTELY_QUOTE = false;
        
        /// <summary>
        /// Primaryから入ってくるTimeAndSalesの監視
        /// </summary>
        public static bool TRACE_TIME_AND_SALES_FROM_PRIMARY = false;
        
        /// <summary>
        /// ランキング情報の仕分け
        /// </summary>
        public static bool TRACE_RANKINGVIEW_SPLIT = false;
        
        /// <summary>
        /// メモリキャッシュ作成時の時間とメモリ負荷
        /// </summary>
        public static bool TRACE_INDICATOR_CACHE = false;
        
        /// <summary>
        /// 新機構のDataSubscriberの起動ログ
        /// </summary>
        public static bool TRACE_DATA_SUBSCRIBER = false;

        /// <summary> オフライン時にもOrder関連を許可する
        /// </summary>
        public static bool UITEST_ALLOW_ORDER_IN_OFFLINE = true;
        
        /// <summary>
        /// QuoteProcの動きのログ
        /// </summary>
        public static bool TRACE_DATE_BASED_QUOTE = false;


    }
}
