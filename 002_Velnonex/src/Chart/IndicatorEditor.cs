/*
 * Shows a tooltip with the label of the indicator element under the mouse after a delay. The user
 * can expand that tooltip into an in-place form that edits the indicator's integer parameters and
 * the element's pen color, width and dash style. OnMouseMove starts a 500 ms display timer, and
 * the timer's end calls ShowIndicatorToolTip. Each edit in the form writes the preference value
 * and runs the reload-preference command straight away, so the chart redraws live. OK keeps the
 * edits, while closing the form restores the values captured when the form was built.
 */
namespace Velnonex.Chart {
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using System.Drawing;

	using Poderosa;
	using Poderosa.UI;

	using Velnonex.Forms;
	using Velnonex.Environment;
	using Velnonex.Drawing;

	using Brarevan.LocationOperation;

	/// <summary>
	/// インディケータの色、パラメータなどの編集を担当するクラス
	/// リアルタイムチャートのView由来の機能。Viewの疎結合課題がpeindingなため個別クラスにしている
	/// </summary>
	public class IndicatorEditor {
		#region ToolTipDisplayTimer
		/// <summary>
		/// Waits 500 ms, given as 500/1000.0 seconds converted to platform ticks, then shows the
		/// tooltip. Cancel sets _cancelling around Abort so that an onend raised during the abort
		/// does not show it.
		/// </summary>
		private class ToolTipDisplayTimer : Sansa.Runtime.ITimerDownstream {
			private Sansa.Runtime.IntTimer _timer;
			private bool _cancelling;
			private IndicatorEditor _parent;
			public ToolTipDisplayTimer(IndicatorEditor parent) {
				_parent = parent;
				_timer = new Sansa.Runtime.IntTimer(VelnonexPlugin.Instance.SansaPlatform, this);
			}

			public void Start() {
				this._timer.Initialize();
			}

			public void Cancel() {
				_cancelling = true;
				this._timer.Abort();
				_cancelling = false;
			}

			public bool IsActive {
				get {
					return this._timer.IsActive();
				}
			}

			public void oninitialize() {
				this._timer.reset(0, VelnonexPlugin.Instance.SansaPlatform.getRootTimer().secondToTick(500 / 1000.0));
			}
			public void onstart() {
			}
			public void onend() {
				if (!_cancelling) {
					this._parent.ShowIndicatorToolTip();
				}
			}
			public void ontick() {
			}
		}
		#endregion
		#region ToolTipHideTimer
		/// <summary>
		/// Same pattern as the display timer, with a 200 ms period, ending in HideIndicatorToolTip.
		/// </summary>
		private class ToolTipHideTimer : Sansa.Runtime.ITimerDownstream {
			private Sansa.Runtime.IntTimer _timer;
			private bool _cancelling;
			private IndicatorEditor _parent;
			public ToolTipHideTimer(IndicatorEditor parent) {
				_parent = parent;
				_timer = new Sansa.Runtime.IntTimer(VelnonexPlugin.Instance.SansaPlatform, this);
			}

			public void Start() {
				this._timer.Initialize();
			}

			public void Cancel() {
				_cancelling = true;
				this._timer.Abort();
				_cancelling = false;
			}

			public bool IsActive {
				get {
					return this._timer.IsActive();
				}
			}

			public void oninitialize() {
				this._timer.reset(0, VelnonexPlugin.Instance.SansaPlatform.getRootTimer().secondToTick(200 / 1000.0));
			}
			public void onstart() {
			}
			public void onend() {
				if (!_cancelling) {
					this._parent.HideIndicatorToolTip();
				}
			}
			public void ontick() {
			}
		}
		#endregion

		#region IndicatorEditorStyle
		public enum IndicatorEditorStyle {
			Normal,
			ColorOnly
		}
		#endregion

		#region ParamUI
		/// <summary>
		/// One editor row per parameter; originalValue is what CancelEdit and a failed validation
		/// put back.
		/// </summary>
		public class ParamUI {
			public Label label;
			public ExtensionParameter extensionParameter;
			public NumericUpDown updownControl;

			public string originalValue;

