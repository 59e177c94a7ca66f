/*
 * Runs an auto-trading schema once for every combination of integer parameter values and writes
 * one CSV row per run. Each feed parameter becomes a ParameterHolder that the query looks up by
 * name through FindParameter; between runs MoveParameterNext steps the holders like an odometer,
 * and Execute loops until every holder has wrapped back to its start. The header and result rows
 * go to the writer handed to Execute, and progress text goes to the parent dialog's label.
 */
using System.Collections.Generic;
using System.IO;
using Velnonex.Data;
using Velnonex.Values;

namespace Velnonex.Screening
{
    internal class PilotAutoTradingExecutor : IParameterProvider
    {
        /// <summary>
        /// An integer parameter swept from start to end by step; one digit of the odometer.
        /// </summary>
        private class ParameterHolder : INamedValue
        {
            private string _name;
            private int _startValue;
            private int _endValue;
            private int _step;
            /// <summary>
            /// GetValue returns this same BInt instance and MoveNext changes it in place, so a
            /// query built once sees each new value.
            /// </summary>
            private BInt _currentValue;

            public ParameterHolder(string name, int start, int end, int step)
            {
                _name = name;
                _startValue = start;
                _endValue = end;
                _step = step;
                _currentValue = new BInt(_startValue);
            }

            /// <summary>
            /// The number of values visited, by integer division: start 10, end 22, step 5 gives 12
            /// / 5 + 1 = 3 (10, 15, 20).
            /// </summary>
            public int ProgressLength
            {
                get
                {
                    return ((this._endValue - this._startValue) / this._step) + 1;
                }
            }

            // ----- Implements INamedValue.
            public BT BT
            {
                get
                {
                    return BT.Int;
                }
            }

            public BV GetValue(EvalContext ctx)
            {
                return _currentValue;
            }

            public string Name
            {
                get
                {
                    return _name;
                }
            }

            // -------------------

            public int CurrentValue
            {
                get
                {
                    return _currentValue.Value;
                }
            }

            /// <summary>
            /// Returns true as a carry when stepping past end resets the value to start: from 20
            /// with end 22 and step 5, 25 &gt; 22, so it goes back to 10 and returns true.
            /// </summary>
            public bool MoveNext()
            {
                int next = _currentValue.Value + _step;
                if(next > _endValue)
                {
                    _currentValue.Value = _startValue;
                    return true;
                }
                _currentValue.Value = next;
                return false;
            }
        }

        private PilotAutoTrading _item;
        private AutoTradingSchema _schema;
        private int _startDate;
        private int _endDate;
        private TextWriter _writer;
        private PilotAutoTradingDialog _parent;
        private PilotAutoTradingDialog.NotifyProgressDelegate _notifier;
        private int _totalProgressCount;
        private int _currentProgressCount;
        private ParameterHolder[] _parameterHolders;

        public PilotAutoTradingExecutor(PilotAutoTrading at, PilotAutoTradingDialog parent, int startDate, int endDate)
        {
            _startDate = startDate;
            _endDate = endDate;
            _parent = parent;
            _notifier = parent.NotifyProgress;
            _item = at;
            _schema = VelnonexRoot.SchemaRoot.FindAutoTradingSchema(at.Owner, at.target.ParseMandatoryString());
            List<ParameterHolder> phs = new List<ParameterHolder>();
            foreach (PilotAutoTrading.FeedParameter fp in at.feedParameter)
            {
                // Step defaults to 1 when omitted.
                phs.Add(new ParameterHolder(fp.name.ParseMandatoryString(), fp.start.ParseMandatoryInt(), fp.end.ParseMandatoryInt(), fp.step.ParseOptionalInt(1)));
            }
            _parameterHolders = phs.ToArray();
        }

        public void Execute(TextWriter wr)
        {
            _writer = wr;
            AutoTradingQuery query = new AutoTradingQuery();
            // The executor passes itself as the parameter provider so feed parameters resolve
            // through FindParameter.
            query.ConstructWithSchema(_schema, this, true);
            AbstractStockProfile asp;
            ScreeningFilterType filterType;
            ParseFilter(out asp, out filterType);
            query.StaticFilter = filterType;
            query.SetParameters(_startDate, _endDate, int.MaxValue, asp);
            // Total runs is the product of each holder's value count, e.g. 3 values times 4 values
            // gives 12; with no feed parameters it stays 1.
            _totalProgressCount = 1;
            for (int i = 0; i < _parameterHolders.Length; i++)
            {
                _totalProgressCount *= _parameterHolders[i].ProgressLength;
            }
            _currentProgressCount = 0;
            PrintHeader();
            // A do-while loop so the starting combination runs before the first step; with no
            // holders MoveParameterNext returns true at once and exactly one run is made.
            do
            {
                AutoTradingExecution exec = new AutoTradingExecution(query);
                exec.Run();
                PrintResult(exec.Result);
                NotifyProgress();
            } while (MoveParameterNext() == false);
        }

