using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Brarevan.ORT;
using Poderosa;
using Poderosa.Commands;
using Poderosa.Plugins;
using Velnonex.Bookmark;
using Velnonex.Chart;
using Velnonex.Data;
using Velnonex.Environment;
using Velnonex.PointFigure;
using Velnonex.Values;
using Xunit;

using Loader = Velnonex.Tests.ChartTests.Loader;

namespace Velnonex.Tests
{
    // tools of an open chart: the indicator editor, free lines, bookmarks (started program), point & figure columns
    [Collection("VelnonexRoot")]
    public class ChartToolsTests
    {
        // closes 100, 125, 140, 135, 105, 100, 130, 150 in boxes of 10: up to 140 (135 neither extends nor
        // reverses), down from 130 to 91 at 105 (three boxes below 140), up from 101 to 150 at 130
        [Fact]
        public void PointAndFigureMakesOneColumnPerRunAndTurnsOnAThreeBoxReversal()
        {
            ConcreteQuote q = new ConcreteQuote(Quote.QuoteUnit.Daily);
            int[] closes = { 100, 125, 140, 135, 105, 100, 130, 150 };
            for (int i = 0; i < closes.Length; i++)
                q.Add(20240304 + i, closes[i], closes[i], closes[i], closes[i], 10, 0, 0);

            ConcreteQuote pf = PFQuoteGenerator.GeneratePointAndFigure(q, 10, true);

            Assert.Equal(3, pf.Count);
            Assert.Equal(new[] { 91, 140, 130, 91, 101, 150 }, new[] {
                pf.CandleAt(0).Open, pf.CandleAt(0).Close, pf.CandleAt(1).Open, pf.CandleAt(1).Close, pf.CandleAt(2).Open, pf.CandleAt(2).Close });
            Assert.Equal(20240308, pf.CandleAt(1).RawTime);
        }

        // the registered command opens the editor; the parameter n is set from 3 to 2 and OK pressed
        [Fact]
        public void AParameterCommittedInTheIndicatorEditorChangesTheIndicatorValues()
        {
            RunOnChart(delegate(StaticChartSession session, Stock a, Stock b, Action<Func<Form, bool>> answer) {
                StaticChartDocument doc = session.Document;
                RuntimeIndicatorElement ma = doc.Indicators.GetElementAt(0);
                Assert.Equal(1580.0, doc.GetIndicatorValue(ma, doc.SectionInfo.LastPosition), 6);
                answer(delegate(Form f) {
                    MultipleIndicatorEditor editor = f as MultipleIndicatorEditor;
                    if (editor == null)
                        return false;
                    Find<NumericUpDown>(editor)[0].Value = 2;
                    ((Button)editor.AcceptButton).PerformClick();
                    return true;
                });
                Assert.Equal(CommandResult.Succeeded, ChartPlugin.Instance.ChartCommands.showTechinalIndicatorsDialog.InternalExecute((ICommandTarget)session.ViewContent));
                Assert.Equal("MA2", ma.Label);
                Assert.Equal(1585.0, doc.GetIndicatorValue(ma, doc.SectionInfo.LastPosition), 6);
            });
        }

        // a line drawn with the mouse on stock A is gone on B and back on A
        [Fact]
        public void AFreeLineSavedForAStockIsRestoredForItAndNotForAnother()
        {
            string saved = null;
            RunOnChart(delegate(StaticChartSession session, Stock a, Stock b, Action<Func<Form, bool>> answer) {
                DrawLine(session.ViewContent);
                Assert.Equal(1, Count(session.Document.FreeLineSet));
                saved = session.Document.FreeLineSet.Serialize(session.Document.SourceQuote);
                session.SetCurrentStockCommand(b);
            }, delegate(StaticChartSession session, Stock a, Stock b, Action<Func<Form, bool>> answer) {
                Assert.Same(b, session.CurrentStock);
                Assert.Equal(0, Count(session.Document.FreeLineSet));
                session.SetCurrentStockCommand(a);
            }, delegate(StaticChartSession session, Stock a, Stock b, Action<Func<Form, bool>> answer) {
                Assert.Same(a, session.CurrentStock);
                Assert.Equal(1, Count(session.Document.FreeLineSet));
                Assert.Equal(saved, session.Document.FreeLineSet.Serialize(session.Document.SourceQuote));
            });
        }