			public ParamUI(string text, ExtensionParameter ep, EventHandler handler) {
				extensionParameter = ep;
				originalValue = ep.Value;

				label = FormUtil.CreateLabel(text);
       			updownControl = new NumericUpDown();
	            updownControl.Minimum = 1;
	            updownControl.Maximum = 999;
	            updownControl.DecimalPlaces = 0;
	            updownControl.TextAlign = HorizontalAlignment.Right;
	            // The stored value must be integer text within 1 to 999: int.Parse throws
	            // otherwise, and NumericUpDown throws on a Value outside Minimum..Maximum.
	            updownControl.Value = int.Parse(originalValue);
	            updownControl.ValueChanged += new EventHandler(handler);
			}

			public void Layout(RectangleOperatorBuilder bld, Control.ControlCollection cc) {
				cc.Add(label);
				cc.Add(updownControl);

				bld.Bottom(40, 19).ProbeControl(label);
				bld.Tee().RightControl(updownControl, 64, 19).CloseBranch();
			}
		}
		#endregion

		#region ElementUI
		/// <summary>
		/// Editor rows for one element; with ColorOnly only the color row exists and the width and
		/// style fields stay null.
		/// </summary>
		public class ElementUI {
			public RuntimeIndicatorElement element;

			public IndicatorEditorStyle editorStyle;

			public BPenStyle originalPen;

			public Label colorLabel;
			public ColorButton colorButton;
			public Label widthLabel;
			public NumericUpDown widthButton;
			public Label styleLabel;
			public ComboBox styleBox;


			public ElementUI(RuntimeIndicatorElement e, EventHandler handler, ColorButton.NewColorEventHandler color_handler) {
				element = e;
				
				originalPen = e.BPenStyle;

				editorStyle = IndicatorEditorStyle.Normal;
				if (e.CustomCode != null) {
					editorStyle = e.CustomCode.IndicatorEditorStyle;
				}

				colorLabel = FormUtil.CreateLabel("色");
				colorButton = new ColorButton();
				colorButton.SelectedColor = originalPen.color;
				colorButton.ColorChanged += new ColorButton.NewColorEventHandler(color_handler);

				if (editorStyle == IndicatorEditorStyle.Normal) {

					widthLabel = FormUtil.CreateLabel("太さ");
	       			widthButton = new NumericUpDown();
		            widthButton.Minimum = 1;
		            widthButton.Maximum = 5;
		            widthButton.TextAlign = HorizontalAlignment.Right;
		            // The pen width must lie within 1 to 5 or setting Value throws.
		            widthButton.Value = (decimal)originalPen.width;
		            widthButton.ValueChanged += new EventHandler(handler);

					styleLabel = FormUtil.CreateLabel("形状");
		            styleBox = FormUtil.CreateComboBox(new string[] {"点線", "実線"});
		            // Index 0 is dotted and 1 is solid; any dash other than Dot shows as solid.
		            styleBox.SelectedIndex = originalPen.dash == BPenStyle.DashStyle.Dot? 0 : 1;
		            styleBox.SelectedIndexChanged += new EventHandler(handler);
		        }
			}

			public void Layout(RectangleOperatorBuilder bld, Control.ControlCollection cc) {
				cc.Add(colorLabel);
				cc.Add(colorButton);

				if (editorStyle == IndicatorEditorStyle.Normal) {
					cc.Add(widthLabel);
					cc.Add(widthButton);
					cc.Add(styleLabel);
					cc.Add(styleBox);
				}
				
				bld.SetMargin(4);
				bld.BottomControl(colorLabel, 40, 19).Tee().RightControl(colorButton, 64, 19).CloseBranch();
				if (editorStyle == IndicatorEditorStyle.Normal) {
					bld.BottomControl(widthLabel, 40, 19).Tee().RightControl(widthButton, 64, 19).CloseBranch();
					bld.BottomControl(styleLabel, 40, 19).Tee().RightControl(styleBox, 64, 19).CloseBranch();
				}

				
			}


			/// <summary>
			/// A missing style box (ColorOnly) yields Solid, and LineWidth below yields 1, so pens
			/// can still be built.
			/// </summary>
			public BPenStyle.DashStyle SelectedDashStyle {
				get {
					if (styleBox == null || styleBox.SelectedIndex != 0)
						return BPenStyle.DashStyle.Solid;
					else
						return BPenStyle.DashStyle.Dot;
				}
			}

			public int LineWidth {
				get {
					return widthButton == null? 1 : (int)widthButton.Value;
				}
			}
		}
		#endregion

		/// <summary>
		/// Static across all editors so that showing one tooltip first hides whichever editor
		/// showed the last one.
		/// </summary>
		private static IndicatorEditor _lastVisibleInstance;

