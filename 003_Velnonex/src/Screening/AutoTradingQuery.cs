/*
 * Turns a parsed auto-trading schema into a ready-to-run query for a trading simulation: title,
 * filter, one or more strategies, a signal selector, extra result columns and display options.
 * ConstructWithSchema registers evaluator functions, then parses the title before the strategies,
 * because each strategy copies that title. Each strategy's condition lists are built into
 * StandAloneEvaluator objects and sorted by AutoTradingUtil.PriorityFor through
 * ConditionComparison. ConstructDirect builds a query from an existing Strategy instead, and
 * SetParameters supplies the date range, signal limit and target stock separately.
 * AutoTradingPortfolio is a small list of open SignalResult positions that can be looked up by
 * stock profile.
 */
using System;
using System.Collections.Generic;
using Brarevan.ORT;

using Velnonex.Data;
using Velnonex.Environment;
using Velnonex.Evaluators;
using Velnonex.Values;

namespace Velnonex.Screening
{
    /// <summary>
    /// AutoTradingQueryは、自動売買シミュレーションに使用される
    /// クエリの内容を保持するクラスです。
    /// </summary>
    public class AutoTradingQuery : ScreeningQueryBase
    {
        /// <summary>
        /// Zero is the marker for no cash limit. HasUnlimitedCash tests for it, and
        /// ParseOptionalLong falls back to it, so an omitted initialCash and an explicit 0 both
        /// count as unlimited.
        /// </summary>
        public const long UNLIMITED_CASH = 0;
        
        /// <summary>
        /// Ignore is used only when maxDayCount is omitted. Otherwise the text "timeout" selects
        /// Timeout, and any other maxDayCountAction text, including none, selects ProfitOrLoss.
        /// </summary>
        public enum MaxDayCountActionT
        {
            Ignore,
            Timeout,
            ProfitOrLoss
        }

        /// <summary>
        /// Chosen from the misconfigTradeRule text: exactly "precedeResult" gives PrecedeResult,
        /// and anything else, including an omitted value, gives Distinguish.
        /// </summary>
        public enum MisconfigTradeRule
        {
            Distinguish,
            PrecedeResult
        }

        /// <summary>
        /// Only the exact text "cashIsAvailableForTomorrowSignals" or an empty or omitted value is
        /// accepted. Any other text makes ParseTomorrowOpenClosing throw instead of falling back to
        /// a default.
        /// </summary>
        public enum TomorrowOpenClosing
        {
            None,
            CashIsAvailableForTomorrowSignals
        }

        /// <summary>
        /// Parsed from "exit" or "losscut". Any other text, including none, gives Distinguish.
        /// </summary>
        public enum ExitAndLosscutConflictRule
        {
            Losscut,
            Exit,
            Distinguish,
        }

        /// <summary>
        /// Nothing is an alias with the same underlying value as None, so the two compare equal.
        /// </summary>
        public enum TermStatsType
        {
            None,
            Monthly,
            Yearly,
            Nothing = None,
        }

        public enum ResultDisplayStyleT
        {
            Percent,
            Price,
        }

        /// <summary>
        /// One parsed trading rule. Its condition evaluator must yield a bool, and sashine is set
        /// only for the types that AutoTradingUtil.IsSashineRequired lists. Both stay null when the
        /// query is built with require_evaluator_build false.
        /// </summary>
        public class Condition
        {
            public ConditionType type;
            /// <summary>
            /// Zero-based position of the condition in its source list. ConditionComparison uses it
            /// as the tie-breaker between equal priorities.
            /// </summary>
            public int index;
            public string label;
            public StandAloneEvaluator condition;
            public StandAloneEvaluator sashine;

            public int Priority { get { return AutoTradingUtil.PriorityFor(type); } }
        }

