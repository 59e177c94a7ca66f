using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using DataSites;
using Poderosa;
using Poderosa.Boot;
using Poderosa.Plugins;
using Velnonex.Data;
using Velnonex.Environment;
using Velnonex.Screening;
using Velnonex.Values;
using Xunit;

namespace Velnonex.Tests
{
    // the personal edition's data: the stock index, a provider's daily quotes, the daily files and their update
    [Collection("VelnonexRoot")]
    public class PersonalTests
    {
        // the edition's classes are internal: they are reached by name
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        static Type PersonalType(string name) { return typeof(VelnonexVersionInfo).Assembly.GetType("Velnonex.Personal." + name, true); }
        static object New(string type, params object[] args) { return Activator.CreateInstance(PersonalType(type), Any, null, args, null); }
        static object Call(object target, string method, params object[] args)
        {
            for (Type t = target.GetType(); ; t = t.BaseType) {
                MethodInfo m = t.GetMethod(method, Any | BindingFlags.DeclaredOnly);
                if (m == null)
                    continue;
                try { return m.Invoke(target, args); }
                catch (TargetInvocationException e) { throw e.InnerException; }
            }
        }
        static int[] Record(byte[] raw, int offset) { int[] r = new int[8]; Buffer.BlockCopy(raw, offset, r, 0, 32); return r; }

        class StockList : IStockListConstructor
        {
            public readonly List<AbstractStockProfile> Stocks = new List<AbstractStockProfile>();
            public void AddStock(AbstractStockProfile stock) { Stocks.Add(stock); }
            public IAdaptable GetAdapter(Type adapter) { return adapter.IsInstanceOfType(this) ? this : null; }
        }

        class LoadingLog : IVelnonexLoadingLog
        {
            public readonly List<string> Messages = new List<string>();
            public void Add(string message) { Messages.Add(message); }
        }

        class Env : IVelnonexEnvironment
        {
            public string DataHomeDir { get; set; }
            public string AppHomeDir { get { return DataHomeDir; } }
            public IVelnonexLoadingLog LoadingLog { get { return null; } }
        }

        // the records the daily file reader hands to a chart's quote
        class Records : IStaticQuoteWriteStream
        {
            public readonly List<int[]> Rows = new List<int[]>();
            public Exception Failure;
            public bool IsCompleted { get; private set; }
            public void InitializeStream(int capacity, bool reverse, bool volumeAvailable, SplitReflection split) { }
            public void AddRecord(int date, int open, int high, int low, int close, int volume, int l, int s) { Rows.Add(new[] { date, open, high, low, close, volume, l, s }); }
            public void Complete(QuoteDateMap map) { IsCompleted = true; }
            public void FailLoading(Exception ex) { Failure = ex; }
            public IAdaptable GetAdapter(Type adapter) { return adapter.IsInstanceOfType(this) ? this : null; }
        }

