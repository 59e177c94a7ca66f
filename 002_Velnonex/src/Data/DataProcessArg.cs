using Velnonex.Values;

namespace Velnonex.Data {
    /// <summary>
    /// データスレッドが1回の処理で使う時刻です。
    /// </summary>
    public class DataProcessArg {
        private BTime _localTime;

        public DataProcessArg(BTime localTime) {
            _localTime = localTime;
        }

        public BTime LocalTime { get { return _localTime; } }
    }
}
