using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Poderosa.UI;

using Velnonex.Drawing;
using Velnonex.Environment;

namespace Velnonex.Chart {
	/// <summary>
	/// チャートのスキーマのパラメータと、各指標の線の色・表示を編集するダイアログ。
	/// OKで設定に書き込み、そのスキーマのチャートをすべて更新する。
	/// </summary>
	public class MultipleIndicatorEditor : Form {
		private ChartSchema _schema;
		private List<KeyValuePair<ExtensionParameter, NumericUpDown>> _params = new List<KeyValuePair<ExtensionParameter, NumericUpDown>>();
		private List<KeyValuePair<IDynamicPreferenceItem, CheckBox>> _visibles = new List<KeyValuePair<IDynamicPreferenceItem, CheckBox>>();
		private List<ColorButton> _colors = new List<ColorButton>();

		public MultipleIndicatorEditor(ChartSchema schema, MultipleIndicatorEditorSettings settings) {
			_schema = schema;
			Text = string.Format("{0} - テクニカル指標の設定", schema.description.ParseOptionalString(schema.FullID));
			ClientSize = new Size(settings.width.V, settings.height.V);
			StartPosition = FormStartPosition.CenterParent;
			Panel body = new Panel() { Dock = DockStyle.Fill, AutoScroll = true };
			int y = 8;
			foreach (ExtensionParameter p in schema.parameter) {
				int v;
				if (!int.TryParse(p.Value, out v))
					continue;
				NumericUpDown n = new NumericUpDown() { Minimum = 1, Maximum = 999, Value = Math.Max(1, Math.Min(999, v)), Location = new Point(200, y), Width = 64 };
				body.Controls.Add(new Label() { Text = p.id.Value, Location = new Point(8, y + 3), AutoSize = true });
				body.Controls.Add(n);
				_params.Add(new KeyValuePair<ExtensionParameter, NumericUpDown>(p, n));
				y += 26;
			}
			foreach (IndicatorSchema ind in schema.indicator) {
				y += 6;
				string name = ind.label.IsOmitted? ind.IndicatorDefinition.id.Value : ind.label.Value;
				for (int i = 0; i < ind.AppearancePreferences.Length; i++) {
					IDynamicPreferenceItem pref = ind.AppearancePreferences[i];
					BPenStyle pen = BPenStyle.Parse(pref.Value);
					IndicatorDefinition.Element e = i < ind.IndicatorDefinition.element.Count? ind.IndicatorDefinition.element[i] : null;
					string text = (e==null || e.id.IsOmitted || ind.AppearancePreferences.Length==1)? name : name + " " + e.id.Value;
					CheckBox c = new CheckBox() { Text = text, Checked = pen.visible, Location = new Point(8, y), Width = 188 };
					ColorButton b = new ColorButton() { SelectedColor = pen.color, Location = new Point(200, y), Size = new Size(64, 21) };
					body.Controls.Add(c);
					body.Controls.Add(b);
					_visibles.Add(new KeyValuePair<IDynamicPreferenceItem, CheckBox>(pref, c));
					_colors.Add(b);
					y += 26;
				}
			}
			Panel buttons = new Panel() { Dock = DockStyle.Bottom, Height = 36 };
			Button ok = new Button() { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(ClientSize.Width - 168, 6) };
			Button cancel = new Button() { Text = "キャンセル", DialogResult = DialogResult.Cancel, Location = new Point(ClientSize.Width - 84, 6) };
			ok.Click += new EventHandler(OnOK);
			buttons.Controls.Add(ok);
			buttons.Controls.Add(cancel);
			Controls.Add(body);
			Controls.Add(buttons);
			AcceptButton = ok;
			CancelButton = cancel;
		}

		private void OnOK(object sender, EventArgs args) {
			foreach (KeyValuePair<ExtensionParameter, NumericUpDown> p in _params)
				p.Key.Value = ((int)p.Value.Value).ToString();
			for (int i = 0; i < _visibles.Count; i++) {
				BPenStyle pen = BPenStyle.Parse(_visibles[i].Key.Value);
				pen.color = _colors[i].SelectedColor;
				pen.visible = _visibles[i].Value.Checked;
				_visibles[i].Key.Value = pen.ToString();
			}
			ChartPreferenceUpdateInfo info = new ChartPreferenceUpdateInfo(_schema);
			info.UpdatedAllIndicators = info.UpdatedParameters = info.UpdatedAppearance = info.UpdatedLabel = true;
			VelnonexPlugin.Instance.Commands.ReloadPreference.InternalExecute(null, info);
		}
	}
}