        /// <summary>
        /// Sorts higher priority first by comparing p2 to p1, then by ascending source index. For
        /// example, a Losscut at index 2 (priority 4) sorts before an Exit at index 0 (priority 3),
        /// and two priority-1 conditions at indexes 3 and 1 end up as 1 then 3. Indexes are
        /// distinct within one list, so the order is fully determined even though List.Sort is not
        /// stable.
        /// </summary>
        public static readonly Comparison<Condition> ConditionComparison = delegate(Condition c1, Condition c2)
        {
            int p1 = AutoTradingUtil.PriorityFor(c1.type);
            int p2 = AutoTradingUtil.PriorityFor(c2.type);
            if (p1 != p2) return p2.CompareTo(p1);
            return c1.index.CompareTo(c2.index);
        };

        public class Strategy
        {
            public LongShort longShort;

            public string title;
            public List<Condition> entry;
            public List<Condition> exit;
            public List<Condition> losscut;
            public MaxDayCountActionT maxDayCountAction;
            public int maxDayCount;
            public MisconfigTradeRule misconfigRule;
            public ExitAndLosscutConflictRule exitAndLosscutConflictRule;
            public TomorrowOpenClosing tomorrowOpenClosing;

            /// <summary>
            /// The lists start empty so a Strategy built by hand for ConstructDirect is usable; the
            /// parse methods replace them with sorted lists.
            /// </summary>
            public Strategy()
            {
                entry = new List<Condition>();
                exit = new List<Condition>();
                losscut = new List<Condition>();
            }
        }

        public class SignalSelector
        {
            /// <summary>
            /// Returns a new instance on each read, so callers can change the result without
            /// affecting others. It places no limit on count (int.MaxValue), has no sort evaluator,
            /// and allocates between 0 and 1.
            /// </summary>
            public static SignalSelector LegacyStyle
            {
                get { return new SignalSelector(int.MaxValue, 0, 1) { evaluator = null }; }
            }

            public StandAloneEvaluator evaluator;  // Null = No Limit.
            public bool descending;
            public int limitCount;
            /// <summary>
            /// Fraction of cash in the range 0 to 1, as produced by ParsePercent. For example, the
            /// text 25 becomes 0.25.
            /// </summary>
            public double minAllocation;
            public double maxAllocation;

            /// <summary>
            /// Leaves limitCount at 0 and both allocations at 0 until a caller sets them.
            /// </summary>
            public SignalSelector() { }

            public SignalSelector(int count, double min, double max)
            {
                limitCount = count; minAllocation = min; maxAllocation = max;
            }
        }

        public class Column
        {
            public string label;
            public StandAloneEvaluator evaluator;
            public NumberFormatter formatter;

            public Column(string l, StandAloneEvaluator e, NumberFormatter f)
            {
                label = l;
                evaluator = e;
                formatter = f;
            }
        }

        /// <summary>
        /// Schema this query was built from. Only ConstructWithSchema sets it, so it stays null
        /// after ConstructDirect.
        /// </summary>
        AutoTradingSchema _source;

        string _title;
        StandAloneEvaluator _filter;
        SignalSelector _signalSelector;
        Strategy[] _strategies;
        Column[] _entryColumns;
        Column[] _exitColumns;
        IParameterProvider _parameterProvider;
        SignalResult[] _initialPositions;
        /// <summary>
        /// Zero means unlimited; see UNLIMITED_CASH.
        /// </summary>
        long _initialCash;

        AbstractStockProfile _targetStock;
        int _originDate;
        int _lastDate;
        TermStatsType _termStatsType;
        ResultDisplayStyleT _resultDisplayStyle;
        int _limitSignalCount;
        /// <summary>
        /// Set to 100 by ConstructWithSchema and to 0 by ConstructDirect. It can also be
        /// overwritten through the public setter.
        /// </summary>
        int _minimumRequiredQuoteLength;

        public AutoTradingSchema SourceSchema { get { return _source; } }
        public long InitialCash { get { return _initialCash; } }
        public SignalResult[] InitialPositions { get { return _initialPositions; } }
        public bool HasUnlimitedCash { get { return _initialCash == UNLIMITED_CASH; } }
        public string Title { get { return _title; } }
        public StandAloneEvaluator Filter { get { return _filter; } }
        public int OriginDate { get { return _originDate; } }
        public int LastDate { get { return _lastDate; } }
        public Strategy[] Strategies { get { return _strategies; } }
        public int LimitSignalCount { get { return _limitSignalCount; } }
        public AbstractStockProfile TargetStockProfile { get { return _targetStock; } }