        // "自由直線のクリア" clears the saved lines too: they do not come back when the stock is shown again
        [Fact]
        public void ClearedFreeLinesStayClearedWhenTheStockIsShownAgain()
        {
            RunOnChart(delegate(StaticChartSession session, Stock a, Stock b, Action<Func<Form, bool>> answer) {
                DrawLine(session.ViewContent);
                Assert.Equal(CommandResult.Succeeded, ChartPlugin.Instance.ChartCommands.clearFreeLine.InternalExecute((ICommandTarget)session.ViewContent));
                session.SetCurrentStockCommand(b);
            }, delegate(StaticChartSession session, Stock a, Stock b, Action<Func<Form, bool>> answer) {
                session.SetCurrentStockCommand(a);
            }, delegate(StaticChartSession session, Stock a, Stock b, Action<Func<Form, bool>> answer) {
                Assert.Same(a, session.CurrentStock);
                Assert.Equal(0, Count(session.Document.FreeLineSet));
            });
        }

        // the colour scheme "白" chosen on the option dialog's "フォントと色の設定" page repaints the open chart white
        [Fact]
        public void TheColourSchemeChosenInTheOptionDialogTurnsTheOpenChartWhite()
        {
            RunOnChart(delegate(StaticChartSession session, Stock a, Stock b, Action<Func<Form, bool>> answer) {
                Control chart = session.ViewContent.ContainerControl;
                Assert.Equal(System.Drawing.Color.Black, chart.BackColor);
                answer(delegate(Form f) {
                    ComboBox scheme = Find<ComboBox>(f).Find(c => c.Items.Contains("白"));
                    if (scheme == null)
                        return false;
                    scheme.SelectedIndex = 1;
                    ((Button)f.AcceptButton).PerformClick();
                    return true;
                });
                Assert.Equal(CommandResult.Succeeded, VelnonexPlugin.Instance.CommandManager.Find("org.poderosa.optiondialog.open").InternalExecute(null));
                Assert.Equal(System.Drawing.Color.White, chart.BackColor);
            });
        }

        // "ブックマークへ追加" into the root folder, twice: the second is refused with a warning
        [Fact]
        public void AStockBookmarkedTwiceIsRefusedTheSecondTime()
        {
            RunOnChart(delegate(StaticChartSession session, Stock a, Stock b, Action<Func<Form, bool>> answer) {
                List<string> warnings = new List<string>();
                Func<Form, bool> pickRoot = delegate(Form f) {
                    if (f is SelectBookmarkFolderDialog)
                        ((Button)f.AcceptButton).PerformClick();
                    else {
                        warnings.Add(f.Text);
                        f.Close();
                    }
                    return false;
                };
                IGeneralCommand add = ChartPlugin.Instance.ChartCommands.addToBookmark;
                answer(pickRoot);
                Assert.Equal(CommandResult.Succeeded, add.InternalExecute((ICommandTarget)session.ViewContent));
                Assert.Empty(warnings);
                Assert.Equal(CommandResult.Failed, add.InternalExecute((ICommandTarget)session.ViewContent));
                answer(null);
                Assert.Single(warnings);
                Assert.Single(VelnonexRoot.Bookmark.RootFolder.Items, i => i is StockBookmark && ((StockBookmark)i).Value == a);
            });
        }

        static List<T> Find<T>(Control c) where T : Control
        {
            List<T> l = new List<T>();
            foreach (Control x in c.Controls) {
                if (x is T)
                    l.Add((T)x);
                l.AddRange(Find<T>(x));
            }
            return l;
        }