		private SuperToolTipControl _toolTip;

		private ChartViewContentBase _parent;

		private ToolTipDisplayTimer _displayTimer;
		private ToolTipHideTimer _hideTimer;

		private RuntimeIndicatorElement _indicatorElement;

		private List<ParamUI> _paramUIs;
		private ElementUI _elementUI;
		private Button _okButton;

		public IndicatorEditor(ChartViewContentBase parent) {
			_parent = parent;
			_toolTip = new SuperToolTipControl();
			_toolTip.Visible = false;
			_toolTip.ExpandToForm += new EventHandler(OnExpandToForm);
			_toolTip.FormClose += new EventHandler(OnFormClose);
			_toolTip.MouseEnter += new EventHandler(OnMouseEnter);
			_toolTip.MouseLeave += new EventHandler(OnMouseLeave);

			this._displayTimer = new ToolTipDisplayTimer(this);
			this._hideTimer = new ToolTipHideTimer(this);
		}


		/// <summary>
		/// Any move cancels a pending display. Resting over an element restarts the 500 ms wait
		/// unless a tooltip is already visible. A tooltip-mode tip is hidden once the pointer is
		/// over another element or none and outside its InflateRect(..., 3) bounds. Form mode is
		/// never hidden here.
		/// </summary>
		public void OnMouseMove(RuntimeIndicatorElement rie, MouseEventArgs args) {
			if (this._displayTimer.IsActive) {
				this._displayTimer.Cancel();
			}
			if (rie != null && !_toolTip.Visible) {
				_indicatorElement = rie;
				_displayTimer.Start();
			}
			if (_toolTip.Visible && _toolTip.CurrentMode == SuperToolTipControl.Mode.ToolTipMode
				 && rie != _indicatorElement && !_hideTimer.IsActive) {
				
				if (!DrawingUtil.InflateRect(_toolTip.Bounds, 3).Contains(args.Location)) {
					HideIndicatorToolTip();
				}
			}
		}

		public bool Visible {
			get {
				return _toolTip.Visible;
			}
		}

		public bool IsEditing {
			get {
				return _toolTip.Visible && _toolTip.CurrentMode == SuperToolTipControl.Mode.FormMode;
			}
		}
		public void Dispose() {
			_toolTip.Dispose();
		}

		public void ShowIndicatorToolTip() {
			if (_lastVisibleInstance != null)
				_lastVisibleInstance.HideIndicatorToolTip();

			if (_parent.ContainerControl == null)
				return;

			_toolTip.Text = _indicatorElement.Label;
			Point actpoint = _parent.ContainerControl.PointToClient(Control.MousePosition);
			Point arrpos = _toolTip.ArrowPosition();
			_toolTip.SetMode(SuperToolTipControl.Mode.ToolTipMode);
			// Places the tooltip's arrow point at the mouse, shifted 1 left and 2 down: mouse
			// (100,50) with arrow (10,0) gives location (89,52).
			_toolTip.Location = new Point(actpoint.X - arrpos.X - 1, actpoint.Y - arrpos.Y + 2);
			
			Graphics g = _toolTip.CreateGraphics();
			// Sizes the tip from the measured label text; the Graphics is disposed right after.
			_toolTip.AdjustSizeByTipTextSize(g.MeasureString(_indicatorElement.Label, _toolTip.Font));
			g.Dispose();
			
			_toolTip.Visible = true;
			_lastVisibleInstance = this;
			// Added to the container only when not parented; Hide removes it, so each show after a
			// hide adds it again.
			if (_toolTip.Parent == null)
				_parent.ContainerControl.Controls.Add(_toolTip);
			_toolTip.Focus();
		}