        public Column[] EntryAdditionalColumns { get { return _entryColumns; } }
        public Column[] ExitAdditionalColumns { get { return _exitColumns; } }
        public SignalSelector signalSelector { get { return _signalSelector; } }
        public TermStatsType TermStats { get { return _termStatsType; } }

        public MarketCalendar MarketCalendar
        {
            // The calendar depends only on the global edition flag and is not stored in the query.
            get { return VelnonexVersionInfo.IsFXEdition ? MarketCalendar.Simultaneous : MarketCalendar.NotSimultaneous; }
        }

        public ResultDisplayStyleT ResultDisplayStyle { get { return _resultDisplayStyle; } }

        public int MinimumRequiredQuoteLength
        {
            get { return _minimumRequiredQuoteLength; }
            set { _minimumRequiredQuoteLength = value; }
        }

        /// <summary>
        /// Uses the schema as its own parameter provider and always builds condition evaluators.
        /// </summary>
        public void ConstructWithSchema(AutoTradingSchema autotrading)
        {
            ConstructWithSchema(autotrading, autotrading, true);
        }

        /// <summary>
        /// When require_evaluator_build is false, condition and limit-price evaluators are not
        /// built, but the filter, signal selector, columns and maxDayCount expressions are still
        /// built.
        /// </summary>
        public void ConstructWithSchema(AutoTradingSchema autotrading, IParameterProvider parameter_provider, bool require_evaluator_build)
        {
            // Both registrations come before any expression in this method is built, so the
            // functions they add are available while parsing.
            ScreeningExecutorBase.RegisterFunctions();
            AutoTradingEvalContext.RegisterFunctions();

            _parameterProvider = parameter_provider;
            _source = autotrading;

            // Expands the schema title and, in ParseColumn, column labels through keisan.Parse,
            // not through the expression evaluators.
            StringBuilderWithExtensionKitItem keisan = new StringBuilderWithExtensionKitItem(autotrading);
            NumberFormatter nf = new NumberFormatter(""); // とりあえずデフォルトフォーマッタを作る
            _title = keisan.Parse(autotrading.title);
            // An omitted filter leaves _filter null. A present one is compiled once against the
            // quote type with no local variables.
            _filter = (autotrading.filter.IsOmitted ? null : 
                EvaluatorBuilderFromText.BuildStandAlone(autotrading.filter, _parameterProvider, QuoteType.instance,
                LocalVariable.EmptyArray, BV.EmptyArray));
            
            _initialCash = autotrading.initialCash.ParseOptionalLong(UNLIMITED_CASH);
                               
            // A schema with strategy elements uses only those, and the top-level entry, exit and
            // losscut elements are not read. Otherwise the top-level elements form one single
            // strategy.
            if (autotrading.strategy.Count > 0)
            {
                _strategies = ParseMultipleStrategies(autotrading, require_evaluator_build);
            }
            else
            {
                _strategies = new Strategy[] { ParseStrategy(autotrading, require_evaluator_build) };
            }
            
            // A null signalSelector element gives the LegacyStyle selector.
            _signalSelector = ParseSignalSelector(autotrading, autotrading.signalSelector);

            // Column arrays follow the schema order, and an empty list gives an empty array rather
            // than null.
            _entryColumns = new Column[autotrading.entryColumn.Count];
            for (int i = 0; i < _entryColumns.Length; i++)
                _entryColumns[i] = ParseColumn(autotrading, autotrading.entryColumn[i]);

            _exitColumns = new Column[autotrading.exitColumn.Count];
            for (int i = 0; i < _exitColumns.Length; i++)
                _exitColumns[i] = ParseColumn(autotrading, autotrading.exitColumn[i]);

            _termStatsType = ParseTermStats(autotrading.termStats);
            // Set here unconditionally, so a value set through the public setter before
            // construction is overwritten.
            _minimumRequiredQuoteLength = 100;  // とりあえず

            _resultDisplayStyle = ParseResultDisplayStyle(autotrading.resultDisplayStyle);
         }

