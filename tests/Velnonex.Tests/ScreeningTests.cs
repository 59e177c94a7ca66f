using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Brarevan.ORT;
using Poderosa;
using Poderosa.Boot;
using Poderosa.Plugins;
using Velnonex.Data;
using Velnonex.Environment;
using Velnonex.Evaluators;
using Velnonex.Screening;
using Velnonex.Screening.Editor;
using Velnonex.Values;
using Xunit;


namespace Velnonex.Tests
{
    // screening runs and back-tests over stocks whose daily quotes a test loader serves
    public class ScreeningTests
    {
        // serves each stock's candles {date, open, high, low, close, volume}, the last max_length of them; prices are
        // given in yen and served in tenths of a yen, the unit the program keeps daily quotes in
        class TestLoader : IStaticQuoteDataLoader
        {
            public readonly Dictionary<Stock, int[][]> Data = new Dictionary<Stock, int[][]>();
            public int GuessLatestTradeDate { get { return 20991231; } }
            public bool GetLatestDateOfLocalData(Stock stock, Quote.QuoteUnit unit, out int date)
            {
                int[][] d = Data[stock];
                date = d[d.Length - 1][0];
                return true;
            }
            public AsyncOpResult UpdateLocalData(Stock stock, Quote.QuoteUnit unit, bool reload_required, out string errorMsg)
            {
                errorMsg = null;
                return AsyncOpResult.Succeeded;
            }
            public void Load(Stock stock, Quote.QuoteUnit unit, int max_length, IStaticQuoteWriteStream holder, QuoteLoadOption option)
            {
                int[][] d;
                if (!Data.TryGetValue(stock, out d))
                    throw new FileNotFoundException(stock.Profile.Code);
                int start = max_length > 0 ? Math.Max(0, d.Length - max_length) : 0;
                holder.InitializeStream(d.Length - start, false, true, SplitReflection.Reflected);
                for (int i = start; i < d.Length; i++)
                    holder.AddRecord(d[i][0], d[i][1] * 10, d[i][2] * 10, d[i][3] * 10, d[i][4] * 10, d[i][5], 0, 0);
                holder.Complete(null);
            }
            public AsyncOpResult AsyncLoad(Stock stock, Quote.QuoteUnit unit, int max_length, IStaticQuoteWriteStream holder, QuoteLoadOption option, ref string error)
            {
                Load(stock, unit, max_length, holder, option);
                return AsyncOpResult.Succeeded;
            }
            public void Prepare(IPrimaryStreamDataHostBase site) { }
            public void Terminate() { }
            public IAdaptable GetAdapter(Type adapter) { return adapter.IsInstanceOfType(this) ? this : null; }
        }

        static TestLoader _loader;

