using System;
using Velnonex.Evaluators;
using Velnonex.Script;
using Velnonex.Values;
using Xunit;

namespace Velnonex.Tests
{
    // scripts are parsed, built into evaluators and evaluated over a quote series
    public class ScriptTests
    {
        static readonly ValueSystemRoot Root = new ValueSystemRoot();

        // five days: closes 100..108 step 2, volumes 1000..5000
        static ConcreteQuote Days()
        {
            ConcreteQuote q = new ConcreteQuote(Quote.QuoteUnit.Daily);
            for (int i = 0; i < 5; i++)
                q.Add(20240304 + i, 99 + 2 * i, 101 + 2 * i, 98 + 2 * i, 100 + 2 * i, 1000 * (i + 1), 0, 0);
            return q;
        }

        static BV Eval(string script)
        {
            StandAloneEvaluator e = EvaluatorBuilderFromText.BuildStandAlone(script, null, QuoteType.instance, LocalVariable.EmptyArray, BV.EmptyArray);
            return e.Eval(new EvalContext(Days()));
        }

        static double D(string script) { return ((BDouble)Eval(script)).Value; }
        static int I(string script) { return ((BInt)Eval(script)).Value; }
        static bool B(string script) { return ((BBoolean)Eval(script)).Value; }

        [Fact]
        public void IndicatorsAndConditionsEvaluateOverQuotes()
        {
            Assert.Equal(106.0, D("ma(3)"), 9);
            Assert.Equal((108.0 - 106.0) / 106.0 * 100, D("(close() - ma(3)) / ma(3) * 100"), 9);
            Assert.True(B("close() > ma(3) && volume() >= 5000"));
            Assert.False(B("close() > ma(3) && volume() > 5000"));
            Assert.Equal(318, I("last(3).map(lambda((Candle c) c.close())).sum()"));
            Assert.Equal(2, I("last(3).count(close() > 105)"));
            Assert.Equal(104.0, D("let ((m = ma(5), n = 2) m)"), 9);
        }

        [Fact]
        public void FormatterOutputParsesToTheSameTree()
        {
            ExpressionFormatter f = new ExpressionFormatter { ExcessiveBracket = true };
            string src = "let ((m = ma(3)) (close() - m) / m * 100 > 1.5 ? -volume() : $x) + last(2).map(lambda((Candle c) c.close()))[0]";
            string once = f.Format(Expression.ParseExpression(src));
            Assert.Equal(once, f.Format(Expression.ParseExpression(once)));
            Assert.Equal(318, I("last(3).(map(lambda((Candle c) c.(close()))).sum())"));
        }

        [Fact]
        public void OperatorsBindByPrecedenceAndFromTheLeft()
        {
            Assert.Equal(6, I("1 + 2 * 3 - 4 % 3"));
            Assert.Equal(3, I("10 - 4 - 3"));
            Assert.Equal(9, I("(1 + 2) * 3"));
            Assert.Equal(-6, I("-2 * 3"));
            Assert.Equal(3, I("7 / 2"));
            Assert.Equal(3.5, D("7 / 2.0"), 9);
            Assert.True(B("1 + 1 == 2 && !(1 > 2) || 1 > 2"));
            Assert.True(B("true || false && false"));
            Assert.Equal(2, I("1 > 2 ? 1 : 3 > 2 ? 2 : 3"));
        }

        [Fact]
        public void NilPropagatesThroughOperatorsAndCalls()
        {
            Assert.True(Eval("ma(10)").IsNil);                  // fewer days than asked
            Assert.True(Eval("ma(10) * 2 + close()").IsNil);
            Assert.True(Eval("ma(10) > 1").IsNil);
            Assert.True(Eval("sqrt(nil())").IsNil);
            Assert.True(Eval("7 / 0").IsNil);
            Assert.Equal(-1.0, D("nilProof(ma(10), -1.0)"), 9);
            // a nil from each's function leaves the quote whole for what is evaluated after it
            SubseqQuote q = new SubseqQuote(Days(), 0, 5);
            Assert.True(EvaluatorBuilderFromText.BuildStandAlone("each(3, lambda((Quote x) x.ma(5)))", null, QuoteType.instance, LocalVariable.EmptyArray, BV.EmptyArray).Eval(new EvalContext(q)).IsNil);
            Assert.Equal(5, q.Count);
        }

        // a back-test reads prices in tenths of a yen: indicators give yen
        [Fact]
        public void UnderABackTestIndicatorsAreInYen()
        {
            EvalContext ctx = new EvalContext(Days());
            ctx.UnderBacktest = true;
            Assert.Equal(10.6, ((BDouble)EvaluatorBuilderFromText.BuildStandAlone("ema(3, 2)", null, QuoteType.instance, LocalVariable.EmptyArray, BV.EmptyArray).Eval(ctx)).Value, 9);
        }

        [Fact]
        public void SyntaxErrorsNameTheirPosition()
        {
            Exception e = Assert.Throws<VelnonexException>(() => Expression.ParseExpression("ma(5) +* 2"));
            Assert.Contains("行 1 列 8", e.Message);
            e = Assert.Throws<VelnonexException>(() => Expression.ParseExpression("ma(5) >\n  close(("));
            Assert.Contains("行 2 列 10", e.Message);
            e = Assert.Throws<VelnonexException>(() => Expression.ParseExpression("close() # 1"));
            Assert.Contains("行 1 列 9", e.Message);
        }
    }
}
