using System;
using System.Reflection;
using System.Windows.Forms;
using Poderosa.Plugins;
using Velnonex.Chart;
using Velnonex.Data;
using Velnonex.Drawing;
using Velnonex.Evaluators;
using Velnonex.FigureBoard;
using Velnonex.Values;
using Xunit;

namespace Velnonex.Tests
{
    // the script scratch pad and the gradient chart's relative lines
    [Collection("VelnonexRoot")]
    public class FigureBoardTests
    {
        static FigureBoardTests()
        {
            VelnonexEnvironmentParam p = new VelnonexEnvironmentParam();
            p.SetupForUnitTest();
            VelnonexRoot.Init(p);
        }

        static object Field(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        // F5 on the pad: a script without live codes is evaluated once and its value shown; a script that
        // does not parse is refused by the builder the pad uses, with the place of the error
        [Fact]
        public void ScratchPadShowsTheValueOfAScriptAndRefusesOneThatDoesNotParse()
        {
            // in the started program, its main window the pad's owner
            string value = null;
            ProgramStart.Run("figureboard", new string[] { "zenmelio.tactico", "welvotro.cyritia", "jp.co.dravavan.tactico.figureBoard", "jp.co.dravavan.tactico.alert", "jp.co.dravavan.tactico.ordering" },
                delegate(IPoderosaWorld world, Form main) {
                    using (ScriptScratchPad pad = new ScriptScratchPad(main)) {
                        ((TextBox)Field(pad, "_scriptBox")).Text = "let((a = 6, b = 7)\n a * b - 2)";
                        pad.GetType().GetMethod("OnEval", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(pad, new object[] { null, null });
                        value = ((TextBox)Field(pad, "_valueLabel")).Text;
                    }
                });
            Assert.Equal("40", value);

            VelnonexException e = Assert.Throws<VelnonexException>(() =>
                EvaluatorBuilderFromText.BuildStandAlone("let((a = 6)\n a * )", null, null, LocalVariable.EmptyArray, BV.EmptyArray));
            Assert.Contains("行 2 列", e.Message);
        }

        static ConcreteQuote Daily(params int[] closes)
        {
            ConcreteQuote q = new ConcreteQuote(Quote.QuoteUnit.Daily);
            for (int i = 0; i < closes.Length; i++)
                q.Add(20240304 + i, closes[i], closes[i], closes[i], closes[i], 0, 0, 0);
            return q;
        }

        static Stock Pair(string code)
        {
            BasicStockProfile p = new BasicStockProfile(code, code, StockProfileFlags.Currency, 1);
            return p.CreatePrimary(StockExchange.T, StockExchangeSubType.None, StockFlags.None);
        }

        // as GradientChartDocument builds it with the pivot at the end: the reference pair's closes scaled by the
        // ratio of the two last closes (110 / 165), at the bar of the chart being drawn
        [Fact]
        public void RelativeLineScalesTheReferencePairToTheLastCloseOfTheChartPair()
        {
            Stock usdjpy = Pair("USDJPY"), eurjpy = Pair("EURJPY");
            ConcreteQuote usd = Daily(100, 102, 104, 106, 110);
            ConcreteQuote eur = Daily(150, 153, 150, 159, 165);

            RelativeStockFunction fun = new RelativeStockFunction();
            fun.Stock = eurjpy;
            fun.PenStyle = new BPenStyle(System.Drawing.Color.Red, BPenStyle.DashStyle.Solid, 1);
            fun.Body = ReferencingStockEvaluator.CloseDelegate;
            RuntimeIndicator ri = fun.CreateRuntimeIndicator(eur, 0, usd.CandleAt(usd.Count - 1).RawTime);
            StandAloneEvaluator ev = ri.ElementAt(0).Evaluator;

            EvalContext ctx = new EvalContext();
            ctx.CurrentStock = new StockRef(usdjpy);
            double[] expected = { 100, 102, 100, 106, 110 };
            for (int i = 0; i < usd.Count; i++) {
                ctx.ContextValue = new SubseqQuote(usd, 0, i + 1);
                Assert.Equal(expected[i], ((BDouble)ev.Eval(ctx)).Value, 9);
            }

            // the chart's own pair gets no line
            ctx.CurrentStock = new StockRef(eurjpy);
            Assert.True(ev.Eval(ctx).IsNil);
        }
    }
}
