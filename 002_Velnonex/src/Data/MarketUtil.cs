using System;
using Velnonex.Values;

namespace Velnonex.Data {
    /// <summary>
    /// 国内市場の決まりごと：立会時間（前場・後場・夜間）、呼値、SQ日と限月、取引所カレンダー。
    /// 夜間立会の時刻は、日中と重ならないよう12時間引いた値で持ちます（16:30は4:30）。
    /// </summary>
    public static class MarketUtil {
        //呼値の刻み。価格がLIMITS[i]以下ならTICKS[i]、すべてを超えれば最後のTICKS
        private static readonly int[] LIMITS = { 2000, 3000, 30000, 50000, 300000, 500000, 3000000, 5000000, 30000000, 50000000 };
        private static readonly int[] TICKS = { 1, 5, 10, 50, 100, 500, 1000, 5000, 10000, 50000, 100000 };

        #region 立会時間
        public static BTime GetZenbaOpenTime(StockExchange ex) {
            return new BTime(9, 0, 0);
        }
        public static BTime GetZenbaCloseTime(StockExchange ex) {
            return new BTime(11, 0, 0);
        }
        public static BTime GetGobaOpenTime(StockExchange ex) {
            return new BTime(12, 30, 0);
        }
        /// <summary>
        /// 大証（先物）は15:10、それ以外は15:00です。
        /// </summary>
        public static BTime GetGobaCloseTime(StockExchange ex) {
            return ex == StockExchange.O ? new BTime(15, 10, 0) : new BTime(15, 0, 0);
        }
        /// <summary>
        /// 夜間立会は大証だけで16:30-20:00、12時間引いて4:30-8:00です。他の市場では開始も終了も0です。
        /// </summary>
        public static BTime GetEveningOpenTime(StockExchange ex) {
            return ex == StockExchange.O ? new BTime(4, 30, 0) : new BTime(0);
        }
        public static BTime GetEveningCloseTime(StockExchange ex) {
            return ex == StockExchange.O ? new BTime(8, 0, 0) : new BTime(0);
        }
        #endregion

        #region 呼値
        public static int YobineIncrement(int price) {
            int t = Tick(price + 1);
            return (price / t + 1) * t;
        }
        public static int YobineDecrement(int price) {
            int t = Tick(price - 1);
            return (price - 1) / t * t;
        }
        public static int YobineIncrement(Stock stock, int price) {
            int t = StockTick(stock);
            return t == 0 ? YobineIncrement(price) : (price / t + 1) * t;
        }
        public static int YobineDecrement(Stock stock, int price) {
            int t = StockTick(stock);
            return t == 0 ? YobineDecrement(price) : (price - 1) / t * t;
        }
        /// <summary>
        /// 一番近い呼値に丸めます。
        /// </summary>
        public static int AdjustNearestYobine(Stock stock, int price) {
            int t = StockTick(stock);
            if (t == 0)
                t = Tick(price);
            return (price + t / 2) / t * t;
        }
        /// <summary>
        /// 日経225先物は10円、miniは5円です。
        /// </summary>
        public static int GetDerivativeYobine(DerivativeStockProfile profile) {
            return profile.Brand == DerivativeStockProfile.BrandT.NikkeiFuture ? 10 : 5;
        }
        private static int Tick(int price) {
            int i = 0;
            while (i < LIMITS.Length && price > LIMITS[i])
                i++;
            return TICKS[i];
        }
        //先物と通貨の固定の刻み。株式は0（価格帯による）
        private static int StockTick(Stock stock) {
            DerivativeStockProfile d = stock.Profile as DerivativeStockProfile;
            if (d != null)
                return GetDerivativeYobine(d);
            return stock.Profile.IsCurrency ? 1 : 0;
        }
        #endregion

        /// <summary>
        /// 気配の本数です。板の枠(見出しを含め11行)に売り5本・買い5本が収まります。
        /// </summary>
        public static int ItaSize(Stock stock) {
            return 5;
        }

        /// <summary>
        /// 出来高目盛のラベル。1万、1億で割り切れるときはその単位で表します。
        /// </summary>
        public static string FormatUnitScale(int value) {
            if (value != 0 && value % 100000000 == 0)
                return (value / 100000000).ToString() + "億";
            if (value != 0 && value % 10000 == 0)
                return (value / 10000).ToString() + "万";
            return value.ToString();
        }
        /// <summary>
        /// 売買代金。1億以上は億単位で小数1桁、1万以上は万単位です。
        /// </summary>
        public static string FormatTotalAmount(double value) {
            if (value >= 100000000)
                return (value / 100000000).ToString("F1") + "億";
            if (value >= 10000)
                return (value / 10000).ToString("F0") + "万";
            return value.ToString("F0");
        }

