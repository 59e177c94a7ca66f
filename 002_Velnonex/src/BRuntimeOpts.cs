/*
 * Holds process-wide runtime settings as public static fields that any code may read or overwrite,
 * with no locking. Most are on/off flags; MAX_PASSWORD_LENGTH caps login passwords at 10
 * characters, and USER_AGENT_STRING stays null until something assigns it.
 */
namespace Velnonex {
    public class BRuntimeOpts {
        /// <summary>HTTP/1.1リクエストのUser-Agentフィールドの内容</summary>
        public static string USER_AGENT_STRING;
        /// <summary>ログインパスワードとして可能な最大文字数</summary>
        public static int MAX_PASSWORD_LENGTH = 10;
        /// <summary>起動時にワークスペースを復元する</summary>
        public static bool RESTORE_SESSIONS = true;
        /// <summary>専用の月足データ提供元を使う</summary>
        public static bool USE_SPECIFIC_MONTHLY_QUOTE_PROVIDER = false;

        /// <summary>スクリーニングを許可するか</summary>
        public static bool ENABLE_JALDELIO_SCREENING = false;

        /// <summary>パスワードを保存する</summary>
        public static bool SAVE_PASSWORD = true;

        /// <summary>アラート機能のデモを表示する</summary>
        public static bool ENABLE_ALERT_DEMO = false;

        /// <summary>ハートビートのトレース</summary>
        public static bool TRACE_HEARTBEAT = false;

        /// <summary>デバッグコマンドを使用するかどうか</summary>
        public static bool TRACE_DEBUG_COMMAND = false;
    }
}