        static string TempDir(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "velnonex-" + name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void IndexFileListsItsStocksWithMarketFlagsAndSplitsAndReportsAMalformedLine()
        {
            string file = Path.Combine(TempDir("index"), "index.txt");
            File.WriteAllText(file, "date=20240105\n7203,トヨタ自動車,T1,100,TA,R:NK225,S:20150101:5\n6758,ソニー,O2,100,,S:20000101:2\n\n4755,楽天,J,100,\n9999,不明,X1,100,TA\n");
            StockList list = new StockList();
            LoadingLog log = new LoadingLog();
            object index = New("IndexFile");
            Call(index, "Load", file, list, log);

            Assert.Equal("20240105", Call(index, "get_VersionInfo"));
            Assert.Equal(3, list.Stocks.Count);
            AbstractStockProfile toyota = list.Stocks[0], sony = list.Stocks[1], rakuten = list.Stocks[2];
            Assert.Equal(new[] { "7203", "トヨタ自動車" }, new[] { toyota.Code, toyota.Name });
            Assert.Equal(new object[] { StockExchange.TOKYO, StockExchangeSubType.FIRST, StockFlags.ISSUE_TA, 100 }, new object[] { toyota.Primary.Market, toyota.Primary.MarketSubType, toyota.Primary.StockFlags, toyota.VolumeUnit });
            Assert.Equal(StockProfileFlags.ONLINE | StockProfileFlags.REGARD_IN_MULTISTOCK, toyota.Flags);
            Assert.Equal(new[] { 20150101.0, 5.0 }, new[] { toyota.SplitInfo[0].Date, toyota.SplitInfo[0].Ratio });
            // its daily file is read in tenths of a yen: shown in yen, and an indicator's figure with two decimals
            Assert.Equal(new object[] { 2443.5, "2443.80" }, new object[] { toyota.ToRealPriceD(24435), Velnonex.Chart.IndicatorLocation.Chart.FormatForFigure(2443.8, toyota) });
            Assert.Equal(new object[] { StockExchange.OSAKA, StockExchangeSubType.SECOND, StockFlags.NONE, StockProfileFlags.ONLINE }, new object[] { sony.Primary.Market, sony.Primary.MarketSubType, sony.Primary.StockFlags, sony.Flags });
            Assert.Equal(20000101, sony.SplitInfo[0].Date);
            Assert.Equal(new object[] { "4755", StockExchange.JASDAQ, StockExchangeSubType.NONE, null }, new object[] { rakuten.Code, rakuten.Primary.Market, rakuten.Primary.MarketSubType, rakuten.SplitInfo });
            // the line with an unknown market is left out and reported with its line number
            Assert.Single(log.Messages);
            Assert.Contains("行6 9999,不明,X1", log.Messages[0]);
        }

        // heavens-door's csv for one day: index codes are renamed, the record takes the requested date, of two lines of a stock the larger volume wins
        [Fact]
        public void AHeavensDoorDayFileBecomesOneCandlePerStock()
        {
            string file = Path.Combine(TempDir("heavensdoor"), "20240110.csv");
            File.WriteAllText(file, "NK225,日経平均,33000.5,33500.5,32900,33400,1500000\n7203,トヨタ自動車,2500,2550,2490,2530,1000000\n7203,トヨタ自動車,2501,2551,2491,2531,2000000\nheader,line,with,six,fields,x\n6758,ソニー,12000,12100,11900,12050,500000\n");
            object process = New("HeavensDoorDataUpdateProcess", null, "user", "pw", new[] { 20240109, 20240110 });
            Call(process, "ReadTempCSV", 1, file);

            IDictionary data = (IDictionary)PersonalType("DailyDataUpdateProcess").GetField("_data", Any).GetValue(process);
            Assert.Equal(3, data.Count);
            Func<string, int[]> day = code => {
                object[] candles = (object[])data[code];
                Assert.Null(candles[0]);
                return Record((byte[])candles[1].GetType().GetField("rawdata").GetValue(candles[1]), 0);
            };
            int tenths = unchecked((int)0x80000000);
            Assert.Equal(new[] { 20240110, 330005 | tenths, 335005 | tenths, 32900, 33400, 1500000, 0, 0 }, day("0101"));
            Assert.Equal(new[] { 20240110, 2501, 2551, 2491, 2531, 2000000, 0, 0 }, day("7203"));
            Assert.Equal(new[] { 20240110, 12000, 12100, 11900, 12050, 500000, 0, 0 }, day("6758"));
        }

        // the WelvoTro site with an account and a zip of each day (yyyymmdd, the day's text), served as this process's http proxy
        static DataSitesServer ServeWelvoTro(params string[][] days)
        {
            string site = Path.Combine(TempDir("sites"), "www.welvotro.com");
            Directory.CreateDirectory(Path.Combine(site, "data/2024"));
            File.WriteAllText(Path.Combine(site, ".accounts"), "user1:secret\n");
            foreach (string[] d in days)
                using (ZipArchive zip = new ZipArchive(File.Create(Path.Combine(site, "data/2024/" + d[0] + ".php")), ZipArchiveMode.Create))
                using (StreamWriter w = new StreamWriter(zip.CreateEntry(d[0] + ".txt").Open()))
                    w.Write(d[1]);
            DataSitesServer server = new DataSitesServer(Path.GetDirectoryName(site), 0);
            server.Start();
            System.Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + server.Port + "/");
            return server;
        }