        // VelnonexRoot (once per process), a screening plug-in in a world of its own, and the test loader as the daily data source
        static TestLoader Setup()
        {
            VelnonexVersionInfo.Init(VelnonexEditions.WelvoTroPersonal, VelnonexVersionCategory.Regular);
            if (VelnonexRoot.Functions == null) {
                VelnonexEnvironmentParam p = new VelnonexEnvironmentParam();
                p.SetupForUnitTest();
                VelnonexRoot.Init(p);
            }
            FunctionLibrary._root = VelnonexRoot.Functions;
            EvaluatorBuildContext._root = VelnonexRoot.Functions;
            if (_loader == null) {
                IPoderosaApplication app = PoderosaStartup.CreatePoderosaApplication(new string[] { "-p", Path.Combine(Path.GetTempPath(), "velnonex-screening-" + Guid.NewGuid().ToString("N")) });
                new ScreeningPlugin().InitializePlugin((IPoderosaWorld)app.GetAdapter(typeof(IPoderosaWorld)));
                _loader = new TestLoader();
            }
            typeof(DateBasedQuoteProvider).GetField("_dataLoader", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(VelnonexRoot.DateBasedQuoteProvider, _loader);
            ScreeningPlugin.Instance.DailyDataCache.Clear();
            ScreeningPlugin.Instance.DailyDataCache.InitEnv(false, false, _loader);
            VelnonexRoot.GlobalStockCollection.Clear();
            _loader.Data.Clear();
            return _loader;
        }

        static BasicStockProfile AddStock(TestLoader loader, string code, int[][] candles)
        {
            BasicStockProfile prof = new BasicStockProfile("銘柄" + code, code, StockProfileFlags.None, 100);
            prof.CreatePrimary(StockExchange.T, StockExchangeSubType.Ichibu, StockFlags.None);
            VelnonexRoot.GlobalStockCollection.Add(prof);
            loader.Data[prof.Primary] = candles;
            return prof;
        }

        // trading days from 2024-02-19, closes as given; open = close, high = close + 1, low = close - 1
        static readonly int[] Dates = { 20240219, 20240220, 20240221, 20240222, 20240226, 20240227, 20240228, 20240229, 20240301, 20240304 };
        static int[][] Closes(params int[] closes)
        {
            int[][] r = new int[closes.Length][];
            int first = Dates.Length - closes.Length;
            for (int i = 0; i < closes.Length; i++)
                r[i] = new int[] { Dates[first + i], closes[i], closes[i] + 1, closes[i] - 1, closes[i], 1000 };
            return r;
        }

        static ScreeningQuery Query(string filter)
        {
            ScreeningSchema s = new ScreeningSchema();
            s.id.SetValue("test");
            s.title.SetValue("5日移動平均より上");
            s.filter.SetValue(filter);
            AddColumn(s, "乖離率", "(close() - ma(5)) / ma(5) * 100", "F2");
            AddColumn(s, "終値", "close()", null);
            AddColumn(s, "順位", "rank", null);
            ScreeningQuery q = new ScreeningQuery();
            q.ConstructWithSchema(s);
            q.OriginDate = 20240304;
            return q;
        }

        static void AddColumn(ScreeningSchema s, string label, string expression, string format)
        {
            ScreeningSchemaColumn c = new ScreeningSchemaColumn();
            c.label.SetValue(label);
            c.expression.SetValue(expression);
            c.format.SetValue(format);
            s.column.Add(c);
        }

        [Fact]
        public void AScreeningListsTheStocksThatMeetTheConditionWithTheirColumnValuesBestFirst()
        {
            TestLoader loader = Setup();
            AddStock(loader, "1001", Closes(100, 100, 100, 100, 100, 100, 100, 100, 100, 110)); // ma(5) 102: +7.84%
            AddStock(loader, "1002", Closes(120, 118, 116, 114, 112, 110, 108, 106, 104, 102)); // falling: below its average
            AddStock(loader, "1003", Closes(200, 200, 200, 200, 200, 200, 200, 200, 200, 250)); // ma(5) 210: +19.05%

            ScreeningExecutor exec = new ScreeningExecutor(Query("close() > ma(5)"));
            Assert.True(exec.Execute(null));
            ScreeningResult r = exec.Result;

            Assert.Equal(2, r.Count);
            Assert.Equal("1003", r[0].StockProfile.Code);
            Assert.Equal("1001", r[1].StockProfile.Code);
            ScreeningQuery q = r.Query;
            Assert.Equal("19.05", q.Columns[0].formatter.Format(r[0].Results[0]));
            Assert.Equal("250.00", q.Columns[1].formatter.Format(r[0].Results[1])); // a number without format: two decimals
            Assert.Equal(1, ((BInt)r[0].Results[2]).Value);
            Assert.Equal("7.84", q.Columns[0].formatter.Format(r[1].Results[0]));
            Assert.Equal(2, ((BInt)r[1].Results[2]).Value);
            Assert.Equal(new[] { "1002" }, r.FilteredStocks.ConvertAll(p => p.Code).ToArray());
        }

        [Fact]
        public void AStockWhoseConditionIsNilEvenOnItsWholeHistoryIsSkipped()
        {
            TestLoader loader = Setup();
            AddStock(loader, "1001", Closes(100, 100, 100, 100, 100, 100, 100, 100, 100, 110));
            AddStock(loader, "1004", Closes(300, 300, 400)); // three days: ma(5) is nil

            ScreeningExecutor exec = new ScreeningExecutor(Query("close() > ma(5)"));
            Assert.True(exec.Execute(null));

            Assert.Equal(1, exec.Result.Count);
            Assert.Equal("1001", exec.Result[0].StockProfile.Code);
            Assert.Equal(new[] { "1004" }, exec.Result.FilteredStocks.ConvertAll(p => p.Code).ToArray());
            Assert.Empty(exec.Result.ErrorStocks);
        }

        // one daily file: 8 ints a candle (date, open, high, low, close, volume, credit long, credit short)
        internal static MemoryStream DailyFile(params int[][] candles)
        {
            MemoryStream m = new MemoryStream();
            BinaryWriter w = new BinaryWriter(m);
            foreach (int[] c in candles) {
                foreach (int v in c)
                    w.Write(v);
                w.Write(0);
                w.Write(0);
            }
            w.Flush();
            m.Position = 0;
            return m;
        }

        [Fact]
        public void TheDatabaseBuildersFileReadsBackAsTheLastCandlesOfEachStock()
        {
            string path = Path.Combine(Path.GetTempPath(), "velnonex-mmf-" + Guid.NewGuid().ToString("N"));
            BasicStockProfile a = new BasicStockProfile("A", "1301", StockProfileFlags.None, 1000);
            BasicStockProfile b = new BasicStockProfile("B", "7203", StockProfileFlags.None, 100);
            MMFQuoteBaseBuilder builder = new MMFQuoteBaseBuilder(path, 3);
            builder.AppendQuote(a, DailyFile(
                new[] { 20240301, 100, 110, 90, 105, 500 },
                new[] { 20240304, 105, 112, 101, 111, 600 },
                new[] { 20240305, 111, 115, 108, 109, 700 },
                new[] { 20240306, 109, 109, 109, 109, 0 },    // no trade: takes the last close
                new[] { 20240307, 110, 120, 100, 118, 900 }));
            builder.AppendQuote(b, DailyFile(
                new[] { 20240306, 2000, 2100, 1990, 2050, 30000 },
                new[] { 20240307, 2050, 2060, 2000, 2010, 20000 }));
            BasicStockProfile c = new BasicStockProfile("C", "9984", StockProfileFlags.None, 100);
            c.SplitInfo = new[] { new SplitInfo(20240306, 2.0) };
            builder.AppendQuote(c, DailyFile(
                new[] { 20240304, 1000, 1000, 1000, 1000, 100 },
                new[] { 20240305, 990, 990, 990, 990, 0 },         // before the split, with the last close, halved once
                new[] { 20240306, 500, 500, 500, 500, 200 }));
            builder.Close();

            MMFQuoteBase mmf = new MMFQuoteBase(path);
            try {
                Assert.Equal(3, mmf.TagCount);
                MMFQuote qa, qb, qc;
                Assert.False(mmf.RequestMMFQuote("1301", out qa)); // more candles than kept
                Assert.True(mmf.RequestMMFQuote("7203", out qb));
                // prices are stored tenfold
                Assert.Equal(3, qa.Count);
                AssertCandle(qa.CandleAt(0), 20240305, 1110, 1150, 1080, 1090, 700);
                AssertCandle(qa.CandleAt(1), 20240306, 1090, 1090, 1090, 1090, 0);
                AssertCandle(qa.CandleAt(2), 20240307, 1100, 1200, 1000, 1180, 900);
                Assert.Equal(2, qb.Count);
                AssertCandle(qb.CandleAt(0), 20240306, 20000, 21000, 19900, 20500, 30000);
                AssertCandle(qb.LastCandle, 20240307, 20500, 20600, 20000, 20100, 20000);
                Assert.True(mmf.RequestMMFQuote("9984", out qc));
                AssertCandle(qc.CandleAt(1), 20240305, 5000, 5000, 5000, 5000, 0);
            }
            finally {
                mmf.Dispose();
                File.Delete(path);
            }
        }

        // the option page "売買検証" in the started program writes what is entered to cyritia.screening, and when the
        // dialog opens again after closing (Dispose) it shows a fresh page with the value kept
        [Fact]
        public void TheScreeningOptionPageKeepsWhatIsEnteredAndIsShownAgainOnTheNextOpening()
        {
            bool disposed = true;
            string shown = null;
            int kept = 0;
            ProgramStart.Run("screeningoptions", new[] { "zenmelio.tactico", "jp.co.dravavan.tactico.figureBoard", "jp.co.dravavan.tactico.alert", "jp.co.dravavan.tactico.ordering" },
                delegate(IPoderosaWorld world, System.Windows.Forms.Form main) {
                    ICoreServices cs = (ICoreServices)world.GetAdapter(typeof(ICoreServices));
                    ScreeningAndAutoTradingOptionPanelExtension page = world.PluginManager.FindExtensionPoint("org.poderosa.optionpanel").GetExtensions().OfType<ScreeningAndAutoTradingOptionPanelExtension>().First();
                    Poderosa.Preferences.IPreferenceFolder[] folders = { cs.Preferences.FindPreferenceFolder("cyritia.screening") };
                    page.InitiUI(folders);
                    page.ContentPanel.Controls.OfType<System.Windows.Forms.TextBox>().First().Text = "1500";
                    Assert.True(page.Commit(folders));
                    page.Dispose();
                    kept = ScreeningPlugin.Instance.Preferences.MaximumDailyDataLength;
                    page.InitiUI(folders);
                    disposed = page.ContentPanel.IsDisposed;
                    shown = page.ContentPanel.Controls.OfType<System.Windows.Forms.TextBox>().First().Text;
                    page.Dispose();
                });
            Assert.Equal(1500, kept);
            Assert.False(disposed);
            Assert.Equal("1500", shown);
        }

        static void AssertCandle(Candle c, int date, int open, int high, int low, int close, int volume)
        {
            Assert.Equal(new[] { date, open, high, low, close, volume }, new[] { c.RawTime, c.Open, c.High, c.Low, c.Close, c.Volume });
        }

        // a kit with one autotrading element, read as the program reads kit files
        static AutoTradingSchema ReadSchema(string autotrading)
        {
            string xml = "<tactico-extension id=\"test\" version=\"1.0\">" + autotrading + "</tactico-extension>";
            ExtensionKit kit = new ExtensionKit("");
            new XmlORReader("", new StringReader(xml)).Read(VelnonexRoot.SchemaRoot.ExtensionKitSchema, kit);
            kit.Load();
            return kit.autotrading[0];
        }

        static AutoTradingResult BackTest(AutoTradingSchema schema, AbstractStockProfile stock, int from, int to)
        {
            AutoTradingQuery q = new AutoTradingQuery();
            q.ConstructWithSchema(schema);
            q.SetParameters(from, to, int.MaxValue, stock);
            AutoTradingExecution exec = new AutoTradingExecution(q);
            exec.Run();
            return exec.Result;
        }

        static int[] C(int date, int open, int high, int low, int close)
        {
            return new[] { date, open, high, low, close, 1000 };
        }

        // buys at the close when it is above 105; takes the profit at the next open once the close is 6 above the entry,
        // cuts the loss at the close once it is 5 below; the results keep prices in tenths of a yen
        [Fact]
        public void ABackTestOfAKnownSeriesTradesWhereTheQuotesSayAndTotalsThem()
        {
            TestLoader loader = Setup();
            BasicStockProfile s = AddStock(loader, "1001", new[] {
                C(20240304, 100, 101, 99, 100), C(20240305, 100, 102, 100, 101), C(20240306, 101, 103, 101, 102),
                C(20240307, 102, 109, 102, 108),   // entry at 108
                C(20240308, 108, 111, 107, 110), C(20240311, 110, 116, 109, 115),   // exit signal
                C(20240312, 116, 117, 99, 100),    // exit at the open, 116
                C(20240313, 100, 101, 98, 99),
                C(20240314, 99, 108, 99, 107),     // entry at 107
                C(20240315, 107, 107, 103, 104),
                C(20240318, 104, 104, 99, 100),    // loss cut at 100
                C(20240319, 100, 102, 100, 101) });
            AutoTradingSchema schema = ReadSchema(
                "<autotrading id=\"t1\" title=\"105超え\" longshort=\"long\">" +
                "<entry type=\"todayclose\"><condition>close() &gt; 105</condition></entry>" +
                "<exit type=\"tomorrowopen\"><condition>close() &gt;= entry() + 6</condition></exit>" +
                "<losscut type=\"todayclose\"><condition>close() &lt;= entry() - 5</condition></losscut>" +
                "</autotrading>");

            AutoTradingResult r = BackTest(schema, s, 20240304, 20240319);
            r.Sort();

            Assert.Equal(2, r.Count);
            SignalResult t1 = r[0], t2 = r[1];
            Assert.Equal(new[] { 20240307, 1080, 20240311, 20240312, 1160, 3 }, new[] { t1.EntryDate, t1.EntryPrice, t1.ExitSignalDate, t1.ExitDate, t1.ExitPrice, t1.DateLength });
            Assert.Equal(SignalResultType.Exit, t1.ResultType);
            Assert.Equal(new[] { 20240314, 1070, 20240318, 20240318, 1000, 2 }, new[] { t2.EntryDate, t2.EntryPrice, t2.ExitSignalDate, t2.ExitDate, t2.ExitPrice, t2.DateLength });
            Assert.Equal(SignalResultType.Losscut, t2.ResultType);

            Assert.Equal(2, r._totalCount);
            Assert.Equal(1, r._exitCount);
            Assert.Equal(1, r._losscutCount);
            Assert.Equal(80, r._totalProfit);
            Assert.Equal(70, r._totalLosscut);
            Assert.Equal(8.0 / 108 - 7.0 / 107, r._totalPerformance, 9);
            Assert.Equal(2.5, r._avgTradeLength, 9);
            Assert.Same(t1, r._maxExit);
            Assert.Same(t2, r._maxLosscut);
            // a day per trading day; one unit of 100 shares, amounts in yen: the cash ends 800 - 700 up
            Assert.Equal(12, r.DateTags.Count);
            Assert.Equal(100, r.LastDateTag.cash);
            // the summary shows the totals in yen, as the trade list shows the prices
            using (AutoTradingResultPane pane = new AutoTradingResultPane(r))
                Assert.Contains("利益合計: 8  損失合計: 7  差引: 1", ((System.Windows.Forms.TabControl)pane.Controls[0]).TabPages[1].Controls[0].Text);
        }

        // a stop order 5 below the entry, placed each evening, fills the first day whose low reaches it
        [Fact]
        public void AStopLossFillsOnTheFirstDayTheLowReachesTheStop()
        {
            TestLoader loader = Setup();
            BasicStockProfile s = AddStock(loader, "1001", new[] {
                C(20240304, 100, 100, 100, 100),   // entry at 100
                C(20240305, 100, 101, 97, 98),
                C(20240306, 98, 99, 96, 97),       // 96: not yet
                C(20240307, 97, 98, 93, 94),       // stop at 95
                C(20240308, 94, 95, 92, 93) });
            AutoTradingSchema schema = ReadSchema(
                "<autotrading id=\"t2\" title=\"逆指値\" longshort=\"long\">" +
                "<entry type=\"todayclose\"><condition>close() &gt;= 100</condition></entry>" +
                "<exit type=\"tomorrowopen\"><condition>close() &gt; 200</condition></exit>" +
                "<losscut type=\"gyakusashine\"><condition>true</condition><sashine>entry() - 5</sashine></losscut>" +
                "</autotrading>");

            AutoTradingResult r = BackTest(schema, s, 20240304, 20240308);

            Assert.Equal(1, r.Count);
            Assert.Equal(SignalResultType.Losscut, r[0].ResultType);
            Assert.Equal(20240306, r[0].ExitSignalDate);
            Assert.Equal(20240307, r[0].ExitDate);
            Assert.Equal(950, r[0].ExitPrice);
        }

        [Fact]
        public void TheStrategyEditorsTreeReadsBackWhatItWrites()
        {
            Setup();
            AutoTradingEvalContext.RegisterFunctions();
            ExtensionKit kit = new ExtensionKit("");
            kit.ATEditorIndicator.Add(Indicator("ma", "移動平均", "int n", "25", "ma($n)"));
            VelnonexRoot.SchemaRoot.AddFixedExtensionKit(kit);
            StEditorIndicators indicators = new StEditorIndicators();
            try {
                indicators.Load();
                StEditorNodeBase._conditionFinder = indicators;

                // (ma(5) > yesterday's close && !false) || entry() * 1.05 <= close
                StLogicalEditorNode gt = new StLogicalEditorNode(LogicalNodeType.Greater);
                gt.AddChild(Leaf(new StEditorNodeIndicatorArgument(indicators.Find("ma"), new[] { "5" })));
                gt.AddChild(Leaf(new StEditorNodeIndicatorArgument(indicators.Find("close"), new[] { "1" })));
                StLogicalEditorNode not = new StLogicalEditorNode(LogicalNodeType.Not);
                StLogicalEditorNode f = new StLogicalEditorNode(LogicalNodeType.Const);
                f.SetArgument(new StEditorNodeConstantArgument(0));
                not.AddChild(f);
                StLogicalEditorNode and = new StLogicalEditorNode(LogicalNodeType.And);
                and.AddChild(gt);
                and.AddChild(not);
                StNumericEditorNode mul = new StNumericEditorNode(NumericNodeType.Mul);
                mul.AddChild(Leaf(new StEditorNodeIndicatorArgument(indicators.Entry, null)));
                StNumericEditorNode k = new StNumericEditorNode(NumericNodeType.Const);
                k.SetArgument(new StEditorNodeConstantArgument(1.05));
                mul.AddChild(k);
                StLogicalEditorNode le = new StLogicalEditorNode(LogicalNodeType.LessEq);
                le.AddChild(mul);
                le.AddChild(Leaf(new StEditorNodeIndicatorArgument(indicators.Find("close"), null)));
                StLogicalEditorNode or = new StLogicalEditorNode(LogicalNodeType.Or);
                or.AddChild(and);
                or.AddChild(le);

                string saved = Serialize(or);
                StEditorNodeBase read = StEditorNodeBase.Deserialize(saved);
                Assert.Equal(saved, Serialize(read));
                Assert.Equal(Expression(or), Expression(read));
                Assert.Equal("((ma(5) > shift(1).close() && !(false)) || (entry() * 1.05 ) <= shift(0).close())", Expression(read));
                // the expression it builds is a condition the script language accepts
                Assert.Equal(BT.Bool, EvaluatorBuilderFromText.BuildStandAlone(Expression(read), null, QuoteType.instance, LocalVariable.EmptyArray, BV.EmptyArray).BT);
            }
            finally {
                VelnonexRoot.SchemaRoot.RemoveExtensionKitDirect(kit);
            }
        }

        // the editor's kit file, written by the editor and read as the loader reads kit files, keeps its Japanese text and its quotes and ampersands
        [Fact]
        public void TheStrategyEditorsKitFileReadsBack()
        {
            Setup();
            string xml = "<tactico-extension id=\"strategy_editor\" version=\"1.0\"><autotrading id=\"ED01\" editor=\"complete\" description=\"移動平均の&quot;上抜け&quot; &amp; 出来高\" longshort=\"long\">" +
                "<entry type=\"todayclose\"><condition>ma(5) &gt; ma(25)</condition><editorCondition>&gt; ma (5) ma (25) </editorCondition></entry>" +
                "<exit type=\"todayclose\"><condition>close() &gt; 200</condition></exit><losscut type=\"todayclose\"><condition>close() &lt; 50</condition></losscut></autotrading></tactico-extension>";
            ExtensionKit kit = new ExtensionKit("");
            new XmlORReader("", new StringReader(xml)).Read(VelnonexRoot.SchemaRoot.ExtensionKitSchema, kit);
            kit.Load();
            VelnonexRoot.SchemaRoot.AddFixedExtensionKit(kit);
            string file = Path.Combine(Path.GetTempPath(), "velnonex-ateditor-" + Guid.NewGuid().ToString("N") + ".xml");
            try {
                StEditorSchemaCollection schemas = new StEditorSchemaCollection();
                schemas.Load();
                schemas.WriteToFile(file);

                ExtensionKit read = new ExtensionKit(file);
                using (System.Xml.XmlTextReader r = new System.Xml.XmlTextReader(new FileStream(file, FileMode.Open, FileAccess.Read)))
                    new XmlORReader(file, r).Read(VelnonexRoot.SchemaRoot.ExtensionKitSchema, read);
                Assert.Equal("移動平均の\"上抜け\" & 出来高", read.autotrading[0].description.Value);
                Assert.Equal("> ma (5) ma (25) ", read.autotrading[0].entry[0].editorCondition.Value);
            }
            finally {
                VelnonexRoot.SchemaRoot.RemoveExtensionKitDirect(kit);
                File.Delete(file);
            }
        }

        static StEditorIndicatorItem Indicator(string id, string label, string parameters, string defaultArgs, string expression)
        {
            StEditorIndicatorItem i = new StEditorIndicatorItem();
            i.id.SetValue(id);
            i.title.SetValue(label);
            i.label.SetValue(label);
            i.parameters.SetValue(parameters);
            i.defaultArgs.SetValue(defaultArgs);
            i.paramExpression.SetValue(expression);
            return i;
        }

        static StNumericEditorNode Leaf(StEditorNodeArgumentBase arg)
        {
            StNumericEditorNode n = new StNumericEditorNode(NumericNodeType.Indicator);
            n.SetArgument(arg);
            return n;
        }

        static string Serialize(StEditorNodeBase n)
        {
            StringBuilder b = new StringBuilder();
            n.Serialize(b);
            return b.ToString();
        }

        static string Expression(StEditorNodeBase n)
        {
            StringBuilder b = new StringBuilder();
            n.TryBuildExpression(b, BuildExpressionMode.Run);
            return b.ToString();
        }
    }
}
