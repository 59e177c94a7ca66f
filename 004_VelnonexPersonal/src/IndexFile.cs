/*
 * Builds the stock list at startup on a thread-pool thread. It first registers two built-in market
 * indices and a fixed set of sector indices. It then reads a comma-separated index file from the
 * data directory, downloading that file first when it is absent. RunBootProcedure captures the
 * list constructor and the log and starts the background load, and Join blocks until that load has
 * finished, whether or not it succeeded. Load turns each data line into a stock profile with its
 * market, trading unit, flags and split entries, logging bad lines and moving on, and keeps the
 * header's date text as VersionInfo.
 */
using System;
using Velnonex.Data;
using Velnonex.Environment;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using Poderosa;
using System.Net;
using System.Collections.Generic;
using System.Text;

namespace Velnonex.Personal {
    internal class IndexFile : IVelnonexBootProcedure {
        /// <summary>
        /// Created in RunBootProcedure, signalled in AsyncLoad's finally block and closed by Join,
        /// so Join works only after RunBootProcedure and only once.
        /// </summary>
        private ManualResetEvent _event;
        private IStockListConstructor _constructor;
        private IVelnonexLoadingLog _log;
        /// <summary>
        /// Holds the text after "date=" on the header line; stays null until Load runs, and also
        /// when the header lacks that prefix.
        /// </summary>
        private string _version;

        //filename index.txtのパス
        public void Load(string filename, IStockListConstructor collection, IVelnonexLoadingLog log) {
            // Encoding.Default is the system's active code page on .NET Framework. The first line
            // is always consumed as the header even when it does not start with "date=", so data
            // begins on the second line.
            using(StreamReader r = new StreamReader(filename, Encoding.Default)) {
                string s = r.ReadLine();
                if(s.StartsWith("date=")) {
                    _version = s.Substring(5);
                }
                s = r.ReadLine();
                // index is the 1-based physical line number of s, used only in error messages;
                // blank lines are skipped but still counted.
                int index = 2;
                // Reused across lines: the 'S' attributes of the current line are collected here,
                // copied into that line's profile and then cleared.
                List<SplitInfo> splits = new List<SplitInfo>();
                while(s!=null) {
                    if(s.Length>0) {
                        string[] items = s.Split(',');
                        // This check sits outside the try, so a line with fewer than five fields
                        // aborts the whole load instead of being logged per line; AsyncLoad then
                        // logs the message.
                        if(items.Length<5)
                            throw new IOException("index file format error: line" + index);
                        try {
                            // Columns 1 and 0 are passed in that order as the first two
                            // constructor arguments, and column 3 must parse as an int, otherwise
                            // the line is logged and skipped.
                            BasicStockProfile sprof = new BasicStockProfile(items[1], items[0], StockProfileFlags.ONLINE, int.Parse(items[3]));  //コード、名前、Online、出来高単位
                            StockExchange exch;
                            StockExchangeSubType subtype;
                            ParseMarket(items[2], out exch, out subtype);
                            // Only a column 4 value of exactly "TA" marks the primary listing
                            // ISSUE_TA; any other value gives NONE.
                            sprof.CreatePrimary(exch, subtype, items[4]=="TA"?StockFlags.ISSUE_TA:StockFlags.NONE);
                            // The profile is added before the optional attributes are read, so a
                            // failure in the loop below leaves the stock registered without its
                            // split info or extra flag.
                            collection.AddStock(sprof);
                            // Columns from index 5 onward are optional attributes; ones that match
                            // neither test are ignored.
                            for(int i=5; i<items.Length; i++) {
                                string att = items[i];
                                if(att.Length>0 && att[0]=='S') { //ISO date:split ISO date:split...で前後の値の差SplitInfoを推測
                                    splits.Add(new SplitInfo(items[i]));
                                }
                                // Exact match only; this adds REGARD_IN_MULTISTOCK to the profile
                                // already in the list.
                                if(att=="R:NK225") {
                                    sprof.Flags |= StockProfileFlags.REGARD_IN_MULTISTOCK;
                                }

                            }
                            if(splits.Count>0) {
                                sprof.SplitInfo = splits.ToArray();
                                splits.Clear();
                            }
                        }
                        catch(Exception ex) {
                            // Per-line failures such as a bad number, an unknown market or a bad
                            // split entry are logged with the exception message, line number and
                            // raw line, and parsing continues.
                            string msg = string.Format("{0} 行{1} {2}", ex.Message, index, s);
                            log.Add(msg);
                        }
                    }
                    s = r.ReadLine();
                    index++;
                }
            }
        }