        // the personal plug-in (disabled in the start) as the update reaches it: its preferences and data folder
        static void UsePersonalPlugin(IPoderosaWorld world, string dataHome)
        {
            ICoreServices cs = (ICoreServices)world.GetAdapter(typeof(ICoreServices));
            Type pluginType = PersonalType("PersonalPlugin");
            object plugin = FormatterServices.GetUninitializedObject(pluginType);
            object prefs = New("PersonalPreferences");
            cs.PreferenceExtensionPoint.RegisterExtension(prefs);
            pluginType.GetField("_preferences", Any).SetValue(plugin, prefs);
            pluginType.GetField("_velnonexEnv", Any).SetValue(plugin, new Env { DataHomeDir = dataHome });
            pluginType.GetField("_instance", Any).SetValue(null, plugin);
            // the system's proxy by the program's setting: this process may have read its default proxy before http_proxy was set
            VelnonexRoot.FixedPreferences.EnableWebProxyItem.Value = true;
        }

        // the update as the download dialog runs it: one zip a day from the data site (here the local stand-in, reached as
        // the http proxy), new days appended to the daily files, which the chart then reads
        [Fact]
        public void TheDailyUpdateThroughTheLocalSiteAppendsOnlyNewDaysAndAWrongPasswordIsAnAuthenticationError()
        {
            string dataHome = TempDir("personal") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dataHome + "daily");
            byte[] known = new byte[64];
            Buffer.BlockCopy(new[] { 20240104, 2480, 2500, 2470, 2490, 900000, 0, 0, 20240105, 2490, 2520, 2480, 2500, 800000, 0, 0 }, 0, known, 0, 64);
            File.WriteAllBytes(dataHome + "daily/7203", known);

            // the site's files: the day files 2024-01-05 (already held), 01-09 and 01-10 (01-08 is a holiday)
            DataSitesServer server = ServeWelvoTro(
                new[] { "20240105", "20240105,0101,日経平均,33000,33100,32900,33050,1500000000\n20240105,7203,トヨタ,2490,2520,2480,2500,800000\n" },
                new[] { "20240109", "20240109,0101,日経平均,33100,33200,33000,33150,1600000000\n20240109,7203,トヨタ,2510,2550,2500,2530,1000000\n" },
                new[] { "20240110", "20240110,0101,日経平均,33150,33300,33100,33250,1700000000\n20240110,7203,トヨタ,2530,2545.5,2520,2540,1200000\n" });

            // in the started program, with the personal plug-in's data folder and preferences
            byte[] index = null;
            ProgramStart.Run("personal", new[] { "zenmelio.tactico", "welvotro.cyritia", "jp.co.dravavan.tactico.figureBoard", "jp.co.dravavan.tactico.alert", "jp.co.dravavan.tactico.ordering" },
                delegate(IPoderosaWorld world, System.Windows.Forms.Form main) {
                    UsePersonalPlugin(world, dataHome);

                    // the dialog is the process's host, which shows its progress
                    using (System.Windows.Forms.Form dialog = (System.Windows.Forms.Form)New("DailyDataUpdateDialog")) {
                        IntPtr handle = dialog.Handle;
                        int[] dates = { 20240105, 20240109, 20240110 };
                        Func<string, object> update = password => New("WelvoTroDailyDataUpdateProcess", dialog, "user1", password, dates);

                        object wrong = update("guess");
                        Assert.False((bool)Call(wrong, "Start"));
                        Assert.Equal("認証エラーです", Call(wrong, "get_ErrorMessage"));
                        Assert.Equal(known, File.ReadAllBytes(dataHome + "daily/7203"));

                        object right = update("secret");
                        Assert.True((bool)Call(right, "Start"), (string)Call(right, "get_ErrorMessage"));
                        byte[] once = File.ReadAllBytes(dataHome + "daily/7203");
                        object again = update("secret");
                        Assert.True((bool)Call(again, "Start"), (string)Call(again, "get_ErrorMessage"));
                        Assert.Equal(once, File.ReadAllBytes(dataHome + "daily/7203"));
                        index = File.ReadAllBytes(dataHome + "daily/0101");
                    }
                });
            server.Stop();
            // the index, new here: all three days, its prices in hundredths and its volume in thousands
            Assert.Equal(96, index.Length);
            Assert.Equal(new[] { 20240109, 3310000, 3320000, 3300000, 3315000, 1600000, 0, 0 }, Record(index, 32));

