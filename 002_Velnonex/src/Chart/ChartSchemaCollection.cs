/*
 * Keeps chart schemas in a private list in the order they were added, backs the base collection's
 * count, indexer, add, clear and enumeration with it, and adds lookup by id.
 */
using System.Collections.Generic;
using Velnonex.Environment;

namespace Velnonex.Chart
{
    public class ChartSchemaCollection : ViewSchemaCollection<ChartSchema>
    {
        private List<ChartSchema> _data;

        public ChartSchemaCollection()
        {
            _data = new List<ChartSchema>();
        }

        /// <summary>
        /// Scans in insertion order and returns the first match, so with duplicate ids the earliest
        /// added wins; schemas whose id is omitted never match, and null means none was found.
        /// </summary>
        public ChartSchema Find(string name)
        {
            foreach (ChartSchema schema in _data)
                if (!schema.id.IsOmitted && schema.id.Value == name)
                    return schema;
            return null;
        }


        public override void Clear()
        {
            _data.Clear();
        }

        public override int Count
        {
            get { return _data.Count; }
        }

        public override void Add(ChartSchema item)
        {
            _data.Add(item);
        }

        public override ChartSchema this[int index]
        {
            get { return _data[index]; }
        }

        /// <summary>
        /// Enumerates the live list, so adding or clearing during a foreach throws.
        /// </summary>
        public override System.Collections.IEnumerator GetEnumerator()
        {
            return _data.GetEnumerator();
        }
    }
}
