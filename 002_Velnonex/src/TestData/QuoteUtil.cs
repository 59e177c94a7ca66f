/*
 * Test helpers that build tick, quote and chart-document objects from text or binary files. Text
 * input goes through StreamToTimeAndSales into a TimeAndSales. The minutely helpers then convert
 * that into a ConcreteQuote covering 9:00 to 15:00 on exchange T. The chart builders attach a
 * quote to a document for the test stock profile made by CreateGradTestStockProfile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Velnonex.TestData;
using Velnonex.Data;
using Velnonex.Values;
using Velnonex.Chart;

namespace Velnonex.TestData {
    public static class QuoteUtil {
        // テキストファイルから変換
        internal static TimeAndSales StreamToTimeAndSales(TextReader reader) {
            List<TickData> templist = new List<TickData>();

            string line;
            // Reads until the end of input or the first empty line, whichever comes first, so
            // anything after a blank line is ignored.
            for (line = reader.ReadLine(); line != null && line.Length > 0; line = reader.ReadLine()) {
                // Lines with exactly three space-separated fields become ticks, and lines with any
                // other count are skipped. The first field goes through BTime.ParseToInt, and the
                // other two go through int.Parse, which throws FormatException on non-numeric
                // text.
                string[] arr = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (arr.Length == 3) {
                    int dt = BTime.ParseToInt(arr[0]);
                    templist.Add(new TickData(dt, int.Parse(arr[1]), int.Parse(arr[2]), 0, TickItaRelation.Unknown));
                }
            }

            TimeAndSales result = new TimeAndSales();
            // For lines A, B and C read in that order, the result holds C, B, A.
            for (int i = templist.Count - 1; i >= 0; i--) { //逆順に出来てるんで順方向にする
                result.Add(templist[i]);
            }
            return result;
        }

        public static TimeAndSales StringToTimeAndSales(string text) {
            TimeAndSales result = StreamToTimeAndSales(new StringReader(text));
           
            return result;
        }
        public static TimeAndSales FileToTimeAndSales(string filename) {
            TextReader reader = new StreamReader(filename);
            TimeAndSales result = StreamToTimeAndSales(reader);
            reader.Close();
            return result;
        }
        public static Quote StringToMinutelyQuote(string text) {
            TimeAndSales ts = StreamToTimeAndSales(new StringReader(text));
            return TimeAndSalesConvertToQuotes(ts);
        }
        public static Quote FileToMinutelyQuote(string filename) {
            TextReader reader = new StreamReader(filename);
            TimeAndSales ts = StreamToTimeAndSales(reader);
            reader.Close();
            return TimeAndSalesConvertToQuotes(ts);
        }

        //テスト用
        public static ConcreteQuote TimeAndSalesConvertToQuotes(TimeAndSales ts) {
            // The final argument here is 6, while CreateTestChartDocumentForGradient passes 5 to
            // the same conversion.
            ConcreteQuote q = ts.ConvertToQuotes(new BTime(9, 0, 0).AsInt(), new BTime(15, 0, 0).AsInt(), StockExchange.T, 6);
            return q;
        }

        //テスト用
        public unsafe static ConcreteQuote FileToLastDailyQuote(string filename, int length) {
            
            // Treats the file as 32-byte records of eight ints in the machine's byte order and
            // takes the last length of them. With a 320-byte file and length 3, index is 224 and
            // the records at 224, 256 and 288 are read. length must not exceed data.Length/32, or
            // index goes negative. The method needs compilation with unsafe code enabled.
            byte[] data = Brarevan.IO.FileUtil.ReadAllFile(filename);
            int index = data.Length - length * 32;
            ConcreteQuote q = new ConcreteQuote(Quote.QuoteUnit.Daily);
            fixed (byte* start = data) {
                for (int i = index; i < index + length * 32; i += 32) {
                    int* now = (int*)(start + i);
                    // The eight ints of each record are passed to Add in file order.
                    q.Add(*now, now[1], now[2], now[3], now[4], now[5], now[6], now[7]);
                }
            }
            return q;
        }

       

        //★テスト用 板寄せなしの分足・値段運筆から分足チャートを作成する いわば「疑似リアルタイム」生成。
        public static IChartDataSourceBase CreateTestChartDocumentForGradient(TimeAndSales ts, int origin) {

            BasicStockProfile profile = CreateGradTestStockProfile();

            IntraDayTrade tr = new IntraDayTrade(profile.CreatePrimary(StockExchange.T, StockExchangeSubType.Ichibu, StockFlags.None));
            // The previous close is set to origin before the converted quotes replace the trade's
            // own.
            tr.CurrentPriceInfo.LastClose.SetValue(origin);
            tr.ReplaceQuotes(ts.ConvertToQuotes(new BTime(9, 0, 0).AsInt(), new BTime(15, 0, 0).AsInt(), StockExchange.T, 5));

            ExternalIntraDayTradeChartDocument doc = new ExternalIntraDayTradeChartDocument(tr, 1);

            return doc;
        }

        /// <summary>
        /// This builder and CreateTestIntraDayChartDocument differ only in QuoteUnit. Both bind the
        /// given quote to the test profile's Primary through ForcedSubscribeComplete.
        /// </summary>
        public static StaticChartDocument CreateTestDailyChartDocument(ConcreteQuote quote) {
            BasicStockProfile profile = CreateGradTestStockProfile();
            StaticChartDocument doc = new StaticChartDocument(Velnonex.Values.Quote.QuoteUnit.Daily);
            doc.ForcedSubscribeComplete(profile.Primary, quote);
            return doc;
        }
        public static StaticChartDocument CreateTestIntraDayChartDocument(ConcreteQuote quote) {
            BasicStockProfile profile = CreateGradTestStockProfile();
            StaticChartDocument doc = new StaticChartDocument(Velnonex.Values.Quote.QuoteUnit.Minutely);
            doc.ForcedSubscribeComplete(profile.Primary, quote);
            return doc;
        }
        private static BasicStockProfile CreateGradTestStockProfile() {
            // Builds the shared profile and creates its primary listing on exchange T, which the
            // document builders then read through Primary.
            BasicStockProfile profile = new BasicStockProfile("grad_test", "gr1", StockProfileFlags.None, 1);
            profile.CreatePrimary(StockExchange.T, StockExchangeSubType.Ichibu, StockFlags.None);
            return profile;
        }
    }
}
