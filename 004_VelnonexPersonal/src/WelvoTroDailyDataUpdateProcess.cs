/*
 * Downloads daily prices and margin balances from welvotro.com and writes them into the base
 * class's per-code candle arrays. DownloadData first groups the target dates by the Tuesday their
 * margin figures come from. It then fetches one zip per date, unzips it and parses the rows into
 * candles at that date's index. Afterwards it fetches one margin zip per group and writes long and
 * short values into every candle in the group's index range, so the price pass has to finish
 * first. The temporary folder holding all files is removed only after both passes succeed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Text;

namespace Velnonex.Personal
{
    /////////////////////////////////////////////////////////////////////
    // データの更新 from welvotro.com
    /////////////////////////////////////////////////////////////////////

    internal class WelvoTroDailyDataUpdateProcess : DailyDataUpdateProcess
    {

        public WelvoTroDailyDataUpdateProcess(IProcessHost host, string account, string password, int[] dates)
            : base(host, account, password, dates)
        {

        }

        protected override bool DownloadData()
        {
            string temp_dir = PersonalPlugin.Instance.VelnonexEnvironment.DataHomeDir + @"temp";
            if (!Directory.Exists(temp_dir))
                Directory.CreateDirectory(temp_dir);

            // Computed before any download so that each tag's index range refers to the same
            // _targetDates order the price pass fills.
            MarginDataTag[] margin_tags = GetMarginDates();

            for (int i = 0; i < _targetDates.Length; i++) {
                try {
                    int date = _targetDates[i];

                    _host.OnDownloadStart(string.Format("{0}月{1}日の日足をダウンロード中...", date % 10000 / 100, date % 100));
                    string file = DownloadAndSaveToTempFile(date, temp_dir);

                    ReadTempCSV(i, Path.Combine(temp_dir, file));
                }
                catch (WebException e) {
                    // A network failure in the price pass goes through the base class handler.
                    HandleDownloadError(e);
                    return false;
                }
            }

            for (int i = 0; i < margin_tags.Length; i++) {
                MarginDataTag tag = margin_tags[i];
                try {
                    string file = DownloadMarginDataToTempFile(tag, temp_dir);
                    _host.OnDownloadStart("信用残のダウンロード中...");
                    // An empty name means no margin file was found after three tries; the candles
                    // of that tag are then left without margin values.
                    if (file.Length > 0)
                        ReadMarginDataCSV(tag, Path.Combine(temp_dir, file));
                }
                catch (WebException e) {
                    // Unlike the price pass, the margin pass sets the error fields directly.
                    _errorCode = ErrorCodeT.Network;
                    _errorMessage = e.Message;
                    return false;
                }

            }
                // Any early return above leaves this folder and its files behind.
                Directory.Delete(temp_dir, true);

            return true;
        }

        private string DownloadAndSaveToTempFile(int date, string temp_dir)
        {
            // date / 10000 gives the year folder, so 20080512 requests data/2008/20080512.php. The
            // account is sent as HTTP credentials, and redirects are followed.
            HttpWebRequest req = PUtil.CreateHttpWebRequest(string.Format("http://www.welvotro.com/data/{0}/{1}.php", (date / 10000).ToString(), date));
            req.AllowAutoRedirect = true;
            req.Credentials = new NetworkCredential(_account, _password);
            Stream stream = req.GetResponse().GetResponseStream();

            string file = Path.Combine(temp_dir, date + ".zip");
            Stream filestream = new FileStream(file, FileMode.Create, FileAccess.Write);

            PUtil.CopyStream(stream, filestream, 0x10000);
            filestream.Close();

            stream.Close();

            // The archive is extracted into temp_dir; the caller joins ReformatTextFile's result
            // with temp_dir.
            string textfile = PUtil.Unzip(file, temp_dir, false);

            return ReformatTextFile(textfile);
        }

        /// <summary>
        /// Tries the tag's date and, on a 404, moves one day forward; it gives up with an empty
        /// string after three misses. Example: a tag for 20080513 that keeps failing tries
        /// 20080513, 20080514 and 20080515, then returns "". Any other WebException goes back to
        /// DownloadData.
        /// </summary>
        private string DownloadMarginDataToTempFile(MarginDataTag tag, string temp_dir)
        {
            int nottodayCount = 0; //本日からカウントして取れなかった回数 data-getでは最大で6日前までの出来高しかない
            string file = null;

            while (true) {
                try {
                    int intDate = PUtil.DateTimeToInt(tag.date);
                    if (intDate <= 20080506 && intDate <= 20080509) {
                        // 場立ち制度の消失によりこの日より前にはデータが存在しないので
                        // 20080508を使うように変更する
                        intDate = 20080508;
                    }

                    HttpWebRequest req = PUtil.CreateHttpWebRequest(string.Format("http://www.welvotro.com/data/sinyou/z{0}.php", intDate));
                    req.AllowAutoRedirect = true;
                    req.Credentials = new NetworkCredential(_account, _password);
                    Stream stream = req.GetResponse().GetResponseStream();

                    file = Path.Combine(temp_dir, "Z" + intDate + ".zip");
                    Stream filestream = new FileStream(file, FileMode.Create, FileAccess.Write);

                    PUtil.CopyStream(stream, filestream, 0x10000);
                    filestream.Close();

                    stream.Close();
                }
                catch (WebException e) { //例外のディスパッチを404 Not Foundかどうかで行う
                    // The 404 test looks for the text "404" in the exception message, not at a
                    // status code.
                    if (e.Message.IndexOf("404") != -1) {
                        tag.date = tag.date.AddDays(1);//不正確だが翌日で取れればよい

                        // tag.date is changed in place and stays shifted after this method
                        // returns, even when it gives up.
                        nottodayCount++;
                        if (nottodayCount == 3)
                            return "";//3回試しても取れなかったらおかしいので諦める
                    }
                    else {
                        //404以外の例外はもう一度投げる
                        throw e;
                    }
                    continue;
                }

                // Reached only after a successful download, so file then names the saved zip.
                break;
            }

            string textfile = PUtil.Unzip(file, temp_dir, false);

            return ReformatTextFile(textfile);
        }

        /// <summary>
        /// Parses the 8-column daily file: token 0 is the date, token 1 the code, tokens 3 to 6 the
        /// prices and token 7 the volume. Rows of one code must be adjacent, since only the
        /// previous code is remembered.
        /// </summary>
        private void ReadTempCSV(int date_index, string file)
        {
            if (!File.Exists(file))
                throw new VelnonexException("FILE NOT FOUND/" + file);

            StreamReader sr = new StreamReader(file, Encoding.Default);

            string line = sr.ReadLine();
            string last_code = "";
            string[] last_tokens = null;
            while (line != null) {
                string[] tokens = line.Split(',');//data-getのフォーマットは全角を含まないと信じているので全角縛りは外し
                if (tokens.Length == 8) {
                    string code = tokens[1];

                    if (code != last_code) {
                        if (last_code.Length > 0) {
                            // Codes starting with '0', such as 0201, are parsed as indices.
                            GetCandleArray(last_code)[date_index] = ParseSimpleCandle(last_code[0] == '0', last_tokens);
                        }
                        last_code = code;
                        last_tokens = tokens;
                    }
                    else { //重複データの場合, 極力出来高が大きいほうを採用
                        if (int.Parse(tokens[7]) > int.Parse(last_tokens[7])) {
                            last_tokens = tokens;
                        }
                    }
                }

                line = sr.ReadLine();
            }
            sr.Close();

            // Flushes the final code, which no later code change would write.
            GetCandleArray(last_code)[date_index] = ParseSimpleCandle(false, last_tokens);
        }

        /// <summary>
        /// Reads the 10-column margin file the same way. Token 9 is passed as the long value and
        /// token 8 as the short value. Among adjacent duplicates of a code, the row with the larger
        /// token 9 wins.
        /// </summary>
        private void ReadMarginDataCSV(MarginDataTag tag, string filename)
        {
            StreamReader sr = new StreamReader(filename, Encoding.Default);

            string line = sr.ReadLine();
            string last_code = "";
            string[] last_tokens = null;
            while (line != null) {
                string[] tokens = line.Split(',');
                if (tokens.Length == 10) {
                    string code = tokens[1];

                    if (code != last_code) {
                        if (last_code.Length > 0) {
                            FillMarginData(tag, last_code, int.Parse(last_tokens[9]), int.Parse(last_tokens[8]));
                        }
                        last_code = code;
                        last_tokens = tokens;
                    }
                    else { //重複データの場合, 極力出来高が大きいほうを採用
                        if (int.Parse(tokens[9]) > int.Parse(last_tokens[9])) {
                            last_tokens = tokens;
                        }
                    }
                }

                line = sr.ReadLine();
            }
            sr.Close();

            FillMarginData(tag, last_code, int.Parse(last_tokens[9]), int.Parse(last_tokens[8]));
        }

        /// <summary>
        /// Writes the long and short values into ints 6 and 7 of each candle in the half-open range
        /// [begin_index, end_index). A code without a candle array, or a slot without a candle, is
        /// skipped.
        /// </summary>
        private unsafe void FillMarginData(MarginDataTag tag, string code, int long_vol, int short_vol)
        {
            SimpleCandle[] array = GetCandleArray(code);
            if (array != null) {
                for (int i = tag.begin_index; i < tag.end_index; i++) {
                    SimpleCandle candle = array[i];
                    if (candle != null) {
                        fixed (byte* ptr = candle.rawdata) {
                            int* data = (int*)ptr;
                            data[6] = long_vol;
                            data[7] = short_vol;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps each target date to a Tuesday. Wednesday to Friday go back to the same week's
        /// Tuesday; Monday and Tuesday go back to the previous week's Tuesday. Saturdays and
        /// Sundays keep offs at 0 and get no tag. Adjacent dates with the same Tuesday share one
        /// tag by stretching its end_index, so only consecutive runs are merged. Example: 20080514
        /// (Wed), 20080515 (Thu) and 20080519 (Mon) all map to 20080513, giving one tag that covers
        /// indices 0 to 3.
        /// </summary>
        private MarginDataTag[] GetMarginDates()
        {
            List<MarginDataTag> list = new List<MarginDataTag>();
            for (int i = 0; i < _targetDates.Length; i++) {
                int date = _targetDates[i];
                DateTime d = PUtil.IntToDateTime(date);
                int offs = 0;

                switch (d.DayOfWeek) {
                    case DayOfWeek.Monday:
                        offs = -6;
                        break;
                    case DayOfWeek.Tuesday:
                        offs = -7;
                        break;
                    case DayOfWeek.Wednesday:
                        offs = -1;
                        break;
                    case DayOfWeek.Thursday:
                        offs = -2;
                        break;
                    case DayOfWeek.Friday:
                        offs = -3;
                        break;
                }
                if (offs < 0) {
                    d = d.AddDays(offs);
                    date = PUtil.DateTimeToInt(d);
                    if (list.Count == 0 || list[list.Count - 1].date != d) {
                        list.Add(new MarginDataTag(d, i, i + 1));
                    }
                    else {
                        // The tag is a class, so raising end_index through this reference updates
                        // the entry held in the list.
                        MarginDataTag mdt = list[list.Count - 1];
                        mdt.end_index = i + 1;
                    }
                }
            }
            return list.ToArray();
        }



        /// <summary>
        /// Builds a candle from CSV columns. Unlike the heavens-door reader, the date comes from
        /// token 0 of the row.
        /// </summary>
        private static unsafe SimpleCandle ParseSimpleCandle(bool is_indices, string[] t)
        {
            SimpleCandle candle = new SimpleCandle();
            fixed (byte* ptr = candle.rawdata) {
                int* data = (int*)ptr;
                data[0] = int.Parse(t[0]);
                data[1] = SimpleCandle.AdjustPrice(t[3], is_indices);
                data[2] = SimpleCandle.AdjustPrice(t[4], is_indices);
                data[3] = SimpleCandle.AdjustPrice(t[5], is_indices);
                data[4] = SimpleCandle.AdjustPrice(t[6], is_indices);
                data[5] = SimpleCandle.AdjustVolume(t[7], is_indices);
            }
            return candle;
        }

        /// <summary>
        /// Holds a margin date and the half-open range of _targetDates indices, and therefore
        /// candle slots, that receive its values.
        /// </summary>
        private class MarginDataTag
        {
            public DateTime date;
            public int begin_index;
            public int end_index;

            public MarginDataTag(DateTime d, int b, int e)
            {
                date = d;
                begin_index = b;
                end_index = e;
            }
        }


    }
}
