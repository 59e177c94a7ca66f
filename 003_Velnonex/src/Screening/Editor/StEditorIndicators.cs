/*
 * Keeps a registry of the indicator items that editor conditions can reference, keyed by each
 * item's id. The constructor builds six fixed items: open, high, low and close quotes, entry price
 * and days since entry. Load rebuilds the registry from these plus the indicator items of each
 * extension kit that VelnonexRoot.SchemaRoot enumerates. Find reads only that registry, so it
 * finds nothing until Load has run, and each later Load discards the earlier registrations.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Velnonex.Environment;

namespace Velnonex.Screening.Editor
{
    internal class StEditorIndicators : IConditionFinder
    {
        private List<StEditorIndicatorItem> _externalIndicators;

        private StEditorIndicatorItem _open;
        private StEditorIndicatorItem _high;
        private StEditorIndicatorItem _low;
        private StEditorIndicatorItem _close;
        private StEditorIndicatorItem _entry;
        private StEditorIndicatorItem _dayCount;

        /// <summary>
        /// Because Register assigns through the indexer, a later item with the same id overwrites
        /// an earlier one, so an extension kit item can replace a built-in item of the same id.
        /// </summary>
        private Dictionary<string, StEditorIndicatorItem> _condMap;

        public StEditorIndicators()
        {
            this._externalIndicators = new List<StEditorIndicatorItem>();
            this._condMap = new Dictionary<string, StEditorIndicatorItem>();

            this._open = this.CreateBuiltInItem("open", "始値", "$quote.open()", true);
            this._high = this.CreateBuiltInItem("high", "高値", "$quote.high()", true);
            this._low = this.CreateBuiltInItem("low", "安値", "$quote.low()", true);
            this._close = this.CreateBuiltInItem("close", "終値", "$quote.close()", true);
            this._entry = this.CreateBuiltInItem("entry", "エントリ価格", "entry()", false);
            this._dayCount = this.CreateBuiltInItem("daycount", "エントリからの日数", "daycount()", false);
        }

        public void Load()
        {
            this._externalIndicators.Clear();
            this._condMap.Clear();

            foreach (StEditorIndicatorItem ei in this.OHLCs)
                this.Register(ei);

            this.Register(this._entry);
            this.Register(this._dayCount);

            foreach (ExtensionKit ek in VelnonexRoot.SchemaRoot.EnumExtensionKits())
            {
                foreach (StEditorIndicatorItem item in ek.ATEditorIndicator)
                {
                    this.Register(item);
                    // HasArgs is true when the parameter expression contains a '$':
                    // "$quote.close()" gives true and "entry()" gives false.
                    item.HasArgs = item.paramExpression.ParseMandatoryString().Contains("$");
                    // Only extension items go into this list; the built-in items are reached
                    // through OHLCs, Entry and DayCount instead.
                    this._externalIndicators.Add(item);
                }
            }
        }

        private void Register(StEditorIndicatorItem item)
        {
            this._condMap[item.id.ParseMandatoryString()] = item;
        }

        public IEnumerable<StEditorIndicatorItem> ExternalItems
        {
            get { return this._externalIndicators; }
        }

        public StEditorIndicatorItem[] OHLCs
        {
            get
            {
                // Builds a new array on every call, always in open, high, low, close order.
                return new StEditorIndicatorItem[] { this._open, this._high, this._low, this._close };
            }
        }

        public StEditorIndicatorItem Entry
        {
            get { return this._entry; }
        }

        public StEditorIndicatorItem DayCount
        {
            get { return this._dayCount; }
        }

        private StEditorIndicatorItem CreateBuiltInItem(string id, string label, string expr, bool has_args)
        {
            StEditorIndicatorItem item = new StEditorIndicatorItem();

            item.id.SetValue(id);
            item.title.SetValue(label);
            item.label.SetValue(label);
            // Built-in items carry no parameter list or default arguments; the null casts select
            // the string overload of SetValue.
            item.parameters.SetValue((string)null);
            item.defaultArgs.SetValue((string)null);
            item.paramExpression.SetValue(expr);

            item.HasArgs = has_args;

            return item;
        }

        public StEditorIndicatorItem Find(string name)
        {
            StEditorIndicatorItem item;
            // Leaves item null when the name is not registered, and a null name makes the
            // Dictionary lookup throw ArgumentNullException.
            this._condMap.TryGetValue(name, out item);

            return item;
        }
    }
}