		public void HideIndicatorToolTip() {
			_toolTip.Visible = false;
			_lastVisibleInstance = null;
			_indicatorElement = null;
			// Clearing the child controls removes any form built by CreateForm, so the next
			// expansion rebuilds it from scratch.
			_toolTip.Controls.Clear();

			if (this._displayTimer.IsActive) {
				this._displayTimer.Cancel();
			}

			VelnonexDefaultControl dc = _parent.ContainerControl;
			if (dc != null) {
				// Focus goes back to the container whether or not the tooltip was in it.
				if (dc.Contains(_toolTip))
					dc.Controls.Remove(_toolTip);
				dc.Focus();
			}
		}
		/// <summary>
		/// Handler errors are reported instead of propagating into the WinForms event loop.
		/// </summary>
		private void OnExpandToForm(object sender, EventArgs args) {
			try {
				CreateForm();
			}
			catch (Exception e) {
				RuntimeUtil.ReportException(e);
			}
		}
		private void OnFormClose(object sender, EventArgs args) {
			try {
				// Restores the original values first, because hiding clears _indicatorElement,
				// which CancelEdit still needs.
				CancelEdit();
				HideIndicatorToolTip();
			}
			catch (Exception e) {
				RuntimeUtil.ReportException(e);
			}
		}
		private void OnMouseEnter(object sender, EventArgs args) {
		}
		private void OnMouseLeave(object sender, EventArgs args) {
			if (_toolTip.CurrentMode == SuperToolTipControl.Mode.ToolTipMode) {
				// Compares in screen coordinates against Control.MousePosition; leaving within the
				// small margin keeps the tip open.
				if (!DrawingUtil.InflateRect(this._toolTip.RectangleToScreen(this._toolTip.Bounds), 3).Contains(Control.MousePosition)) {
					HideIndicatorToolTip();
				}
			}
		}

		//フォームを構築する
		private void CreateForm() {
			// Builds the form inside the tooltip's own controls: one ParamUI for each schema
			// parameter attached to a preference, then the element rows, then OK. Parameter
			// changes go to OnArgumentChangedLight. Width and style changes go to
			// ElementWidthChanged, and color changes go to OnElementColorChangedLight.
			Control.ControlCollection cc = _toolTip.Controls;
			EventHandler args_handler = new EventHandler(OnArgumentChangedLight);
			ColorButton.NewColorEventHandler color_handler = new ColorButton.NewColorEventHandler(OnElementColorChangedLight);
			EventHandler width_handler = new EventHandler(ElementWidthChanged);
			
			_toolTip.SuspendLayout();

			string unitname = _indicatorElement.Container.SourceSchema.Parent.ChartUnitName;

			RectangleOperatorBuilder bld = new RectangleOperatorBuilder(4);


			//パラメータ欄
			_paramUIs = new List<ParamUI>();
			foreach (IndicatorSchemaParameterInfo pi in _indicatorElement.Container.SourceSchema.GetParameterInfoFor(this._indicatorElement.SourceSchema)) {
				if (!pi.IsAttachedToPreference)
					continue;

				// The preference item found for the parameter must be an ExtensionParameter or the
				// cast throws.
				ExtensionParameter ep = (ExtensionParameter)VelnonexRoot.ExtensionKitPreference.Find(pi.PreferenceID);

				ParamUI par = new ParamUI(FormatParameterLabel(pi, unitname), ep, args_handler);
				par.Layout(bld, cc);
				_paramUIs.Add(par);
			}

			//色
			ElementUI elementui = new ElementUI(_indicatorElement, width_handler, color_handler);
			elementui.Layout(bld, cc);
			_elementUI = elementui;

			_okButton = FormUtil.CreateOKButton();
			_okButton.Size = new Size(64, 21);
			_okButton.Click += new EventHandler(OnOK);
			_toolTip.AcceptButtonEx = _okButton;
			cc.Add(_okButton);

			bld.CornerOffset(RectCorner.BottomLeft, 44, 4, _okButton.Width, _okButton.Height).ProbeControl(_okButton);
			// Rows are laid out starting at (8,24) in the tooltip.
			bld.Finish().Rect(new Rectangle(8, 24, 0, 0));


			//下側へのはみ出し防止クリッピング処理
			int backupbottom = _toolTip.Bottom;
			// The width is widened to fit the color button plus 12, and the height ends 4 below
			// OK.
			_toolTip.Size = new Size(Math.Max(_toolTip.Width, elementui.colorButton.Right + 12), _okButton.Bottom + 4);
			// If the grown form would pass the parent's bottom edge, it is moved up so its bottom
			// stays where it was. For example, an old bottom of 300 and a height of 180 give Top =
			// 120.
			if (_toolTip.Bottom > _toolTip.Parent.ClientSize.Height) {
				_toolTip.Top = backupbottom - _toolTip.Height;
			}
			_toolTip.ResumeLayout();
		}