        // a line drawn with the mouse from 30 bars back from the right edge to 10 bars back
        static void DrawLine(ChartViewContentBase view)
        {
            System.Drawing.Rectangle r = view.ChartDrawing.MainLocation.Value;
            Assert.False(r.IsEmpty);
            int pitch = view.ChartDrawing.ChartDrawingSettings.candlePitch;
            int x0 = r.Right - pitch * 30, x1 = r.Right - pitch * 10, y0 = r.Top + r.Height * 3 / 4, y1 = r.Top + r.Height / 2;
            view.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x0, y0, 0));
            view.OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, (x0 + x1) / 2, y1, 0));
            view.OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, x1, y1, 0));
            view.OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x1, y1, 0));
        }

        static int Count(FreeLineSet set)
        {
            int n = 0;
            foreach (FreeLine l in set)
                n++;
            return n;
        }

        delegate void Step(StaticChartSession session, Stock a, Stock b, Action<Func<Form, bool>> answer);

        const string Kit = "<tactico-extension id='tools' version='1.0'><chart id='daily-ma' description='日足' unit='daily'>"
            + "<parameter id='n' initial='3'/>"
            + "<indicatorDefinition id='MA' label='移動平均' location='chart' parameters='int n'><element id='MA' label='MA{n}'>ma(n)</element></indicatorDefinition>"
            + "<indicator name='MA' args='$n'/></chart></tactico-extension>";

        // 60 days from 2024-01-04, closes first_close + 10 a day
        static Stock AddStock(Loader loader, string code, int first_close)
        {
            BasicStockProfile p = new BasicStockProfile("銘柄" + code, code, StockProfileFlags.None, 100);
            p.CreatePrimary(StockExchange.T, StockExchangeSubType.Ichibu, StockFlags.None);
            VelnonexRoot.GlobalStockCollection.Add(p);
            int[][] d = new int[60][];
            for (int i = 0; i < d.Length; i++) {
                DateTime t = new DateTime(2024, 1, 4).AddDays(i);
                int c = first_close + i * 10;
                d[i] = new int[] { t.Year * 10000 + t.Month * 100 + t.Day, c, c + 5, c - 5, c, 1000 };
            }
            loader.Data[p.Primary] = d;
            return p.Primary;
        }

        // the started program (ProgramStart), a chart of stock A (1000..1590) opened from the session factory; each step runs
        // once the document is complete; answer(f) is given each form a step opens above the main window until it returns true
        static void RunOnChart(params Step[] steps)
        {
            ProgramStart.Run("charttools", new string[] {
                "zenmelio.tactico", "welvotro.cyritia", "jp.co.dravavan.tactico.figureBoard", "jp.co.dravavan.tactico.alert", "jp.co.dravavan.tactico.ordering" },
                delegate(IPoderosaWorld world, Form window) {
                    Loader loader = new Loader();
                    typeof(DateBasedQuoteProvider).GetField("_dataLoader", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(VelnonexRoot.DateBasedQuoteProvider, loader);
                    Stock a = AddStock(loader, "2301", 1000);
                    Stock b = AddStock(loader, "2302", 500);
                    VelnonexRoot.GlobalStockCollection.AfterRegistrationAction();
                    ExtensionKit kit = new ExtensionKit("tools.tactico");
                    new XmlORReader("tools.tactico", new StringReader(Kit)).Read(VelnonexRoot.SchemaRoot.ExtensionKitSchema, kit);
                    kit.Load();
                    VelnonexRoot.SchemaRoot.AddFixedExtensionKit(kit);

                    StaticChartSession session = (StaticChartSession)ChartPlugin.Instance.StaticChartSessionFactory.CreateSession("tools.daily-ma,2301");
                    VelnonexPlugin.Instance.SessionManager.StartNewSession(session, VelnonexPlugin.Instance.ActivePoderosaWindow.ViewManager.GetCandidateViewForNewDocument());
                    Func<Form, bool> answer = null;
                    EventHandler idle = delegate {
                        Form top = Application.OpenForms[Application.OpenForms.Count - 1];
                        if (top != window && top.Visible && answer != null && answer(top))
                            answer = null;
                    };
                    Application.Idle += idle;
                    try {
                        foreach (Step step in steps) {
                            DateTime limit = DateTime.Now.AddSeconds(30);
                            while (session.Document.DocumentStatus != VelnonexDocumentStatus.Complete) {
                                Assert.True(DateTime.Now < limit, "the chart did not complete");
                                Application.DoEvents();
                                Thread.Sleep(10);
                            }
                            for (int i = 0; i < 5; i++)
                                Application.DoEvents();
                            step(session, a, b, delegate(Func<Form, bool> f) { answer = f; });
                        }
                    }
                    finally {
                        Application.Idle -= idle;
                    }
                });
        }
    }
}
