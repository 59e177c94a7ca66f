using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using Brarevan.ORT;

using Velnonex.Drawing;
using Velnonex.Environment;

namespace Velnonex.Chart {
	/// <summary>
	/// チャートに置く指標。&lt;indicator name="定義のid" args="$short" label=".." oscillatorGroup=".."/&gt;
	/// 引数は式で、$名前 はチャートのパラメータを指す。線の見た目は設定(ExtensionKitPreference)に残る。
	/// </summary>
	public class IndicatorSchema : OriginReportableObject, IDynamicPreferenceNode {
		public ORText name, label, args, oscillatorGroup;

		private static readonly Color[] DefaultColors = { Color.Yellow, Color.Cyan, Color.Magenta, Color.Lime, Color.Orange, Color.DeepSkyBlue };

		private ChartSchema _parent;
		private int _index;
		private IndicatorDefinition _definition;
		private OscillatorGroupSchema _oscillatorGroup;
		private IDynamicPreferenceItem[] _appearancePreferences;

		public ChartSchema Parent {
			get { return _parent; }
		}
		public IndicatorDefinition IndicatorDefinition {
			get { return _definition; }
		}
		public OscillatorGroupSchema OscillatorGroup {
			get { return _oscillatorGroup; }
		}
		public string[] Arguments {
			get { return SplitArguments(args); }
		}
		//線ごと(sharesAppearanceなら一つ)の見た目。値はBPenStyleの文字列
		public IDynamicPreferenceItem[] AppearancePreferences {
			get { return _appearancePreferences; }
		}

		public void Load(ChartSchema parent, int index) {
			_parent = parent;
			_index = index;
			_definition = parent.FindIndicatorDefinition(name.ParseMandatoryString());
			if (_definition==null)
				throw new FormatException(string.Format("{0}\n指標の定義 {1} がありません", name.LocationString, name.Value));
			if (!oscillatorGroup.IsOmitted) {
				string g = oscillatorGroup.Value;
				foreach (OscillatorGroupSchema s in parent.oscillatorGroup)
					if (s.id.Value==g)
						_oscillatorGroup = s;
				if (_oscillatorGroup==null)
					throw new FormatException(ORText.FormatMulformedElementMessage(oscillatorGroup, "oscillatorGroup"));
			}
			int n = Math.Max(1, _definition.element.Count);
			_appearancePreferences = new IDynamicPreferenceItem[n];
			for (int i = 0; i < n; i++) {
				IndicatorDefinition.Element e = i < _definition.element.Count ? _definition.element[i] : null;
				string def = (e==null || e.pen.IsOmitted)? new BPenStyle(DefaultColors[(index + i) % DefaultColors.Length], BPenStyle.DashStyle.Solid, 1).ToString() : e.pen.Value;
				DynamicPreferenceItemImpl item = new DynamicPreferenceItemImpl(this, "appearance" + i, def);
				VelnonexRoot.ExtensionKitPreference.RegisterItem(item);
				_appearancePreferences[i] = item;
			}
		}

		/// <summary>
		/// 線の式が使う引数のうち、引数の式がチャートのパラメータ($名前)そのものであるものは設定で変えられる。
		/// </summary>
		public IEnumerable<IndicatorSchemaParameterInfo> GetParameterInfoFor(IndicatorDefinition.Element element) {
			Script.ParameterListDefinition defs = _definition.ParsedParameterDefinition;
			string[] arguments = Arguments;
			string[] descriptions = _definition.parameterDescription.ParseOptionalString("").Split(',');
			string text = element.expression.Value + " " + element.forward.Value + " " + element.label.Value;
			for (int i = 0; i < defs.Count && i < arguments.Length; i++) {
				string local = defs.NameAt(i);
				if (!Regex.IsMatch(text, @"\b" + Regex.Escape(local) + @"\b"))
					continue;
				string arg = arguments[i];
				ExtensionParameter p = arg.StartsWith("$")? _parent.FindExtensionParameter(arg.Substring(1)) : null;
				string desc = i < descriptions.Length && descriptions[i].Trim().Length > 0 ? descriptions[i].Trim() : local + " $" + local;
				yield return new IndicatorSchemaParameterInfo(p!=null, p==null? null : PreferenceUtil.FormatFullID(p), local, desc);
			}
		}

		//"5, $n" -> {"5", "$n"}。省略なら引数なし
		internal static string[] SplitArguments(ORText args) {
			if (args.IsOmitted || args.Value.Trim().Length==0)
				return new string[0];
			string[] r = args.Value.Split(',');
			for (int i = 0; i < r.Length; i++)
				r[i] = r[i].Trim();
			return r;
		}

		#region IDynamicPreferenceNode
		public string PreferenceID {
			get { return "indicator" + _index; }
		}
		public IDynamicPreferenceNode ParentNode {
			get { return _parent; }
		}
		#endregion
	}
}
