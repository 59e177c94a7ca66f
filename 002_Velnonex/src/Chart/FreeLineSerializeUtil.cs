/*
 * Stores one string per stock-and-bar-unit key in the chart's user-operation dynamic preference,
 * with a static map from key to preference item. Init registers an item for each key already
 * stored under the preference's first child. GetValue and SetValue then look up items in the map,
 * or create and register them on demand. Every Element reads and writes its value through that
 * same preference. Element.ParentNode returns null until Init has run, because _rootNode is
 * assigned only there.
 */
namespace Velnonex.Chart {
	using System.Collections.Generic;

	using Poderosa;
	using Poderosa.Sessions;
	using Poderosa.Serializing;

	using Velnonex.Drawing;
	using static Velnonex.Values.Quote;
	using Velnonex.Environment;
	using Velnonex.Data;

	/// <summary>
	/// 銘柄＆足種がkeyのロード設定ファイルの読み書きを静的クラスで行います
	/// </summary>
	public static class FreeLineSerializeUtil {

		/// <summary>
		/// Key text is the stock code, a dot and a unit suffix, e.g. "ABC.D"; shared by every
		/// caller in the process.
		/// </summary>
		private static Dictionary<string, Element> _elements = new Dictionary<string, Element>();
		private static RootNode _rootNode;

		private static DynamicPreference GetDynamicPreference() {
			return VelnonexRoot.FixedPreferences.Chart.UserOperation;
		}
		public static void Init() {
			// Makes Init run once; a second pass would Add the same keys again and Dictionary.Add
			// throws on duplicates.
			if (_rootNode != null)
				return;


			_rootNode = new RootNode();

			DynamicPreference pref = VelnonexRoot.FixedPreferences.Chart.UserOperation;

			if (pref.UnderlyingData != null) {
				// Only the first stored child is read; each entry name becomes a key.
				StructuredText t1 = pref.UnderlyingData.GetChildOrNull(0);
				if (t1 != null) {
					foreach (StructuredText.Entry a in t1.Children) {
						string key = a.name;
						Element an = new Element(key);
						_elements.Add(key, an);
						pref.RegisterItem(an);
					}
				}
			}
		}

		private class RootNode : IDynamicPreferenceNode {
			public string PreferenceID {
				get {
					return "freeline";
				}
			}
			public IDynamicPreferenceNode ParentNode {
				get {
					return null;
				}
			}
		}
		private class Element : IDynamicPreferenceItem, IDynamicPreferenceNode {
			private string _id;
			public Element(string id) {
				_id = id;
			}
			public string DefaultValue {
				get {
					return "";
				}
			}
			public string Value {
				get {
					return GetDynamicPreference().InternalGetValue(this);
				}
				set {
					GetDynamicPreference().InternalSetValue(this, value);
				}
			}

			public string PreferenceID {
				get {
					return _id;
				}
			}

			public IDynamicPreferenceNode ParentNode {
				get {
					return _rootNode;
				}
			}
		}

		/// <summary>
		/// Returns "" for QuoteUnit.None without touching the map; any other unit registers an
		/// element even on a plain read, so reading alone adds a key.
		/// </summary>
		public static string GetValue(Stock stock, QuoteUnit unit, int scale) { //業務前提からこの関数はStock情報が必須である
			if (unit == QuoteUnit.None)
				return "";

			string key = GetKey(stock, unit, scale);
			Element element;
			if (!_elements.TryGetValue(key, out element)) {
				element = new Element(key);
				_elements.Add(key, element);
				GetDynamicPreference().RegisterItem(element);
			}

			return element.Value;
		}
		public static void SetValue(Stock stock, QuoteUnit unit, int scale, string value) {
			if (unit == QuoteUnit.None)
				return;

			string key = GetKey(stock, unit, scale);
			Element element;
			// An existing key is always overwritten, even with ""; a new key is created only for a
			// non-empty value.
			if (_elements.TryGetValue(key, out element)) {
				element.Value = value;
			}
			else if (value.Length > 0) {
				//設定がまだないときは、値が有効なときだけキーに登録
				element = new Element(key);
				_elements.Add(key, element);
				GetDynamicPreference().RegisterItem(element);
				element.Value = value;
			}
		}
		private static string GetKey(Stock stock, QuoteUnit unit, int scale) {
			string unitname = "";

			// Units other than these four give an empty suffix, e.g. "ABC."; Hourly gives "ABC.H4"
			// when scale is 4 and "ABC.H1" for any other scale.
			if (unit == QuoteUnit.Daily)
				unitname = "D";
			else if (unit == QuoteUnit.Weekly)
				unitname = "W";
			else if (unit == QuoteUnit.Monthly)
				unitname = "M";
			else if (unit == QuoteUnit.Hourly)
				unitname = scale == 4 ? "H4" : "H1";

			return new System.Text.StringBuilder().Append(stock.Profile.Code).Append('.').Append(unitname).ToString();
		}
	}
}