        /// <summary>
        /// Builds the query directly from a Strategy without parsing. Title, source schema, term
        /// statistics, display style and initial positions keep whatever values they already had,
        /// and the selector is a fresh LegacyStyle instance.
        /// </summary>
        public void ConstructDirect(Strategy str, long initial_cash)
        {
            _minimumRequiredQuoteLength = 0;
            _filter = null;
            _initialCash = initial_cash;
            _strategies = new Strategy[] { str };
            _signalSelector = SignalSelector.LegacyStyle;
            _entryColumns = new Column[0];
            _exitColumns = new Column[0];
        }

        /// <summary>
        /// Stores the array reference as given; it is not copied.
        /// </summary>
        public void SetInitialPositions(SignalResult[] positions)
        {
            _initialPositions = positions;
        }

        public void SetSignalSelector(SignalSelector sel)
        {
            _signalSelector = sel;
        }

        /// <summary>
        /// Reads the strategy from the top-level schema elements. The checks run in the order
        /// entry, losscut, exit, so a schema missing all three reports only the missing entry.
        /// </summary>
        Strategy ParseStrategy(AutoTradingSchema autotrading, bool require_evaluator_build)
        {
            Strategy strategy = new Strategy();
            
            // Depends on _title being parsed first, which ConstructWithSchema does before it calls
            // this method.
            strategy.title = _title;

            strategy.longShort = AutoTradingSchema.ParseLongShort(autotrading.longshort);

            if (autotrading.entry.Count == 0)
                throw new FormatException("entry要素が必要です");

            strategy.entry = ParseConditionList(autotrading, autotrading.entry, require_evaluator_build);

            if (autotrading.losscut.Count == 0)
                throw new FormatException("losscut要素が必要です");

            strategy.losscut = ParseConditionList(autotrading, autotrading.losscut, require_evaluator_build);            
            
            if (autotrading.exit.Count == 0)
                throw new FormatException("exit要素が必要です");

            strategy.exit = ParseConditionList(autotrading, autotrading.exit, require_evaluator_build);

            strategy.misconfigRule = (autotrading.misconfigTradeRule.ParseOptionalString("") == "precedeResult")
                ? MisconfigTradeRule.PrecedeResult : MisconfigTradeRule.Distinguish;

            strategy.exitAndLosscutConflictRule = ParseExitAndLosscutConflictRule(autotrading.exitAndLosscutConflict.ParseOptionalString(""));
            
            // When maxDayCount is omitted, the maxDayCount field stays 0 and the action is Ignore.
            if (autotrading.maxDayCount.IsOmitted)
            {
                strategy.maxDayCountAction = MaxDayCountActionT.Ignore;
            }
            else
            {
                // The expression is evaluated now, once, so the day count is fixed at parse time.
                strategy.maxDayCount = ParseExprToInt(autotrading.maxDayCount);
                strategy.maxDayCountAction = (autotrading.maxDayCountAction.ParseOptionalString("") == "timeout")
                    ? MaxDayCountActionT.Timeout : MaxDayCountActionT.ProfitOrLoss;
            }

            strategy.tomorrowOpenClosing = ParseTomorrowOpenClosing(autotrading.tomorrowOpenClosing.ParseOptionalString(""));

            return strategy;
        }

