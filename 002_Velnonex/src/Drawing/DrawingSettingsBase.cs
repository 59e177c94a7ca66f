using System;
using System.Collections.Generic;
using System.Drawing;
using Poderosa.Preferences;

namespace Velnonex.Drawing {
	/// <summary>
	/// A group of drawing preferences kept in the preference folder named by the id. Define
	/// creates the folder under a parent and then the items of CreateElements in it; each item
	/// keeps its value as text (colors by DrawingUtil.ColorToString, fonts and pens by their
	/// ToString) or as an int.
	/// </summary>
	public abstract class DrawingSettingsBase {
		private string _id;
		private IPreferenceBuilder _builder;
		private IPreferenceFolder _folder;
		private List<DSItem> _items = new List<DSItem>();

		protected DrawingSettingsBase(string id) {
			_id = id;
		}

		public string ID {
			get { return _id; }
		}

		public void Define(IPreferenceBuilder builder, IPreferenceFolder parent) {
			_builder = builder;
			_folder = builder.DefineFolder(parent, _id);
			CreateElements();
		}

		protected abstract void CreateElements();

		/// <summary>
		/// Reads every item again from its preference, after the option dialog changed them.
		/// </summary>
		public void Refresh() {
			foreach (DSItem item in _items)
				item.Refresh();
		}
		private T Add<T>(T item) where T : DSItem {
			_items.Add(item);
			return item;
		}

		public IPreferenceFolder GetFolder() {
			return _folder;
		}

		protected DSBrush DefineBrush(string key, Color def) {
			return Add(new DSBrush(_builder.DefineStringValue(_folder, key, DrawingUtil.ColorToString(def), null)));
		}
		protected DSFont DefineFont(string key, string face, float size) {
			return DefineFont(key, face, size, FontStyle.Regular);
		}
		protected DSFont DefineFont(string key, string face, float size, FontStyle style) {
			SmartFont f = new SmartFont();
			f.Set(face, size, style);
			return Add(new DSFont(_builder.DefineStringValue(_folder, key, f.ToString(), null)));
		}
		protected DSInt DefineInt(string key, int def) {
			return Add(new DSInt(_builder.DefineIntValue(_folder, key, def, null)));
		}
		/// <summary>
		/// An int that refuses values below 1.
		/// </summary>
		protected DSInt DefinePositiveInt(string key, int def) {
			return Add(new DSInt(_builder.DefineIntValue(_folder, key, def, delegate(int value, IPreferenceValidationResult result) {
				if (value <= 0)
					result.ErrorMessage = String.Format("{0}は正の整数でなければなりません", key);
			})));
		}
		protected DSPenStyle DefinePenStyle(string key, Color color, BPenStyle.DashStyle dash, int width) {
			return Add(new DSPenStyle(_builder.DefineStringValue(_folder, key, new BPenStyle(color, dash, width).ToString(), null)));
		}
	}
}