        /// <summary>
        /// NK225, Div1 and Currencies select a group filter with no single stock; anything else is
        /// looked up as a stock code with no group filter.
        /// </summary>
        private void ParseFilter(out AbstractStockProfile stock, out ScreeningFilterType filterType)
        {
            string s = _item.stock.ParseOptionalString("");
            if (s == "NK225")
            {
                stock = null;
                filterType = ScreeningFilterType.Nikkei225;
            }
            else if (s == "Div1")
            {
                stock = null;
                filterType = ScreeningFilterType.Seibu;
            }
            else if (s == "Currencies")
            {
                stock = null;
                filterType = ScreeningFilterType.AllCurrencies;
            }
            else
            {
                // 普通の株コードだと判断する。
                stock = VelnonexRoot.GlobalStockCollection.FindExact(s);
                filterType = ScreeningFilterType.NotApplicable;
            }
        }

        /// <summary>
        /// Steps the first holder, and only when it wraps does the next one step, so the first
        /// holder changes fastest. Returns true only after every holder has wrapped, meaning all
        /// combinations have run.
        /// </summary>
        private bool MoveParameterNext()
        {
            for (int i = 0; i < _parameterHolders.Length; i++)
            {
                if (_parameterHolders[i].MoveNext() == false)
                {
                    return false;
                }
            }
            return true;
        }

        // ----- Implements IParameterProvider.
        public INamedValue FindParameter(string name)
        {
            // Feed parameters take precedence over schema parameters of the same name.
            for (int i = 0; i < _parameterHolders.Length; i++)
            {
                if (_parameterHolders[i].Name == name)
                {
                    return _parameterHolders[i];
                }
            }
            return _schema.FindParameter(name);
        }

        // -------------------

        private void NotifyProgress()
        {
            // Marshals the label update to the dialog's thread and waits for it; the pre-increment
            // makes the first run show 1 of the total.
            _parent.Invoke(_notifier, new object[] { string.Format("進行状況　　{0} / {1}", ++_currentProgressCount, _totalProgressCount) });
        }

        /// <summary>
        /// Column order must match PrintResult: the parameter names first, then the fixed result
        /// columns.
        /// </summary>
        private void PrintHeader()
        {
            for (int i = 0; i < _parameterHolders.Length; i++)
            {
                _writer.Write(_parameterHolders[i].Name);
                WriteDelim();
            }
            _writer.Write("result");
            WriteDelim();
            _writer.Write("win_count");
            WriteDelim();
            _writer.Write("lose_count");
            WriteDelim();
            _writer.Write("ratio_count");
            WriteDelim();
            _writer.Write("win_amount");
            WriteDelim();
            _writer.Write("lose_amount");
            WriteDelim();
            _writer.Write("ratio_amount");
            _writer.WriteLine();
        }

        private void PrintResult(AutoTradingResult result)
        {
            for (int i = 0; i < _parameterHolders.Length; i++)
            {
                _writer.Write(_parameterHolders[i].CurrentValue);
                WriteDelim();
            }
            _writer.Write(result._totalPerformance.ToString("F4"));
            WriteDelim();
            _writer.Write(result._exitCount);
            WriteDelim();
            _writer.Write(result._losscutCount);
            WriteDelim();
            // Win ratio by count, e.g. 6 exits and 4 losscuts give 6 / 10 = 0.6000.
            double ratioCount = (double)result._exitCount / (double)(result._exitCount + result._losscutCount);
            _writer.Write(ratioCount.ToString("F4"));
            WriteDelim();
            _writer.Write(result._totalProfit.ToString());
            WriteDelim();
            _writer.Write(result._totalLosscut.ToString());
            WriteDelim();
            // The same ratio for amounts, from the total profit and the total losscut.
            ratioCount = (double)result._totalProfit / (double)(result._totalProfit + result._totalLosscut);
            _writer.Write(ratioCount.ToString("F4"));
            _writer.WriteLine();

        }

        private void WriteDelim()
        {
            _writer.Write(",");
        }
    }
}
