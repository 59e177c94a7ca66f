using Velnonex.Values;

namespace Velnonex.Data {
    /// <summary>
    /// 現在値、四本値、最良気配、出来高、スワップなどの板です。*MotionCountは表示側が変化を知るために読みます。
    /// </summary>
    public class CurrentPriceInfo {
        public readonly RealtimeInfoString<int> CurrentPrice = new RealtimeInfoString<int>();
        public readonly RealtimeInfoString<BTime> CurrentPriceTime = new RealtimeInfoString<BTime>();
        public readonly RealtimeInfoString<int> LastClose = new RealtimeInfoString<int>();
        public readonly RealtimeInfoString<BDate> LastCloseDate = new RealtimeInfoString<BDate>();
        public readonly RealtimeInfoString<int> Volume = new RealtimeInfoString<int>();
        public readonly RealtimeInfoString<double> VWAP = new RealtimeInfoString<double>();
        public readonly RealtimeInfoString<double> TotalAmount = new RealtimeInfoString<double>();
        public readonly RealtimeInfoString<int> CreditLongVolume = new RealtimeInfoString<int>();
        public readonly RealtimeInfoString<int> CreditShortVolume = new RealtimeInfoString<int>();
        public readonly RealtimeInfoString<int> OpenPrice = new RealtimeInfoString<int>();
        public readonly RealtimeInfoString<int> HighPrice = new RealtimeInfoString<int>();
        public readonly RealtimeInfoString<int> LowPrice = new RealtimeInfoString<int>();
        public readonly RealtimeInfoString<BTime> OpenTime = new RealtimeInfoString<BTime>();
        public readonly RealtimeInfoString<BTime> HighTime = new RealtimeInfoString<BTime>();
        public readonly RealtimeInfoString<BTime> LowTime = new RealtimeInfoString<BTime>();
        public readonly RealtimeInfoString<int> AskPrice = new RealtimeInfoString<int>();
        public readonly RealtimeInfoString<int> AskVolume = new RealtimeInfoString<int>();
        public readonly RealtimeInfoString<int> BidPrice = new RealtimeInfoString<int>();
        public readonly RealtimeInfoString<int> BidVolume = new RealtimeInfoString<int>();
        public readonly RealtimeInfoString<int> LongSwap = new RealtimeInfoString<int>();
        public readonly RealtimeInfoString<int> ShortSwap = new RealtimeInfoString<int>();
        public readonly RealtimeInfoString<int> RollStartDate = new RealtimeInfoString<int>();
        public readonly RealtimeInfoString<int> RollEndDate = new RealtimeInfoString<int>();

        public int TickMotionCount {
            get { return CurrentPrice.UpdateCount; }
        }
        public int OHLMotionCount {
            get { return OpenPrice.UpdateCount + HighPrice.UpdateCount + LowPrice.UpdateCount; }
        }
        public int BestBidAskMotionCount {
            get { return AskPrice.UpdateCount + AskVolume.UpdateCount + BidPrice.UpdateCount + BidVolume.UpdateCount; }
        }

        /// <summary>
        /// すべての項目を空にします。項目のオブジェクトはそのままです。
        /// </summary>
        public void Reset() {
            foreach (System.Reflection.FieldInfo f in typeof(CurrentPriceInfo).GetFields())
                ((RealtimeInfoStringBase)f.GetValue(this)).SetEmpty();
        }
    }
}
