/*
 * Downloads one CSV per target date from heavens-door.jp into a temporary folder and turns each
 * file into candles. The candles are stored in the base class's per-code arrays at the index of
 * their date. DownloadData drives the loop: it reports progress to the host, saves the response to
 * disk, then parses it code by code. Rows for the same code are expected to be adjacent; only the
 * row with the highest volume survives. A WebException stops the whole run with false after the
 * base class records the error.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Text;

namespace Velnonex.Personal
{
    /////////////////////////////////////////////////////////////////////
    // データの更新 from heavens-door.jp
    /////////////////////////////////////////////////////////////////////

    internal class HeavensDoorDataUpdateProcess : DailyDataUpdateProcess
    {

        public HeavensDoorDataUpdateProcess(IProcessHost host, string account, string password, int[] dates)
            : base(host, account, password, dates)
        {
        }

        protected override bool DownloadData()
        {
            // This is plain concatenation, so DataHomeDir has to end with a directory separator
            // for temp to land inside it.
            string temp_dir = PersonalPlugin.Instance.VelnonexEnvironment.DataHomeDir + @"temp";
            if (!Directory.Exists(temp_dir))
                Directory.CreateDirectory(temp_dir);


            for (int i = 0; i < _targetDates.Length; i++){
                try{
                    int date = _targetDates[i];

                    // Dates are yyyymmdd integers. For 20080512, 20080512 % 10000 = 512, 512 / 100
                    // = 5 and 20080512 % 100 = 12, which gives 5月12日.
                    _host.OnDownloadStart(string.Format("{0}月{1}日の日足をダウンロード中...", date % 10000 / 100, date % 100));
                    string file = DownloadAndSaveToTempFile(date, temp_dir);

                    // The index i, not the date, is passed so the candle lands in the same slot as
                    // its date in _targetDates.
                    ReadTempCSV(i, Path.Combine(temp_dir, file));
                }
                catch(WebException e){
                    // Only WebException is caught here; the FileNotFoundException for an empty
                    // response and any parse errors propagate to the caller.
                    HandleDownloadError(e);
                    return false;
                }
            }
            
            // This line is reached only when every date succeeded; an early return leaves the
            // temporary folder and its files in place.
            Directory.Delete(temp_dir, true);

            return true;
        }

        private string DownloadAndSaveToTempFile(int date, string temp_dir)
        {
            string url = "http://www.heavens-door.jp/data/?id={0}&pw={1}&fp=./files/{2}/{3}.csv";
            // date / 10000 selects the year folder, so 20080512 gives files/2008/20080512.csv. The
            // account and password travel in the query string.
            HttpWebRequest req = PUtil.CreateHttpWebRequest(string.Format(url, _account, _password, date / 10000, date));
            WebResponse resp = req.GetResponse();
            // A zero-length response is treated as data not yet available on the server.
            if (resp.ContentLength == 0)
                throw new FileNotFoundException("対象データがサーバ上にありません。しばらく時間をおいてから再試行してください。");

            Stream stream = resp.GetResponseStream();
            string file = Path.Combine(temp_dir, date + ".csv");
            Stream filestream = new FileStream(file, FileMode.Create, FileAccess.Write);

            PUtil.CopyStream(stream, filestream, 0x10000);
            filestream.Close();

            stream.Close();

            // Returns only the file name; the caller joins it with temp_dir again.
            return Path.GetFileName(file); ;
        }

        private void ReadTempCSV(int date_index, string file)
        {
            if (!File.Exists(file))
                throw new VelnonexException("FILE NOT FOUND/" + file);

            StreamReader sr = new StreamReader(file, Encoding.Default);

            string line = sr.ReadLine();
            string last_code = "";
            string[] last_tokens = null;
            int date = _targetDates[date_index];
            while(line != null){
                string[] tokens = line.Split(',');
                if (tokens.Length == 7) {
                    // このAPIで吐き出されるデータには
                    // 日経平均とトピックスがNK225, TOPIXという形式になっている。
                    // このままでは使えない形式なので変換を行っておく。
                    string code = tokens[0];
                    code = AdjustCodeToFile(code);
                    
                    // A new code flushes the best row kept for the previous code. The initial
                    // empty last_code means nothing is flushed before the first row.
                    if(code != last_code){
                        if(last_code.Length > 0) {
                            GetCandleArray(last_code)[date_index] = ParseSimpleCandle(IsAlphabet(last_code[0]), date, last_tokens);
                        }
                        last_code = code;
                        last_tokens = tokens;
                    }
                    else{ //重複データの場合, 極力出来高が大きいほうを採用
                        // Token 6 is the volume column, so among adjacent duplicates the row with
                        // the larger parsed volume is kept.
                        if(int.Parse(tokens[6]) > int.Parse(last_tokens[6])){
                            last_tokens = tokens;
                        }
                    }
                }
            
                line = sr.ReadLine();
            }
            sr.Close();

            // Flushes the last code, which the loop never writes because no later code follows it.
            GetCandleArray(last_code)[date_index] = ParseSimpleCandle(false, date, last_tokens);
        }

        /// <summary>
        /// Returns true only for ASCII letters; digits and full-width characters return false.
        /// </summary>
        private static bool IsAlphabet(char ch)
        {
            return ('a' <= ch && ch <= 'z') || ('A' <= ch && ch <= 'Z');
        }

        /// <summary>
        /// Writes six ints into rawdata: the target date (not a CSV column), four price fields from
        /// tokens 2 to 5, and the volume from token 6. All are converted with the non-index
        /// setting.
        /// </summary>
        private static unsafe SimpleCandle ParseSimpleCandle(bool is_indices, int date, string[] t)
        {
            SimpleCandle candle = new SimpleCandle();
            fixed(byte* ptr=candle.rawdata){
                int *data = (int*)ptr;
                data[0] = date;
                data[1] = SimpleCandle.AdjustPrice(t[2], false);
                data[2] = SimpleCandle.AdjustPrice(t[3], false);
                data[3] = SimpleCandle.AdjustPrice(t[4], false);
                data[4] = SimpleCandle.AdjustPrice(t[5], false);
                data[5] = SimpleCandle.AdjustVolume(t[6], false);
            }
            return candle;
        }

        /// <summary>
        /// Codes other than the two index names pass through unchanged.
        /// </summary>
        private static string AdjustCodeToFile(string code)
        {
            if (code == "NK225") {
                return "0101";
            }
            else if(code == "TOPIX"){
                return "0201";
            }
            else{
                return code;
            }
        }

    }

}