            // the chart's reader: yen become tenths, a decimal price keeps its tenths
            BasicStockProfile toyota = new BasicStockProfile("トヨタ", "7203", StockProfileFlags.ONLINE, 100);
            Records records = new Records();
            ((IStaticQuoteDataLoader)New("OmegaChartStyleDailyDataProvider")).Load(toyota.CreatePrimary(StockExchange.T, StockExchangeSubType.Ichibu, StockFlags.None), Quote.QuoteUnit.Daily, 0, records, QuoteLoadOption.None);
            Assert.Null(records.Failure);
            Assert.True(records.IsCompleted);
            Assert.Equal(new[] { 20240104, 20240105, 20240109, 20240110 }, records.Rows.ConvertAll(r => r[0]));
            Assert.Equal(new[] { 20240110, 25300, 25455, 25200, 25400, 1200000, 0, 0 }, records.Rows[3]);
            // a listed stock with no daily file yet has no latest date, which the back-tests' cache asks of every stock
            int latest;
            Assert.False(((IStaticQuoteDataLoader)New("OmegaChartStyleDailyDataProvider")).GetLatestDateOfLocalData(new BasicStockProfile("新規", "1301", StockProfileFlags.ONLINE, 100).CreatePrimary(StockExchange.T, StockExchangeSubType.Ichibu, StockFlags.None), Quote.QuoteUnit.Daily, out latest));
        }

        // with the screening database preference on, the update rewrites the database that a screening before it left open
        [Fact]
        public void TheDailyUpdateAppendsTheNewDayToTheScreeningDatabaseAScreeningHasOpen()
        {
            string dataHome = TempDir("personal") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dataHome + "daily");
            byte[] known = new byte[32];
            Buffer.BlockCopy(new[] { 20240105, 2490, 2520, 2480, 2500, 800000, 0, 0 }, 0, known, 0, 32);
            File.WriteAllBytes(dataHome + "daily/7203", known);
            DataSitesServer server = ServeWelvoTro(new[] { "20240109", "20240109,7203,トヨタ,2510,2550,2500,2530,1000000\n" });