        /// <summary>
        /// Returns at once; callers must call Join before relying on the stock list being filled.
        /// </summary>
        public void RunBootProcedure(IAdaptable server, IVelnonexLoadingLog log) {
            _constructor = (IStockListConstructor)server.GetAdapter(typeof(IStockListConstructor));
            _log = log;
            _event = new ManualResetEvent(false);
            ThreadPool.QueueUserWorkItem(AsyncLoad);
        }

        public string VersionInfo {
            get {
                return _version;
            }
        }

        /// <summary>
        /// Order matters: built-ins first, then sector indices, then the file, so the built-ins are
        /// in the list even when the file cannot be fetched or parsed.
        /// </summary>
        private void AsyncLoad(object state) {
            try {
                //組み込み
                MarketIndex idx = new MarketIndex("日経平均", MarketIndex.Builtins.NK225, "0101");  //内部コードに01と入っていると後の処理がうまく行かない
                // Both built-ins get BUILTIN and ONLY_MARKET_OPENDATES; the sector indices added
                // next get neither flag.
                idx.Flags |= StockProfileFlags.BUILTIN | StockProfileFlags.ONLY_MARKET_OPENDATES;
                _constructor.AddStock(idx);
                idx = new MarketIndex("TOPIX", MarketIndex.Builtins.TOPIX, "0201");
                idx.Flags |= StockProfileFlags.BUILTIN | StockProfileFlags.ONLY_MARKET_OPENDATES;
                _constructor.AddStock(idx);
                AddGyoshubetsu();
                // DataHomeDir is concatenated without a separator, so it is expected to end with
                // one.
                string f = PersonalPlugin.Instance.VelnonexEnvironment.DataHomeDir + "index.txt";
                // Only a missing file triggers a download; an existing file is never refreshed
                // here.
                if(!File.Exists(f)) {
                    DownloadIndexFile(f);
                }
                Load(f, _constructor, _log);
            }
            catch(Exception ex) {
                // Any exception, whether from the download or from a short line in Load, becomes
                // one log entry; stocks added before the failure stay in the list.
                _log.Add(ex.Message);
            }
            finally {
                // Set in finally so that Join returns even when loading throws.
                _event.Set();
            }
        }

        /// <summary>
        /// Sends the application version as a query value. WebRequest.Create is used directly, so
        /// the EnableWebProxy preference that PUtil.CreateHttpWebRequest applies has no effect on
        /// this request.
        /// </summary>
        private void DownloadIndexFile(string dest_file) {
            string uri = string.Format("http://www.datavendor.example/cyritia/startup/welvotro.cgi?ac=newbie&cv={0}", VelnonexVersionInfo.VELNONEX_VERSION);
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(uri);
            req.AllowAutoRedirect = true;
            HttpWebResponse res = (HttpWebResponse)req.GetResponse();
            // On any other status nothing is written, and the Load that follows fails on the
            // missing file, which AsyncLoad logs.
            if(res.StatusCode==HttpStatusCode.OK) {
                FileStream fs = new FileStream(dest_file, FileMode.Create, FileAccess.Write);
                try {
                    PUtil.CopyStream(res.GetResponseStream(), fs, 16384);
                }
                catch {
                    fs.Close();
                    File.Delete(dest_file);
                    throw;
                }
                fs.Close();
                res.Close();
            }
        }

