/*
 * Stores figure board schemas in insertion order and looks them up by id.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Velnonex;
using Velnonex.Values;
using Velnonex.Data;
using Velnonex.Environment;
using Velnonex.NodeSerializer;

namespace Velnonex.FigureBoard
{
	public class FigureBoardSchemaCollection : ViewSchemaCollection<FigureBoardSchema>
	{
		List<FigureBoardSchema> _data;
		public FigureBoardSchemaCollection()
		{
			_data = new List<FigureBoardSchema>();
		}
		/// <summary>
		/// A linear search skips schemas whose id is omitted and returns the first match, or null
		/// if none matches. When ids are duplicated, the earliest added schema wins.
		/// </summary>
		public FigureBoardSchema Find(string name)
		{
			foreach (var each in _data)
				if (!each.id.IsOmitted && each.id.Value == name)
					return each;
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
		public override void Add(FigureBoardSchema item)
		{
			_data.Add(item);
		}
		public override FigureBoardSchema this[int index]
		{
			get { return _data[index]; }
		}
		public override System.Collections.IEnumerator GetEnumerator()
		{
			return _data.GetEnumerator();
		}
	}
}