            int[] last = null;
            ProgramStart.Run("personaldb", new[] { "zenmelio.tactico", "welvotro.cyritia", "jp.co.dravavan.tactico.figureBoard", "jp.co.dravavan.tactico.alert", "jp.co.dravavan.tactico.ordering" },
                delegate(IPoderosaWorld world, System.Windows.Forms.Form main) {
                    UsePersonalPlugin(world, dataHome);
                    BasicStockProfile toyota = new BasicStockProfile("トヨタ", "7203", StockProfileFlags.ONLINE, 100);
                    toyota.CreatePrimary(StockExchange.T, StockExchangeSubType.Ichibu, StockFlags.None);
                    VelnonexRoot.GlobalStockCollection.Add(toyota);

                    // the database of the known day, opened by the screening cache as a screening run does
                    string db = ScreeningPlugin.Instance.DailyDataBasePath;
                    MMFQuoteBaseBuilder builder = new MMFQuoteBaseBuilder(db, 10);
                    using (FileStream f = File.OpenRead(dataHome + "daily/7203"))
                        builder.AppendQuote(toyota, f);
                    builder.Close();
                    Assert.NotNull(ScreeningPlugin.Instance.DailyDataCache.Request(toyota));
                    Assert.NotNull(ScreeningPlugin.Instance.DailyDataCache.MMFQuoteBase);

                    ScreeningPlugin.Instance.Preferences.MMFQuoteAutoUpdateItem.Value = true;
                    using (System.Windows.Forms.Form dialog = (System.Windows.Forms.Form)New("DailyDataUpdateDialog")) {
                        IntPtr handle = dialog.Handle;
                        object update = New("WelvoTroDailyDataUpdateProcess", dialog, "user1", "secret", new[] { 20240109 });
                        Assert.True((bool)Call(update, "Start"), (string)Call(update, "get_ErrorMessage"));
                    }
                    MMFQuoteBase mmf = new MMFQuoteBase(db);
                    MMFQuote q;
                    mmf.RequestMMFQuote("7203", out q);
                    last = new[] { q.Count, q.LastCandle.RawTime, q.LastCandle.Close };
                    mmf.Dispose();
                    VelnonexRoot.GlobalStockCollection.Remove(toyota);
                });
            server.Stop();
            Assert.Equal(new[] { 2, 20240109, 25300 }, last);
        }

        // File "データの初期化" with a zip of one's own: OK without a file name, or with a file that is no zip, is warned of and the dialog stays open
        // (under Mono a button's DialogResult closes the modal dialog before the click handler can keep it); the zip then
        // fills the data folder
        [Fact]
        public void TheDataSetUpFromALocalZipFillsTheDataFolderAfterWarningsThatKeepTheDialogOpen()
        {
            string dataHome = TempDir("personal") + Path.DirectorySeparatorChar;
            string zipFile = Path.Combine(TempDir("zip"), "SD.zip");
            byte[] day = new byte[32];
            Buffer.BlockCopy(new[] { 20240110, 2530, 2545, 2520, 2540, 1200000, 0, 0 }, 0, day, 0, 32);
            using (ZipArchive zip = new ZipArchive(File.Create(zipFile), ZipArchiveMode.Create)) {
                using (StreamWriter w = new StreamWriter(zip.CreateEntry("index.txt").Open()))
                    w.Write("date=20240110\n7203,トヨタ自動車,T1,100,TA\n");
                using (Stream s = zip.CreateEntry("daily/7203").Open())
                    s.Write(day, 0, day.Length);
            }
            string badZip = Path.Combine(Path.GetDirectoryName(zipFile), "bad.zip");
            File.WriteAllText(badZip, "not a zip");
            List<string> warnings = new List<string>();
            System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.None;
            ProgramStart.Run("initdata", new[] { "zenmelio.tactico", "welvotro.cyritia", "jp.co.dravavan.tactico.figureBoard", "jp.co.dravavan.tactico.alert", "jp.co.dravavan.tactico.ordering" },
                delegate(IPoderosaWorld world, System.Windows.Forms.Form main) {
                    Type pluginType = PersonalType("PersonalPlugin");
                    object plugin = FormatterServices.GetUninitializedObject(pluginType);
                    pluginType.GetField("_coreServices", Any).SetValue(plugin, world.GetAdapter(typeof(ICoreServices)));
                    pluginType.GetField("_velnonexEnv", Any).SetValue(plugin, new Env { DataHomeDir = dataHome });
                    pluginType.GetField("_instance", Any).SetValue(null, plugin);
                    using (System.Windows.Forms.Form dialog = (System.Windows.Forms.Form)New("InitDataDialog")) {
                        System.Windows.Forms.Button ok = (System.Windows.Forms.Button)dialog.AcceptButton;
                        int step = 0;
                        DateTime limit = DateTime.Now.AddSeconds(30);
                        EventHandler idle = delegate {
                            System.Windows.Forms.Form top = System.Windows.Forms.Application.OpenForms[System.Windows.Forms.Application.OpenForms.Count - 1];
                            if (top != dialog && top != main && top.Visible) {
                                warnings.Add(top.Text); // the warning's message box
                                top.Close();
                            }
                            else if (top == dialog && step == 0) {
                                step = 1;
                                ((System.Windows.Forms.RadioButton)dialog.GetType().GetField("_externalData", Any).GetValue(dialog)).Checked = true;
                                ok.PerformClick();
                            }
                            else if (top == dialog && step < 3) {
                                ((System.Windows.Forms.TextBox)dialog.GetType().GetField("_fileNameBox", Any).GetValue(dialog)).Text = step++ == 1 ? badZip : zipFile;
                                ok.PerformClick();
                            }
                            else if (top == dialog && DateTime.Now > limit)
                                dialog.Close();
                        };
                        System.Windows.Forms.Application.Idle += idle;
                        try {
                            result = dialog.ShowDialog(main);
                        }
                        finally {
                            System.Windows.Forms.Application.Idle -= idle;
                        }
                    }
                });
            Assert.Equal(2, warnings.Count);
            Assert.Equal(System.Windows.Forms.DialogResult.OK, result);
            Assert.Equal(day, File.ReadAllBytes(dataHome + "daily/7203"));
            Assert.StartsWith("date=20240110", File.ReadAllText(dataHome + "index.txt"));
        }
    }
}
