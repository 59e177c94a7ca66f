/*
 * Provides the options-dialog page for the realtime rate board. The extension hands the dialog a
 * panel that it builds once and reuses, along with the two preference folder IDs it edits, and the
 * dialog passes those folders back in the same order to InitiUI and Commit. The panel lays out two
 * group boxes by passing a running y offset from row to row. InitUI loads each control from the
 * shared current-price drawing folder and from the board's own folder, and Commit writes the
 * values back. Combo box indexes are either stored as they are or translated through small mapping
 * helpers.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Velnonex.Chart;
using Velnonex.Drawing;
using Velnonex.Forms;

using Poderosa;
using Poderosa.Usability;
using Poderosa.Preferences;

namespace Velnonex.FigureBoard {

	/// <summary>
	/// Connects the options dialog to FXFBOptionPanel, and owns and disposes the panel instance.
	/// </summary>
	public class FXFBOptionPanelExtension : IOptionPanelExtension {
		private FXFBOptionPanel _panel;

		public string Caption {
			get {
				return "テーブル";
			}
		}
		public Image Icon {
			get {
				return VelnonexRoot.CommonIcons.LargeSessions.GetBitmap(6);
			}
		}

		/// <summary>
		/// Order matters. Index 0 is the current-price drawing folder shared with the realtime
		/// chart and index 1 is this plugin's folder, and InitiUI and Commit index the values array
		/// on that basis.
		/// </summary>
		public string[] PreferenceFolderIDsToEdit {
			get {
				return new string[] {"tactico.currentPriceInfoDrawing", FXFigureBoardPlugin.PLUGIN_ID};
			}
		}

		public Panel ContentPanel {
			get {
				return _panel;
			}
		}

		/// <summary>
		/// The panel is created on the first call and reused afterwards. Dispose sets it back to
		/// null, so the next call builds a fresh one. Commit relies on this having run first.
		/// </summary>
		public void InitiUI(IPreferenceFolder[] values){
			if (_panel==null)
				_panel = new FXFBOptionPanel();
			_panel.InitUI(values[0], values[1]);
		}

		public bool Commit(IPreferenceFolder[] values){
			return _panel.Commit(values[0], values[1]);
		}
		
		public void Dispose(){
			if (_panel!=null) {
				_panel.Dispose();
				_panel = null;
			}
		}
	}
	
	/// <summary>
	/// All controls are created and positioned in the constructor, but they only hold real values
	/// once InitUI has run.
	/// </summary>
	public class FXFBOptionPanel : Panel {

		private GroupBox _fxfbGroup;
		private FontConfig _mainFont;
		private Label _captionStyleLabel;
		private ComboBox _captionStyleBox;
		private Label _priceAnimationStyleLabel;
		private ComboBox _priceAnimationStyleBox;
		private ColorConfig _bidColor, _askColor, _plusColor, _minusColor, _swapColor,_highLowPriceColor, _highLowTimeColor;
		private CheckBox _showSwapRollDate;

		private GroupBox _gradChartGroup;
		private Label _imageSizeLabel, _relativeChartPivotLabel;
		private ComboBox _imageSizeBox, _relativeChartPivotBox;
		
		public FXFBOptionPanel() {
			_fxfbGroup = new GroupBox();
				_fxfbGroup.Text = "リアルタイムレート（リアルタイムチャートの現在値表示と設定を共有しています）";
				_fxfbGroup.Location = new Point(8, 8);
				// cy is the top of the next row. FontConfig and ColorConfig take it by ref, and
				// each label/combo row below advances it by 24 pixels.
				int cy = 12;
				_mainFont = new FontConfig(_fxfbGroup, "フォント(&F)", 8, ref cy);

			_captionStyleLabel = FormUtil.CreateLabel("通貨の表示(&C)");
			_captionStyleLabel.Location = new Point(8, cy);
			_captionStyleLabel.Size = new Size(144, 19);
				_captionStyleBox = FormUtil.CreateComboBox(new string[]{"国旗と文字","文字のみ","国旗のみ"});
				_captionStyleBox.Location = new Point(152, cy);
				_captionStyleBox.Size = new Size(128, 19);
				cy += 24;
				_fxfbGroup.Controls.Add(_captionStyleLabel);
				_fxfbGroup.Controls.Add(_captionStyleBox);

			_priceAnimationStyleLabel = FormUtil.CreateLabel("価格変化アニメーション(&N)");
			_priceAnimationStyleLabel.Location = new Point(8, cy);
			_priceAnimationStyleLabel.Size = new Size(144,19);
				_priceAnimationStyleBox = FormUtil.CreateComboBox(new string[]{"上下にスライド","点滅"});
				_priceAnimationStyleBox.Location = new Point(152, cy);
				_priceAnimationStyleBox.Size = new Size(128, 19);
				cy += 24;
				_fxfbGroup.Controls.Add(_priceAnimationStyleLabel);
				_fxfbGroup.Controls.Add(_priceAnimationStyleBox);

			_bidColor = new ColorConfig(_fxfbGroup, "Bidの色(&B)", 8, ref cy);
			_askColor = new ColorConfig(_fxfbGroup, "Askの色(&A)", 8, ref cy);
			_plusColor = new ColorConfig(_fxfbGroup, "前日比(+)の色(&P)", 8, ref cy);
			_minusColor = new ColorConfig(_fxfbGroup, "前日比(-)の色(&M)", 8, ref cy);
			_swapColor = new ColorConfig(_fxfbGroup, "スワップの色(&S)", 8, ref cy);
			// Steps back two 24-pixel rows so that the two high/low color pickers, placed at
			// x=208, form a second column beside the earlier pickers instead of making the group
			// taller.
			cy -= 24 * 2;
			_highLowPriceColor = new ColorConfig(_fxfbGroup, "高値・安値の色", 208, ref cy);
			_highLowTimeColor = new ColorConfig(_fxfbGroup, "高値・安値の時刻", 208, ref cy);
			_showSwapRollDate = new CheckBox();
			_showSwapRollDate.Text = "リアルタイムレートのSwapロール日付を表示";
			_showSwapRollDate.Size = new Size(312, 24);
			_showSwapRollDate.Location = new Point(8, cy);
			cy += 24;
			_fxfbGroup.Controls.Add(_showSwapRollDate);
			_fxfbGroup.Width = 440;
			// The group height comes from the final cy plus an 8-pixel bottom margin, so added
			// rows grow the box automatically.
			_fxfbGroup.Height = cy + 8;

			_gradChartGroup = new GroupBox();
				_gradChartGroup.Text = "階調型チャート";
				// Placed 8 pixels below the first group, which is why _fxfbGroup must already have
				// its final height here.
				_gradChartGroup.Location = new Point(8, _fxfbGroup.Bottom + 8);
				cy = 12;
				_imageSizeLabel = FormUtil.CreateLabel("サイズ(&Z)");
				_imageSizeLabel.Location = new Point(8, cy);
				_imageSizeLabel.Size = new Size(128,19);
				_imageSizeBox = FormUtil.CreateComboBox(new string[]{"小","中","大"});
				_imageSizeBox.Location = new Point(144, cy);
				_imageSizeBox.Size = new Size(64, 19);
				cy += 24;

				_relativeChartPivotLabel = FormUtil.CreateLabel("相対表示の基準位置(&R)");
				_relativeChartPivotLabel.Location = new Point(8, cy);
				_relativeChartPivotLabel.Size = new Size(128,19);
				_relativeChartPivotBox = FormUtil.CreateComboBox(new string[]{"左端","中央","右端"});
				_relativeChartPivotBox.Location = new Point(144, cy);
				_relativeChartPivotBox.Size = new Size(64, 19);
				cy += 24;
				_gradChartGroup.Width = _fxfbGroup.Width;
				_gradChartGroup.Height = cy + 8;
				_gradChartGroup.Controls.AddRange(new Control[] {_imageSizeLabel, _imageSizeBox, _relativeChartPivotLabel, _relativeChartPivotBox});

			Controls.Add(_fxfbGroup);
			Controls.Add(_gradChartGroup);
		}

		/// <summary>
		/// Each value is read from the passed folders, finding the child by the index of the
		/// matching item in the live settings objects.
		/// </summary>
		public void InitUI(IPreferenceFolder cp_drawing, IPreferenceFolder fb_pref) {
			CurrentPriceInfoGraphicsSettings cps = VelnonexRoot.FixedPreferences.Chart.CurrentPriceInfoGraphicsSettings;
			FXFigureBoardPreference pref = FXFigureBoardPlugin.Instance.Preferences;
			// Only the font is read from the live settings object rather than from cp_drawing.
			_mainFont.SetFont(cps.valueFont);
			// Stored integers are used directly as combo indexes, so the item order in each combo
			// defines the meaning of the stored values.
			_captionStyleBox.SelectedIndex = cp_drawing.ChildAt(cps.fxfbFlagAndCaptionStyleI.UnderlyingItem.Index).AsItem().AsInt().Value;
			_priceAnimationStyleBox.SelectedIndex = cp_drawing.ChildAt(cps.priceAnimationStyleI.UnderlyingItem.Index).AsItem().AsInt().Value;
			_showSwapRollDate.Checked = fb_pref.ChildAt(pref.ShowSwapRollDateItem.Index).AsItem().AsBool().Value;
			_bidColor.SelectedColor = DrawingUtil.ParseColor(cp_drawing.ChildAt(cps.bidPriceColor.PreferenceItem.Index).AsItem().AsString().Value);
			_askColor.SelectedColor = DrawingUtil.ParseColor(cp_drawing.ChildAt(cps.askPriceColor.PreferenceItem.Index).AsItem().AsString().Value);
			_plusColor.SelectedColor = DrawingUtil.ParseColor(cp_drawing.ChildAt(cps.plusColor.PreferenceItem.Index).AsItem().AsString().Value);
			_minusColor.SelectedColor = DrawingUtil.ParseColor(cp_drawing.ChildAt(cps.minusColor.PreferenceItem.Index).AsItem().AsString().Value);
			_swapColor.SelectedColor = DrawingUtil.ParseColor(cp_drawing.ChildAt(cps.swapColor.PreferenceItem.Index).AsItem().AsString().Value);
			_highLowPriceColor.SelectedColor = DrawingUtil.ParseColor(cp_drawing.ChildAt(cps.highLowValueColor.PreferenceItem.Index).AsItem().AsString().Value);
			_highLowTimeColor.SelectedColor = DrawingUtil.ParseColor(cp_drawing.ChildAt(cps.highLowTimeColor.PreferenceItem.Index).AsItem().AsString().Value);

			// Widths map to indexes by range: below 150 gives 0, exactly 150 gives 1, and above
			// 150 gives 2.
			_imageSizeBox.SelectedIndex = ImageSizeToIndex(fb_pref.ChildAt(pref.ImageWidthItem.Index).AsItem().AsInt().Value);
			// The stored enum name is parsed with Begin as the fallback, and the enum's integer
			// value becomes the combo index, so the combo items must follow the enum's declaration
			// order.
			_relativeChartPivotBox.SelectedIndex = (int)ParseUtil.ParseEnum<RelativeChartPivot>(fb_pref.ChildAt(pref.RelativeChartPivotItem.PreferenceItem.Index).AsItem().AsString().Value, RelativeChartPivot.Begin);
		}

		/// <summary>
		/// Writes every control back using the same index lookups as InitUI. It does no validation
		/// and always returns true.
		/// </summary>
		public bool Commit(IPreferenceFolder cp_drawing, IPreferenceFolder fb_pref) {

			CurrentPriceInfoGraphicsSettings cps = VelnonexRoot.FixedPreferences.Chart.CurrentPriceInfoGraphicsSettings;
			FXFigureBoardPreference pref = FXFigureBoardPlugin.Instance.Preferences;

			//フォントはtacticoとfb共通にする
			string font = _mainFont.Value.ToString();
			cp_drawing.ChildAt( cps.valueFont.PreferenceItem.Index ).AsItem().AsString().Value = font;
			cp_drawing.ChildAt( cps.labelFont.PreferenceItem.Index ).AsItem().AsString().Value = font;

			fb_pref.ChildAt(pref.ShowSwapRollDateItem.Index).AsItem().AsBool().Value = _showSwapRollDate.Checked;
			cp_drawing.ChildAt( cps.fxfbFlagAndCaptionStyleI.UnderlyingItem.Index ).AsItem().AsInt().Value = _captionStyleBox.SelectedIndex;
			cp_drawing.ChildAt( cps.priceAnimationStyleI.UnderlyingItem.Index ).AsItem().AsInt().Value = _priceAnimationStyleBox.SelectedIndex;
			cp_drawing.ChildAt( cps.bidPriceColor.PreferenceItem.Index ).AsItem().AsString().Value = DrawingUtil.ColorToString(_bidColor.SelectedColor);
			cp_drawing.ChildAt( cps.askPriceColor.PreferenceItem.Index ).AsItem().AsString().Value = DrawingUtil.ColorToString(_askColor.SelectedColor);
			cp_drawing.ChildAt( cps.plusColor.PreferenceItem.Index ).AsItem().AsString().Value = DrawingUtil.ColorToString(_plusColor.SelectedColor);
			cp_drawing.ChildAt( cps.minusColor.PreferenceItem.Index ).AsItem().AsString().Value = DrawingUtil.ColorToString(_minusColor.SelectedColor);
			cp_drawing.ChildAt( cps.swapColor.PreferenceItem.Index ).AsItem().AsString().Value = DrawingUtil.ColorToString(_swapColor.SelectedColor);
			cp_drawing.ChildAt( cps.highLowValueColor.PreferenceItem.Index ).AsItem().AsString().Value = DrawingUtil.ColorToString(_highLowPriceColor.SelectedColor);
			cp_drawing.ChildAt( cps.highLowTimeColor.PreferenceItem.Index ).AsItem().AsString().Value = DrawingUtil.ColorToString(_highLowTimeColor.SelectedColor);
			// Index 0 saves 120, index 1 saves 150, and any other index, including -1 for no
			// selection, saves 200. A stored width of 175 therefore loads as index 2 and is saved
			// back as 200.
			fb_pref.ChildAt(pref.ImageWidthItem.Index).AsItem().AsInt().Value = IndexToImageSize(_imageSizeBox.SelectedIndex);
			// The index is cast back to the enum and saved as its name, mirroring the parse in
			// InitUI.
			fb_pref.ChildAt(pref.RelativeChartPivotItem.PreferenceItem.Index).AsItem().AsString().Value = ((RelativeChartPivot)_relativeChartPivotBox.SelectedIndex).ToString();
			return true;
		}

		/// <summary>
		/// Example: 120 gives 0, 150 gives 1, 200 gives 2, and 100 gives 0.
		/// </summary>
		private static int ImageSizeToIndex(int sz) {
			if (sz >= 150) {
				return sz == 150 ? 1 : 2;
			}
			else {
				return 0;
			}
		}

		private static int IndexToImageSize(int index) {
			switch (index) {
				case 1:
					return 150;
				case 0:
					return 120;
				default:
					return 200;
			}
		}
	}
}