        #region 限月とSQ
        /// <summary>
        /// 一つ前の限月（3,6,9,12月）にします。
        /// </summary>
        public static void GetPrevFutureGengetsu(ref int year, ref int month) {
            month -= 3;
            if (month <= 0) {
                month += 12;
                year--;
            }
        }
        /// <summary>
        /// SQ日は第2金曜日、休場ならその前の営業日です。yyyymmddで返します。
        /// </summary>
        public static int GetSQDate(int year, int month) {
            DateTime d = new DateTime(year, month, 1);
            d = d.AddDays(((int)DayOfWeek.Friday - (int)d.DayOfWeek + 7) % 7 + 7);
            while (!IsMarketOpenDate(MarketCalendar.Japan, d))
                d = d.AddDays(-1);
            return BDate.DateTimeToInt(d);
        }
        #endregion

        #region カレンダー
        public static bool IsMarketOpenDate(MarketCalendar cal, int date) {
            return IsMarketOpenDate(cal, BDate.ToDateTime(date));
        }
        /// <summary>
        /// 国内は土日、祝日、年末年始（12/31-1/3）が休み。FXは土日と1/1、12/25が休みです。
        /// </summary>
        public static bool IsMarketOpenDate(MarketCalendar cal, DateTime d) {
            if (d.DayOfWeek == DayOfWeek.Saturday || d.DayOfWeek == DayOfWeek.Sunday)
                return false;
            if (cal == MarketCalendar.WorldFX)
                return !(d.Month == 1 && d.Day == 1) && !(d.Month == 12 && d.Day == 25);
            if ((d.Month == 12 && d.Day == 31) || (d.Month == 1 && d.Day <= 3))
                return false;
            return !IsHoliday(d);
        }
        public static int NextMarketOpenDate(MarketCalendar cal, int date) {
            DateTime d = BDate.ToDateTime(date).AddDays(1);
            while (!IsMarketOpenDate(cal, d))
                d = d.AddDays(1);
            return BDate.DateTimeToInt(d);
        }
        public static int PrevMarketOpenDate(MarketCalendar cal, int date) {
            DateTime d = BDate.ToDateTime(date).AddDays(-1);
            while (!IsMarketOpenDate(cal, d))
                d = d.AddDays(-1);
            return BDate.DateTimeToInt(d);
        }

        //祝日、振替休日、国民の休日
        private static bool IsHoliday(DateTime d) {
            if (IsNamedHoliday(d))
                return true;
            for (DateTime p = d.AddDays(-1); IsNamedHoliday(p); p = p.AddDays(-1)) {
                if (p.DayOfWeek == DayOfWeek.Sunday)
                    return true;
            }
            return d.DayOfWeek != DayOfWeek.Sunday && IsNamedHoliday(d.AddDays(-1)) && IsNamedHoliday(d.AddDays(1));
        }
        private static bool IsNamedHoliday(DateTime d) {
            int y = d.Year, day = d.Day;
            int monday = (day - 1) / 7 + 1; //第n週（月曜日の時だけ使う）
            bool isMonday = d.DayOfWeek == DayOfWeek.Monday;
            switch (d.Month) {
                case 1:
                    return day == 1 || (y >= 2000 ? isMonday && monday == 2 : day == 15);
                case 2:
                    return day == 11 || (y >= 2020 && day == 23);
                case 3:
                    return day == (int)(20.8431 + 0.242194 * (y - 1980) - (y - 1980) / 4);
                case 4:
                    return day == 29;
                case 5:
                    return day >= 3 && day <= 5;
                case 7:
                    return y >= 2003 ? isMonday && monday == 3 : (y >= 1996 && day == 20);
                case 8:
                    return y >= 2016 && day == 11;
                case 9:
                    return (y >= 2003 ? isMonday && monday == 3 : day == 15)
                        || day == (int)(23.2488 + 0.242194 * (y - 1980) - (y - 1980) / 4);
                case 10:
                    return y >= 2000 ? isMonday && monday == 2 : day == 10;
                case 11:
                    return day == 3 || day == 23;
                case 12:
                    return y >= 1989 && y <= 2018 && day == 23;
                default:
                    return false;
            }
        }
        #endregion
    }
}