		private string FormatParameterLabel(IndicatorSchemaParameterInfo pi, string unitname) {
			string ret = pi.RawDescription;
			// Removes the "$" + LocalName placeholder and substitutes the unit name: "$period
			// $unit average" with LocalName "period" and unit "day" gives " day average".
			return ret.Replace("$" + pi.LocalName, "").Replace("$unit", unitname);
		}

		private void OnArgumentChangedLight(object sender, EventArgs args) {
			// On a validation failure nothing is reloaded.
			if (!UpdateParameters())
				return;

			ChartPreferenceUpdateInfo info = CreateChartPreferenceUpdateInfo();
			info.AddIndicatorDefinition(_indicatorElement.Container.SourceSchema.IndicatorDefinition);
			info.UpdatedParameters = true;
			ExecReloadCommand(info);
		}

		private void OnElementColorChangedLight(object sender, Color newcolor) {
			ChangeElementAppearanceCore(
				new BPenStyle(newcolor, _elementUI.SelectedDashStyle, _elementUI.LineWidth)
				);
		}
		private void ElementWidthChanged(object sender, EventArgs args) {
			ChangeElementAppearanceCore(
				new BPenStyle(_elementUI.colorButton.SelectedColor, _elementUI.SelectedDashStyle, _elementUI.LineWidth)
				);
		}
		/// <summary>
		/// Writes the pen's string form to the element's appearance item, then reloads only
		/// appearance for this indicator. The color handler takes its color from the event, and the
		/// width/style handler reads the button's current color.
		/// </summary>
		private void ChangeElementAppearanceCore(BPenStyle ps) {
			_indicatorElement.GetAppearancePreferenceItem().Value = ps.ToString();

			ChartPreferenceUpdateInfo info = CreateChartPreferenceUpdateInfo();
			info.UpdatedAppearance = true;
			info.AddIndicatorDefinition(_indicatorElement.Container.SourceSchema.IndicatorDefinition);
			ExecReloadCommand(info);
		}
		
		private void OnOK(object sender, EventArgs args) {
			// Validates again, then reloads every indicator and the labels. Hiding afterwards does
			// not call CancelEdit, so the edits stay.
			if (!UpdateParameters())
				return;

			ChartPreferenceUpdateInfo info = CreateChartPreferenceUpdateInfo();
			info.UpdatedAllIndicators = true;
			info.UpdatedLabel = true;
			ExecReloadCommand(info);

			HideIndicatorToolTip();
		}

		private bool UpdateParameters() {
			foreach (ParamUI p in _paramUIs) {
				int parsed;
				// The decimal value's text must parse as a positive int. The first failing row
				// gets its original value back in both the preference and the control, and
				// checking stops there. Rows before it keep their new values. Setting the control
				// raises ValueChanged if the value differs, which re-enters
				// OnArgumentChangedLight.
				if (!int.TryParse(p.updownControl.Value.ToString(), out parsed) || parsed <= 0) {
					BUtil.ShowWarningMessageBox("１以上の整数を入力してください");
					p.extensionParameter.Value = p.originalValue;
					p.updownControl.Value = decimal.Parse(p.originalValue);
					return false;
				}
				p.extensionParameter.Value = parsed.ToString();
			}
			return true;
		}


		/// <summary>
		/// Needs a built form: it restores every parameter and the pen captured in CreateForm, then
		/// reloads with all update flags set.
		/// </summary>
		private void CancelEdit() {
			foreach (ParamUI p in _paramUIs) {
				p.extensionParameter.Value = p.originalValue;
			}
			_indicatorElement.GetAppearancePreferenceItem().Value = _elementUI.originalPen.ToString();

			ChartPreferenceUpdateInfo info = CreateChartPreferenceUpdateInfo();
			info.UpdatedAllIndicators = true;
			info.UpdatedParameters = true;
			info.UpdatedAppearance = true;
			info.UpdatedLabel = true;
			ExecReloadCommand(info);
		}
		private ChartPreferenceUpdateInfo CreateChartPreferenceUpdateInfo() {
			// The update targets the chart schema that owns this indicator's container schema.
			ChartSchema schema = _indicatorElement.Container.SourceSchema.Parent;
			return new ChartPreferenceUpdateInfo(schema);
		}
		private void ExecReloadCommand(ChartPreferenceUpdateInfo info) {
			// Runs the reload command synchronously with a null target.
			VelnonexPlugin.Instance.Commands.ReloadPreference.InternalExecute(null, info);
		}
	}
}