        /// <summary>
        /// Registers 36 sector indices, I101 through I136, each passing the same code string for
        /// both arguments after the display name.
        /// </summary>
        private void AddGyoshubetsu() {
            _constructor.AddStock(new MarketIndex("水産(業種別)","I101","I101"));
            _constructor.AddStock(new MarketIndex("鉱業(業種別)","I102","I102"));
            _constructor.AddStock(new MarketIndex("建設(業種別)","I103","I103"));
            _constructor.AddStock(new MarketIndex("食品(業種別)","I104","I104"));
            _constructor.AddStock(new MarketIndex("繊維(業種別)","I105","I105"));
            _constructor.AddStock(new MarketIndex("パルプ・紙(業種別)","I106","I106"));
            _constructor.AddStock(new MarketIndex("化学(業種別)","I107","I107"));
            _constructor.AddStock(new MarketIndex("医薬品(業種別)","I108","I108"));
            _constructor.AddStock(new MarketIndex("石油(業種別)","I109","I109"));
            _constructor.AddStock(new MarketIndex("ゴム(業種別)","I110","I110"));
            _constructor.AddStock(new MarketIndex("窯業(業種別)","I111","I111"));
            _constructor.AddStock(new MarketIndex("鉄鋼(業種別)","I112","I112"));
            _constructor.AddStock(new MarketIndex("非鉄・金属(業種別)","I113","I113"));
            _constructor.AddStock(new MarketIndex("機械(業種別)","I114","I114"));
            _constructor.AddStock(new MarketIndex("電気機器(業種別)","I115","I115"));
            _constructor.AddStock(new MarketIndex("造船(業種別)","I116","I116"));
            _constructor.AddStock(new MarketIndex("自動車(業種別)","I117","I117"));
            _constructor.AddStock(new MarketIndex("輸送用機器(業種別)","I118","I118"));
            _constructor.AddStock(new MarketIndex("精密機器(業種別)","I119","I119"));
            _constructor.AddStock(new MarketIndex("その他製造(業種別)","I120","I120"));
            _constructor.AddStock(new MarketIndex("商社(業種別)","I121","I121"));
            _constructor.AddStock(new MarketIndex("小売業(業種別)","I122","I122"));
            _constructor.AddStock(new MarketIndex("銀行(業種別)","I123","I123"));
            _constructor.AddStock(new MarketIndex("その他金融(業種別)","I124","I124"));
            _constructor.AddStock(new MarketIndex("証券(業種別)","I125","I125"));
            _constructor.AddStock(new MarketIndex("保険(業種別)","I126","I126"));
            _constructor.AddStock(new MarketIndex("不動産(業種別)","I127","I127"));
            _constructor.AddStock(new MarketIndex("鉄道・バス(業種別)","I128","I128"));
            _constructor.AddStock(new MarketIndex("陸運(業種別)","I129","I129"));
            _constructor.AddStock(new MarketIndex("海運(業種別)","I130","I130"));
            _constructor.AddStock(new MarketIndex("空運(業種別)","I131","I131"));
            _constructor.AddStock(new MarketIndex("倉庫(業種別)","I132","I132"));
            _constructor.AddStock(new MarketIndex("通信(業種別)","I133","I133"));
            _constructor.AddStock(new MarketIndex("電力(業種別)","I134","I134"));
            _constructor.AddStock(new MarketIndex("ガス(業種別)","I135","I135"));
            _constructor.AddStock(new MarketIndex("サービス(業種別)","I136","I136"));
        }

        /// <summary>
        /// Waits for AsyncLoad's signal and then closes the handle, so a second call would wait on
        /// a closed handle.
        /// </summary>
        public void Join() {
            _event.WaitOne();
            _event.Close();
        }
        /// <summary>
        /// The first character selects the exchange, and for T and O only, the second character '1'
        /// or '2' selects FIRST or SECOND. For example, "T1" gives TOKYO/FIRST, "O2" gives
        /// OSAKA/SECOND, "T" or "T3" gives TOKYO/NONE and "M" gives TOKYO/MOTHERS, while "J", "H"
        /// and "N" give JASDAQ, NAGOYA and FUKUOKA with NONE.
        /// </summary>
        private static void ParseMarket(string code, out StockExchange exch, out StockExchangeSubType subtype) {
            // An empty code throws IndexOutOfRangeException here; like the FormatException below,
            // Load logs it and skips the line.
            char head = code[0];
            char dist = code.Length>1 ? code[1] : '\0';
            if(head=='T') {
                exch = StockExchange.TOKYO;
                if(dist=='1') {
                    subtype = StockExchangeSubType.FIRST;
                }
                else if(dist=='2') {
                    subtype = StockExchangeSubType.SECOND;
                }
                else {
                    subtype = StockExchangeSubType.NONE;
                }
            }
            else if(head=='O') {
                exch = StockExchange.OSAKA;
                if(dist=='1') {
                    subtype = StockExchangeSubType.FIRST;
                }
                else if(dist=='2') {
                    subtype = StockExchangeSubType.SECOND;
                }
                else {
                    subtype = StockExchangeSubType.NONE;
                }
            }
            else if(head=='J') {
                exch = StockExchange.JASDAQ;
                subtype = StockExchangeSubType.NONE;
            }
            else if(head=='H') {
                exch = StockExchange.NAGOYA;
                subtype = StockExchangeSubType.NONE;
            }
            else if(head=='M') {
                exch = StockExchange.TOKYO;
                subtype = StockExchangeSubType.MOTHERS;
            }
            else if(head=='N') {
                exch = StockExchange.FUKUOKA;
                subtype = StockExchangeSubType.NONE;
            }
            else {
                throw new FormatException("Unknown market " + code);
            }
        }

    }
}