        /// <summary>
        /// Applies the same rules as ParseStrategy to each strategy element in order, so result
        /// indexes match schema order. The first failing element aborts the whole parse with a
        /// FormatException.
        /// </summary>
        Strategy[] ParseMultipleStrategies(AutoTradingSchema autotrading, bool require_evaluator_build)
        {
            List<Strategy> result = new List<Strategy>();

            foreach (AutoTradingStrategy autostrat in autotrading.strategy)
            {
                Strategy strategy = new Strategy();

                // Every strategy receives the query-level title, not a title of its own.
                strategy.title = _title;

                strategy.longShort = AutoTradingSchema.ParseLongShort(autostrat.longshort);

                if (autostrat.entry.Count == 0)
                    throw new FormatException("entry要素が必要です");

                strategy.entry = ParseConditionList(autotrading, autostrat.entry, require_evaluator_build);

                if (autostrat.losscut.Count == 0)
                    throw new FormatException("losscut要素が必要です");

                strategy.losscut = ParseConditionList(autotrading, autostrat.losscut, require_evaluator_build);            
                
                if (autostrat.exit.Count == 0)
                    throw new FormatException("exit要素が必要です");

                strategy.exit = ParseConditionList(autotrading, autostrat.exit, require_evaluator_build);

                strategy.misconfigRule = (autostrat.misconfigTradeRule.ParseOptionalString("") == "precedeResult")
                    ? MisconfigTradeRule.PrecedeResult : MisconfigTradeRule.Distinguish;

                strategy.exitAndLosscutConflictRule = ParseExitAndLosscutConflictRule(autostrat.exitAndLosscutConflict.ParseOptionalString(""));
                
                if (autostrat.maxDayCount.IsOmitted)
                {
                    strategy.maxDayCountAction = MaxDayCountActionT.Ignore;
                }
                else
                {
                    strategy.maxDayCount = ParseExprToInt(autostrat.maxDayCount);
                    strategy.maxDayCountAction = (autostrat.maxDayCountAction.ParseOptionalString("") == "timeout")
                        ? MaxDayCountActionT.Timeout : MaxDayCountActionT.ProfitOrLoss;
                }

                strategy.tomorrowOpenClosing = ParseTomorrowOpenClosing(autostrat.tomorrowOpenClosing.ParseOptionalString(""));

                result.Add(strategy);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Builds a sort evaluator only when sortExpression is present. limitCount and descending
        /// are read only in that case and otherwise keep their constructor defaults, while both
        /// allocation bounds are always parsed.
        /// </summary>
        SignalSelector ParseSignalSelector(AutoTradingSchema autotrading, SignalSelectorSchema selector)
        {
            if (selector == null)
                return SignalSelector.LegacyStyle;

            EvaluatorBuildContext ctxt = new EvaluatorBuildContext(_parameterProvider);
            ctxt.Initialize(QuoteType.instance, LocalVariable.EmptyArray);
            IEvaluator evaluator = selector.sortExpression.IsOmitted ? null : EvaluatorBuilderFromText.Build(selector.sortExpression, ctxt);
            SignalSelector result = new SignalSelector();
            if (evaluator != null)
            {
                result.evaluator = new StandAloneEvaluator(evaluator, ctxt, BV.EmptyArray);
                result.limitCount = selector.limitCount.ParseOptionalInt(int.MaxValue);
                // Only the exact text "descending" sets descending order; any other or omitted
                // value keeps ascending.
                result.descending = (selector.order.ParseOptionalString("") == "descending");
            }

            // Defaults are a maximum of 1 and a minimum of 0, so omitting both allows allocations
            // from 0 to 100 percent.
            result.maxAllocation = ParsePercent(selector.maxCashAllocation, 1);
            result.minAllocation = ParsePercent(selector.minCashAllocation, 0);

            return result;
        }

        /// <summary>
        /// Reads an integer percentage and returns it as a fraction. 0 and 100 are accepted, so 100
        /// gives 1.0, while 101 or -1 throws a FormatException. An omitted value returns def
        /// unchanged.
        /// </summary>
        static double ParsePercent(ORText text, double def)
        {
            if (text.IsOmitted) return def;
            int p1 = text.ParseMandatoryInt();
            if (p1 < 0 || p1 > 100) throw new FormatException(ORText.FormatMulformedElementMessage(text, "0-100の数値"));
            return (double)p1 / 100;
        }

        /// <summary>
        /// Each column gets its own build context, and that same context is kept inside the
        /// StandAloneEvaluator that the method returns.
        /// </summary>
        Column ParseColumn(AutoTradingSchema autotrading, AutoTradingAdditionalColumn col)
        {
            EvaluatorBuildContext ctxt = new EvaluatorBuildContext(_parameterProvider);
            ctxt.Initialize(QuoteType.instance, LocalVariable.EmptyArray);

            StringBuilderWithExtensionKitItem keisan = new StringBuilderWithExtensionKitItem(autotrading);
            string label = keisan.Parse(col.label);

            IEvaluator evaluator = EvaluatorBuilderFromText.Build(col.expression, ctxt);
            // Only Double or Int results are accepted; any other evaluator.BT fails the whole
            // construction.
            if (evaluator.BT != BT.Double && evaluator.BT != BT.Int)
                throw new FormatException(string.Format("{0} 型は数値である必要があります。", col.expression));

            // When NumberFormatter.Parse returns null, an empty-pattern formatter is used, the
            // same default as elsewhere in this class.
            NumberFormatter format = NumberFormatter.Parse(col.format, null);
            if (format == null) 
                format = new NumberFormatter("");

            return new Column(label, new StandAloneEvaluator(evaluator, ctxt, BV.EmptyArray), format);
        }

        /// <summary>
        /// Numbers each condition by its position before sorting, so the stored index keeps the
        /// original order even after conditions are reordered by priority.
        /// </summary>
        List<Condition> ParseConditionList(AutoTradingSchema at, ORCollectionMember<AutoTradingCondition> conditions, bool require_evaluator_build)
        {
            List<Condition> result = new List<Condition>();

            int index = 0;
            foreach (AutoTradingCondition atcs in conditions)
            {
                result.Add(ParseCondition(at, atcs, require_evaluator_build, index));
                index ++;
            }

            result.Sort(ConditionComparison);

            return result;
        }

        /// <summary>
        /// Label falls back to a fixed default text when omitted, so label is never null.
        /// </summary>
        Condition ParseCondition(AutoTradingSchema at, AutoTradingCondition cs, bool require_evaluator_build, int index)
        {
            Condition result = new Condition();
            result.index = index;
            result.type = AutoTradingSchema.ParseConditionType(cs.type);
            result.label = cs.label.ParseOptionalString(null);
            if (result.label == null) result.label = "未設定";

            if (require_evaluator_build)
            {
                // The condition must produce a bool, and the limit price, when required, must be
                // Int or Double. A mismatch throws with the source expression text in the message.
                result.condition = EvaluatorBuilderFromText.BuildStandAlone(cs.condition, _parameterProvider, QuoteType.instance, LocalVariable.EmptyArray, BV.EmptyArray);
                BT bt = result.condition.BT;

                if (bt != BT.Bool)
                    throw new FormatException(string.Format("{0}はbool型の式を書く必要があります", cs.condition.ParseMandatoryString()));

                // These types take a limit-price expression (AutoTradingUtil.IsSashineRequired).
                if (AutoTradingUtil.IsSashineRequired(result.type))
                {
                    // For these types the limit-price expression is mandatory, and an omitted one
                    // throws.
                    if (cs.sashine.IsOmitted)
                        throw new FormatException("指値指定の式が必要です");

                    result.sashine = EvaluatorBuilderFromText.BuildStandAlone(cs.sashine, _parameterProvider, QuoteType.instance, LocalVariable.EmptyArray, BV.EmptyArray);
                    bt = result.sashine.BT;
                    if (bt != BT.Int && bt != BT.Double)
                        throw new FormatException(string.Format("{0}は数値型の式を書く必要があります", cs.sashine.ParseMandatoryString()));
                }
            }

            return result;
        }

        /// <summary>
        /// Compiles the text with a null quote type and evaluates it once in a new EvalContext. A
        /// BInt is returned as-is, and a BDouble is cast to int, which truncates toward zero: 10.9
        /// becomes 10 and -2.5 becomes -2. A nil result or any other value type throws a
        /// FormatException.
        /// </summary>
        int ParseExprToInt(ORText text)
        {
            StandAloneEvaluator fomula_evaluator = EvaluatorBuilderFromText.BuildStandAlone(text, _parameterProvider, null, LocalVariable.EmptyArray, BV.EmptyArray);
            EvalContext ecxt = new EvalContext();

            BV val = fomula_evaluator.Eval(ecxt);
            if (val.IsNil) throw new FormatException(string.Format("{0} の内容がNilです", text.ParseMandatoryString()));

            if (val is BInt) return ((BInt)val).Value;
            else if (val is BDouble) return (int)((BDouble)val).Value;

            throw new FormatException(string.Format("{0} の内容が数値ではありません", text.ParseMandatoryString()));
        }

        /// <summary>
        /// Only the exact texts "yearly" and "monthly" are recognised; anything else, including an
        /// omitted value, gives None.
        /// </summary>
        static TermStatsType ParseTermStats(ORText text)
        {
            string str = text.ParseOptionalString("");
            if (str == "yearly") return TermStatsType.Yearly;
            if (str == "monthly") return TermStatsType.Monthly;
            return TermStatsType.None;
        }

        /// <summary>
        /// Any text other than exactly "price" gives Percent.
        /// </summary>
        static ResultDisplayStyleT ParseResultDisplayStyle(ORText text)
        {
            string str = text.ParseOptionalString("");
            if (str == "price") return ResultDisplayStyleT.Price;
            return ResultDisplayStyleT.Percent;
        }

        static ExitAndLosscutConflictRule ParseExitAndLosscutConflictRule(string text)
        {
            if (text == "exit") return ExitAndLosscutConflictRule.Exit;
            if (text == "losscut") return ExitAndLosscutConflictRule.Losscut;
            return ExitAndLosscutConflictRule.Distinguish;
        }

        static TomorrowOpenClosing ParseTomorrowOpenClosing(string text)
        {
            if (text == "cashIsAvailableForTomorrowSignals") return TomorrowOpenClosing.CashIsAvailableForTomorrowSignals;
            if (text == "") return TomorrowOpenClosing.None;
            throw new FormatException(text + " is unexptected");
        }

        // シミュレーションパラメータの設定
        public void SetParameters(int originDate, int lastDate, int limitSignalCount, AbstractStockProfile target)
        {
            _targetStock = target;
            _originDate = originDate;
            _lastDate = lastDate;
            _limitSignalCount = limitSignalCount;
        }
    }

    /// <summary>
    /// 自動売買シミュレータのポートフォリオ。
    /// </summary>
    class AutoTradingPortfolio
    {
        /// <summary>
        /// Holds positions in insertion order; nothing prevents the same SignalResult from being
        /// added twice.
        /// </summary>
        public AutoTradingPortfolio()
        {
            _positions = new List<SignalResult>();
        }

        public void Add(SignalResult sr) 
        { 
            _positions.Add(sr);
        }

        /// <summary>
        /// List.Remove drops only the first matching entry and does nothing when no entry matches.
        /// </summary>
        public void Remove(SignalResult sr) 
        { 
            _positions.Remove(sr);
        }

        /// <summary>
        /// Returns a new list, so a caller can loop over it while calling Add or Remove on the
        /// portfolio.
        /// </summary>
        public List<SignalResult> ToSignalResultList()
        {
            return new List<SignalResult>(_positions);
        }

        /// <summary>
        /// Linear search that returns the first position whose StockProfile compares equal with ==,
        /// or null when there is none.
        /// </summary>
        public SignalResult FindByStock(AbstractStockProfile prof)
        {
            foreach (SignalResult sr in _positions)
            {
                if (sr.StockProfile == prof) return sr;
            }
            return null;
        }

        List<SignalResult> _positions;
    }

    static class AutoTradingUtil
    {
        // 指値式を持つかどうか
        public static bool IsSashineRequired(ConditionType ct)
        {
            // Exactly six condition types require a limit-price expression; ParseCondition rejects
            // any of them that lacks one.
            return ct == ConditionType.LimitBuyTriggered ||
                   ct == ConditionType.LimitSellTriggered ||
                   ct == ConditionType.TakeProfitTriggered ||
                   ct == ConditionType.Sashine ||
                   ct == ConditionType.Gyakusashine ||
                   ct == ConditionType.Yorisashi;
        }

        public static int PriorityFor(ConditionType ct)
        {
            // Losscut ranks highest (4), then Exit and TakeProfitTriggered (3), then the two
            // limit-triggered types (2). Every other type, including Sashine, Gyakusashine and
            // Yorisashi, gets 1.
            switch (ct)
            {
                case ConditionType.Losscut: return 4;
                case ConditionType.Exit: case ConditionType.TakeProfitTriggered: return 3;
                case ConditionType.LimitBuyTriggered: case ConditionType.LimitSellTriggered: return 2;
                default: return 1;
            }
        }
    }
}
