using Velnonex.Values;

namespace Velnonex.Data {
    /// <summary>
    /// 銘柄の一日の立会を区間（セクション）の並びで表し、時刻と1分足の位置を対応させます。
    /// 株式は前場・後場、先物は夜間・前場・後場、通貨は0時から24時の一区間です。
    /// </summary>
    public class MarketOpenTimeRange {
        private int[] _start;
        private int[] _end;

        private MarketOpenTimeRange(int[] start, int[] end) {
            _start = start;
            _end = end;
        }

        public static MarketOpenTimeRange GetFor(Stock stock) {
            if (stock.Profile.IsCurrency)
                return new MarketOpenTimeRange(new int[] { 0 }, new int[] { 86400 });
            StockExchange ex = stock.Market;
            int[] start = { MarketUtil.GetZenbaOpenTime(ex).AsInt(), MarketUtil.GetGobaOpenTime(ex).AsInt() };
            int[] end = { MarketUtil.GetZenbaCloseTime(ex).AsInt(), MarketUtil.GetGobaCloseTime(ex).AsInt() };
            if (stock.Profile.IsDerivative) {
                start = new int[] { MarketUtil.GetEveningOpenTime(ex).AsInt(), start[0], start[1] };
                end = new int[] { MarketUtil.GetEveningCloseTime(ex).AsInt(), end[0], end[1] };
            }
            return new MarketOpenTimeRange(start, end);
        }

        public int SectionCount { get { return _start.Length; } }
        public int StartTimeAt(int section) { return _start[section]; }
        public int EndTimeAt(int section) { return _end[section]; }
        public int LengthAsMin(int section) { return (_end[section] - _start[section]) / 60; }

        /// <summary>
        /// 時刻（日付インデックスは無視）を1分足の位置にします。区間の前の時刻はその区間の最初、
        /// 引けの時刻はその区間の最後の足になります。
        /// </summary>
        public int TimeToIndex(int time) {
            time %= BTime.DateUnit;
            int index = 0;
            for (int i = 0; i < _start.Length; i++) {
                if (time <= _end[i] || i == _start.Length - 1) {
                    int m = time < _start[i] ? 0 : (time - _start[i]) / 60;
                    return index + System.Math.Min(m, LengthAsMin(i) - 1);
                }
                index += LengthAsMin(i);
            }
            return index;
        }

        /// <summary>
        /// count本の1分足の最後の足がある区間と、その区間の中での本数を返します。
        /// </summary>
        public void IndexToSection(int count, out int section, out int length) {
            int index = 0;
            for (section = 0; section < _start.Length - 1; section++) {
                if (count <= index + LengthAsMin(section))
                    break;
                index += LengthAsMin(section);
            }
            length = count - index;
        }

        /// <summary>
        /// timeがどれかの区間の引けの時刻ならtrueで、その区間を返します。
        /// </summary>
        public bool IsHikeTime(int time, out int section) {
            for (section = 0; section < _end.Length; section++) {
                if (_end[section] == time)
                    return true;
            }
            section = -1;
            return false;
        }
    }
}
