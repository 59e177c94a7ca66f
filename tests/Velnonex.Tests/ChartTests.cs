using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Brarevan.ORT;
using Poderosa;
using Poderosa.Boot;
using Poderosa.Commands;
using Poderosa.Forms;
using Poderosa.Plugins;
using Velnonex.Chart;
using Velnonex.Data;
using Velnonex.Environment;
using Velnonex.Values;
using Xunit;

namespace Velnonex.Tests
{
    // a static chart session made by the chart plug-in's session factory, in the started program, on daily quotes a test loader serves
    [Collection("VelnonexRoot")]
    public class ChartTests
    {
        // daily quotes served from memory, shared with the chart tools' tests
        internal class Loader : IStaticQuoteDataLoader
        {
            public readonly Dictionary<Stock, int[][]> Data = new Dictionary<Stock, int[][]>();
            public int GuessLatestTradeDate { get { return 20991231; } }
            public bool GetLatestDateOfLocalData(Stock stock, Quote.QuoteUnit unit, out int date) { date = 20240304; return true; }
            public AsyncOpResult UpdateLocalData(Stock stock, Quote.QuoteUnit unit, bool reload_required, out string errorMsg) { errorMsg = null; return AsyncOpResult.Succeeded; }
            public void Load(Stock stock, Quote.QuoteUnit unit, int max_length, IStaticQuoteWriteStream holder, QuoteLoadOption option)
            {
                int[][] d = Data[stock];
                holder.InitializeStream(d.Length, false, true, SplitReflection.NotRefrected);
                foreach (int[] c in d)
                    holder.AddRecord(c[0], c[1], c[2], c[3], c[4], c[5], 0, 0);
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

        const string Kit = "<tactico-extension id='test' version='1.0'><chart id='daily-ma' description='日足' unit='daily'>"
            + "<parameter id='n' initial='3'/>"
            + "<indicatorDefinition id='MA' label='移動平均' location='chart' parameters='int n'><element id='MA' label='MA{n}'>ma(n)</element></indicatorDefinition>"
            + "<indicator name='MA' args='$n'/></chart></tactico-extension>";

        static readonly int[] Dates = { 20240226, 20240227, 20240228, 20240229, 20240301, 20240304 };

        static Stock AddStock(Loader loader, string code, int first_close, SplitInfo[] splits)
        {
            BasicStockProfile p = new BasicStockProfile("銘柄" + code, code, StockProfileFlags.None, 100);
            p.SplitInfo = splits;
            p.CreatePrimary(StockExchange.T, StockExchangeSubType.Ichibu, StockFlags.None);
            VelnonexRoot.GlobalStockCollection.Add(p);
            int[][] d = new int[Dates.Length][];
            for (int i = 0; i < d.Length; i++)
                d[i] = new int[] { Dates[i], first_close + i * 10, first_close + i * 10 + 5, first_close + i * 10 - 5, first_close + i * 10, 1000 };
            loader.Data[p.Primary] = d;
            return p.Primary;
        }

        [Fact]
        public void AChartSessionFromTheFactoryLoadsItsStockMovesBetweenStocksAndSwitchesSplitReflection()
        {
            List<string> seen = new List<string>();
            ProgramStart.Run("chart", new string[] {
                    "zenmelio.tactico", "welvotro.cyritia", "jp.co.dravavan.tactico.figureBoard", "jp.co.dravavan.tactico.alert", "jp.co.dravavan.tactico.ordering" },
                delegate(IPoderosaWorld world, Form main) { Run(seen); });
            Assert.Equal(new[] { "loaded", "next", "prev", "code", "split" }, seen.ToArray());
        }

        // on the UI thread of the started program; each step waits for the document to complete again
        static void Run(List<string> seen)
        {
            Loader loader = new Loader();
            typeof(DateBasedQuoteProvider).GetField("_dataLoader", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(VelnonexRoot.DateBasedQuoteProvider, loader);
            Stock a = AddStock(loader, "1301", 1000, new[] { new SplitInfo(20240229, 2.0) });
            Stock b = AddStock(loader, "1302", 500, null);
            VelnonexRoot.GlobalStockCollection.AfterRegistrationAction();
            ExtensionKit kit = new ExtensionKit("test.tactico");
            new XmlORReader("test.tactico", new StringReader(Kit)).Read(VelnonexRoot.SchemaRoot.ExtensionKitSchema, kit);
            kit.Load();
            VelnonexRoot.SchemaRoot.AddFixedExtensionKit(kit);

            StaticChartSession session = (StaticChartSession)ChartPlugin.Instance.StaticChartSessionFactory.CreateSession("test.daily-ma,1301");
            IPoderosaMainWindow main = VelnonexPlugin.Instance.ActivePoderosaWindow;
            VelnonexPlugin.Instance.SessionManager.StartNewSession(session, main.ViewManager.GetCandidateViewForNewDocument());

            // split 1:2 on 02-29 reflected: the earlier prices are halved; MA(3) of the closes 1030, 1040, 1050
            WaitComplete(session);
            Quote q = session.Document.SourceQuote;
            Assert.Same(a, session.CurrentStock);
            Assert.Equal(6, q.Count);
            Assert.Equal(500, q.CandleAt(0).Close);
            Assert.Equal(1050, q.CandleAt(5).Close);
            RuntimeIndicatorElement ma = session.Document.Indicators.GetElementAt(0);
            Assert.Equal("MA3", ma.Label);
            Assert.Equal(1040.0, session.Document.GetIndicatorValue(ma, session.Document.SectionInfo.LastPosition), 6);
            seen.Add("loaded");

            session.ViewContent.OnKeyDown(new KeyEventArgs(Keys.Down));
            WaitComplete(session);
            Assert.Same(b, session.CurrentStock);
            Assert.Equal(550, session.Document.SourceQuote.CandleAt(5).Close);
            seen.Add("next");

            session.ViewContent.OnKeyDown(new KeyEventArgs(Keys.Up));
            WaitComplete(session);
            Assert.Same(a, session.CurrentStock);
            seen.Add("prev");

            // a digit on the chart starts the code box with it, the caret after it, so the next digits follow it
            session.ViewContent.OnKeyDown(new KeyEventArgs(Keys.D7));
            TextBox box = (TextBox)typeof(ChartViewContentBase).GetField("_codeInputBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(session.ViewContent);
            for (int i = 0; i < 10; i++) { Application.DoEvents(); Thread.Sleep(20); }
            Assert.True(box.Focused);
            Assert.Equal("7", box.Text);
            Assert.Equal(0, box.SelectionLength);
            seen.Add("code");

            ChartPlugin.Instance.ChartCommands.toggleReflectSplit.InternalExecute((ICommandTarget)session.ViewContent);
            Assert.Equal(SplitReflection.None, VelnonexRoot.FixedPreferences.Chart.ReflectSplit);
            Assert.Equal(1000, session.Document.SourceQuote.CandleAt(0).Close);
            seen.Add("split");
        }

        // the program's messages are handled until the document is complete
        static void WaitComplete(StaticChartSession session)
        {
            DateTime limit = DateTime.Now.AddSeconds(60);
            do {
                Assert.True(DateTime.Now < limit, "the chart steps did not finish");
                Application.DoEvents();
                Thread.Sleep(20);
            } while (session.Document.DocumentStatus != VelnonexDocumentStatus.Complete);
        }
    }
}
