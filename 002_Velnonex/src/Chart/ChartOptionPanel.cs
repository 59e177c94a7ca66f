/*
 * Builds the chart font and colour option page and copies settings between it and the preference
 * folders. The constructor lays out one group box and adds rows that depend on the edition. InitUI
 * then fills each control from the chart and chart-drawing folders. Commit writes the controls
 * back as strings or ints, copies the one main font to several font items, and lets the chosen
 * background scheme overwrite a set of label and border colours. Controls not created for the
 * running edition stay null, so InitUI and Commit test for null or repeat the constructor's
 * edition test.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Poderosa;
using Poderosa.Forms;
using Velnonex.Forms;
using Velnonex.Drawing;
using Velnonex.Preferences;
using Velnonex.Values;
namespace Velnonex.Chart
{
  public class ChartOptionPanel : Panel
  {
    private GroupBox _chartGroup;

    //main
    private FontConfig _mainFont;
    private ColorConfig _candleColor;
    private Label _colorSchemeLabel;
    private ComboBox _colorScheme;

    private Label _candleWidthLabel;
    private ComboBox _candleWidthBox;

    /// <summary>
    /// Only one of _volumeColor and _askBidBox is ever built: _askBidBox in the FX edition,
    /// _volumeColor otherwise. The other stays null, which is what the null tests in InitUI and
    /// Commit rely on.
    /// </summary>
    private ColorConfig _volumeColor;

    //FX
    private Label _askBidLabel;
    private ComboBox _askBidBox;


    //common
    private Label _candleSpacingLabel; 
    private ComboBox _candleSpacingBox;

    //pen
    private PenConfig _pricePen, _timePen, _oscillatorScalePen;
    private PenConfig _mouseTrackingPrice, _mouseTrackingTime;
    private ColorConfig _freeLinePen;

    //for cytaDexGroup
    private ColorConfig _spreadColor;
    /// <summary>
    /// These and _spreadColor above are created only when IsCytaDexGroup is true; otherwise they
    /// stay null and are used only behind the same test.
    /// </summary>
    private FontConfig _stickyFont;
    private ColorConfig _stickyBack, _stickyText;

    public ChartOptionPanel()
    {
      _chartGroup = new GroupBox();
      _chartGroup.FlatStyle = FlatStyle.System;
      _chartGroup.Text = "フォントと色の設定";
      _chartGroup.Location = new Point(8, 8);

      // y is the running vertical offset inside the group box. It is passed by ref to each
      // FontConfig, ColorConfig and PenConfig, which may advance it, and its final value sets the
      // group height.
      int y = 12;
      _mainFont = new FontConfig(_chartGroup, "標準フォント(&F)", 8, ref y);
      
      _candleWidthLabel = FormUtil.CreateLabelVT("ロウソク幅(&W)");
      _candleWidthBox = new ComboBox();
      // Owner-drawn so each entry appears as a sample candle of that width, painted by
      // OnCandleWidthBox_DrawItem.
      _candleWidthBox.DrawMode = DrawMode.OwnerDrawFixed;
      _candleWidthBox.DropDownStyle = ComboBoxStyle.DropDownList;
      _candleWidthBox.DrawItem += new DrawItemEventHandler(OnCandleWidthBox_DrawItem);
      // The item at index i holds width i+1, so InitUI and Commit shift by one: a stored width of
      // 3 is index 2.
      _candleWidthBox.Items.AddRange(new object[] { 1,2,3,4,5,6,7 } );
      _candleWidthBox.BackColor = Color.Black;
      _candleWidthBox.ForeColor = Color.White;

      // The width controls form a right-hand column that shares this row with the background
      // scheme controls, so y moves on only after both pairs are added.
      _candleWidthLabel.Location = new Point(204, y+2);
      _candleWidthLabel.Size = new Size(96, 19);

      _candleWidthBox.Location = new Point(304, y);
      _candleWidthBox.Size = new Size(48, 19);

      _colorSchemeLabel = FormUtil.CreateLabel("背景色(&B)");
      _colorSchemeLabel.Location = new Point(8, y);
      _colorSchemeLabel.Size = new Size(96, 19);

      // Index 0 is read and written as ColorScheme.Black and every other index as White, so the
      // order of these two entries matters.
      _colorScheme = FormUtil.CreateComboBox(new string[] {
                                               "黒",
                                               "白"
                                             });
      _colorScheme.Location = new Point(128, y);
      _colorScheme.Size = new Size(64, 19);

      _chartGroup.Controls.Add(_candleWidthLabel);
      _chartGroup.Controls.Add(_candleWidthBox);
      _chartGroup.Controls.Add(_colorSchemeLabel);
      _chartGroup.Controls.Add(_colorScheme);

      y += 24;

      _candleSpacingLabel = FormUtil.CreateLabelVT("ロウソク間スペース(&S)");
      _candleSpacingLabel.Location = new Point(204, y+2);
      _candleSpacingLabel.Size = new Size(96, 19);
      // Each entry's text equals its index, so the stored spacing is used directly as
      // SelectedIndex and written back unchanged.
      _candleSpacingBox = FormUtil.CreateComboBox(new string[] { "0", "1", "2", "3", "4", "5" } );
      _candleSpacingBox.Location = new Point(304, y);
      _candleSpacingBox.Size = new Size(48, y);

      _chartGroup.Controls.Add(_candleSpacingLabel);
      _chartGroup.Controls.Add(_candleSpacingBox);

      _candleColor = new ColorConfig(_chartGroup, "ロウソク色(&C)", 8, ref y);

      // The FX edition gets the price-mode row and no volume colour row; every other edition gets
      // the volume colour row instead.
      if(VelnonexVersionInfo.IsFXEdition) {
        _askBidLabel = FormUtil.CreateLabel("価格の計算法");
        _askBidLabel.Location = new Point(8,y);
        _askBidLabel.Size = new Size(104, 19);
        _chartGroup.Controls.Add(_askBidLabel);

        // Entries map to AskBid values by position through a plain int cast, so their order must
        // follow the enum's numeric order.
        _askBidBox = FormUtil.CreateComboBox(new string[] { "中値を使用",
                                            "Ask(Offer)を使用",
                                            "Bidを使用"
                                           });
        _askBidBox.Location = new Point(128, y);
        _askBidBox.Size = new Size(112, 19);
        _chartGroup.Controls.Add(_askBidBox);

        // This row is placed by hand, so y is advanced here rather than by a config helper.
        y += 24;
      }
      else {
        _volumeColor = new ColorConfig(_chartGroup, "出来高色(&V)", 8, ref y);
      }

      _pricePen = new PenConfig(_chartGroup, "価格区切り線(&P)", 8, ref y);
      _oscillatorScalePen = new PenConfig(_chartGroup, "オシレータ目盛線", 8, ref y);
      _timePen = new PenConfig(_chartGroup, "日付区切り線(&D)", 8, ref y);


      _mouseTrackingPrice = new PenConfig(_chartGroup, "マウス連動価格線", 8, ref y);
      _mouseTrackingTime = new PenConfig(_chartGroup, "マウス連動日付線", 8, ref y);


      _freeLinePen = new ColorConfig(_chartGroup, "自由直線", 8, ref y);

      if(VelnonexVersionInfo.IsCytaDexGroup) {
        _spreadColor = new ColorConfig(_chartGroup, "スプレッドの色", 8, ref y);
        _stickyFont = new FontConfig(_chartGroup, "ニュースのフォント(&S)", 8, ref y);
        _stickyBack = new ColorConfig(_chartGroup, "ニュース背景色", 8, ref y);
        _stickyText = new ColorConfig(_chartGroup, "ニュース文字色", 8, ref y);
      }


      _chartGroup.Width = 440;
      _chartGroup.Height = y+8;
      Controls.Add(_chartGroup);
    }
    /// <summary>
    /// Loads stored values into the controls built by the constructor, repeating its edition tests.
    /// Most values are read as strings from chart_dr at the PreferenceItem.Index of the matching
    /// setting and then parsed. The two fonts come straight from the ChartDrawingSettings objects
    /// instead.
    /// </summary>
    public void InitUI(Poderosa.Preferences.IPreferenceFolder chart, Poderosa.Preferences.IPreferenceFolder chart_dr, Poderosa.Preferences.IPreferenceFolder cpinfo_dr){
      ChartPreferences cp = VelnonexRoot.FixedPreferences.Chart;

      ChartDrawingSettings cs = cp.ChartDrawingSettings;

      _mainFont.SetFont(cs.priceLabelFont);
      // Any stored string other than Black's name, including an unknown one, selects index 1.
      _colorScheme.SelectedIndex = chart.ChildAt(cp.ColorSchemeItem.PreferenceItem.Index).AsItem().AsString().Value == ColorScheme.Black.ToString() ? 0 : 1;

      _candleColor.SelectedColor = DrawingUtil.ParseColor( chart_dr.ChildAt( cs.candleColor.PreferenceItem.Index).AsItem().AsString().Value );
      if(_volumeColor!=null)
        _volumeColor.SelectedColor = DrawingUtil.ParseColor( chart_dr.ChildAt( cs.volumeGraphColor.PreferenceItem.Index).AsItem().AsString().Value );
      // The parsed enum is cast to int to pick the entry at the same position.
      if(_askBidBox!=null)
        _askBidBox.SelectedIndex = (int)ParseUtil.ParseEnum(chart.ChildAt(cp.AskBidPriceModeItem.PreferenceItem.Index).AsItem().AsString().Value, AskBid.Mid);

      _oscillatorScalePen.SelectedPen = BPenStyle.Parse( chart_dr.ChildAt( cs.oscillatorScalePen.PreferenceItem.Index).AsItem().AsString().Value );
      _pricePen.SelectedPen = BPenStyle.Parse( chart_dr.ChildAt( cs.priceLineStyle.PreferenceItem.Index).AsItem().AsString().Value );
      _timePen.SelectedPen = BPenStyle.Parse( chart_dr.ChildAt( cs.timeLineStyle.PreferenceItem.Index).AsItem().AsString().Value );

      _mouseTrackingPrice.SelectedPen = BPenStyle.Parse( chart_dr.ChildAt( cs.mousePriceLineStyle.PreferenceItem.Index).AsItem().AsString().Value );
      _mouseTrackingTime.SelectedPen = BPenStyle.Parse( chart_dr.ChildAt( cs.mouseTimeLineStyle.PreferenceItem.Index).AsItem().AsString().Value );

      _freeLinePen.SelectedColor = DrawingUtil.ParseColor( chart_dr.ChildAt( cs.freeLineColor.PreferenceItem.Index).AsItem().AsString().Value );

      // The width is clamped to the last entry: a stored width of 3 gives index 2, while 10 gives
      // min(9, 6) = 6, the width-7 entry.
      _candleWidthBox.SelectedIndex = Math.Min( cs.candleWidth.V-1, _candleWidthBox.Items.Count-1);
      _candleSpacingBox.SelectedIndex = cs.candleSpacing.V;

      if(VelnonexVersionInfo.IsCytaDexGroup) {
        _spreadColor.SelectedColor = DrawingUtil.ParseColor( chart_dr.ChildAt( cs.spreadColor.PreferenceItem.Index).AsItem().AsString().Value);
        _stickyFont.SetFont(cs.stickyFont);
        _stickyBack.SelectedColor = DrawingUtil.ParseColor( chart_dr.ChildAt( cs.stickyBackColor.PreferenceItem.Index).AsItem().AsString().Value );
        _stickyText.SelectedColor = DrawingUtil.ParseColor( chart_dr.ChildAt( cs.stickyTextColor.PreferenceItem.Index).AsItem().AsString().Value );

      }
    }
    /// <summary>
    /// Writes every control back into the folders and always returns true. The main font string is
    /// written to five font items, so this page cannot set them apart. The scheme name is stored
    /// before ApplyColorScheme runs. Candle width and spacing go through UnderlyingItem as ints
    /// rather than as strings.
    /// </summary>
    public bool Commit(Poderosa.Preferences.IPreferenceFolder chart, Poderosa.Preferences.IPreferenceFolder chart_dr, Poderosa.Preferences.IPreferenceFolder cpinfo_dr)
    {
      ChartPreferences cp = VelnonexRoot.FixedPreferences.Chart;

      ChartDrawingSettings cs = cp.ChartDrawingSettings;

      SmartFont sf = _mainFont.Value;
      string fstr = sf.ToString();
      chart_dr.ChildAt( cs.priceLabelFont.PreferenceItem.Index).AsItem().AsString().Value = fstr;
      chart_dr.ChildAt( cs.oscillatorScaleFont.PreferenceItem.Index).AsItem().AsString().Value = fstr;
      chart_dr.ChildAt( cs.stockInfoFont.PreferenceItem.Index).AsItem().AsString().Value = fstr;
      chart_dr.ChildAt( cs.timeLabelFont.PreferenceItem.Index).AsItem().AsString().Value = fstr;
      chart_dr.ChildAt( cs.volumeLabelFont.PreferenceItem.Index).AsItem().AsString().Value = fstr;
		
      ColorScheme cscheme = _colorScheme.SelectedIndex == 0 ? ColorScheme.Black : ColorScheme.White;
      chart.ChildAt(cp.ColorSchemeItem.PreferenceItem.Index).AsItem().AsString().Value = cscheme.ToString();
      // This overwrites label, border and delimiter colours in both folders on every commit,
      // replacing whatever those items held before.
      ApplyColorScheme(chart_dr, cpinfo_dr, cscheme);

		
      chart_dr.ChildAt( cs.candleColor.PreferenceItem.Index).AsItem().AsString().Value = DrawingUtil.ColorToString(_candleColor.SelectedColor);
		
      if(_volumeColor!=null)
        chart_dr.ChildAt( cs.volumeGraphColor.PreferenceItem.Index).AsItem().AsString().Value = DrawingUtil.ColorToString(_volumeColor.SelectedColor);
      // The selected position is cast back to AskBid and stored by name, the reverse of InitUI's
      // cast.
      if(_askBidBox!=null)
        chart.ChildAt(cp.AskBidPriceModeItem.PreferenceItem.Index).AsItem().AsString().Value = ((AskBid)_askBidBox.SelectedIndex).ToString();

      chart_dr.ChildAt( cs.priceLineStyle.PreferenceItem.Index).AsItem().AsString().Value = _pricePen.SelectedPen.ToString();
      chart_dr.ChildAt( cs.oscillatorScalePen.PreferenceItem.Index).AsItem().AsString().Value = _oscillatorScalePen.SelectedPen.ToString();
      chart_dr.ChildAt( cs.timeLineStyle.PreferenceItem.Index).AsItem().AsString().Value = _timePen.SelectedPen.ToString();
      chart_dr.ChildAt( cs.mousePriceLineStyle.PreferenceItem.Index).AsItem().AsString().Value = _mouseTrackingPrice.SelectedPen.ToString();
      chart_dr.ChildAt( cs.mouseTimeLineStyle.PreferenceItem.Index).AsItem().AsString().Value = _mouseTrackingTime.SelectedPen.ToString();


      // Index 0 is width 1, so one is added back: index 2 stores 3.
      chart_dr.ChildAt( cs.candleWidth.UnderlyingItem.Index).AsItem().AsInt().Value = _candleWidthBox.SelectedIndex+1;
      chart_dr.ChildAt( cs.candleSpacing.UnderlyingItem.Index).AsItem().AsInt().Value = _candleSpacingBox.SelectedIndex;

      chart_dr.ChildAt( cs.freeLineColor.PreferenceItem.Index).AsItem().AsString().Value = DrawingUtil.ColorToString(_freeLinePen.SelectedColor);
      // The hovered free-line colour has no control of its own and gets the same colour as the
      // free line.
      chart_dr.ChildAt( cs.hoveredFreeLineColor.PreferenceItem.Index).AsItem().AsString().Value = DrawingUtil.ColorToString(_freeLinePen.SelectedColor);
		

      if(VelnonexVersionInfo.IsCytaDexGroup) {
        chart_dr.ChildAt( cs.spreadColor.PreferenceItem.Index).AsItem().AsString().Value = DrawingUtil.ColorToString(_spreadColor.SelectedColor);
        chart_dr.ChildAt( cs.stickyFont.PreferenceItem.Index).AsItem().AsString().Value = _stickyFont.Value.ToString();
        chart_dr.ChildAt( cs.stickyBackColor.PreferenceItem.Index).AsItem().AsString().Value = DrawingUtil.ColorToString(_stickyBack.SelectedColor);
        chart_dr.ChildAt( cs.stickyTextColor.PreferenceItem.Index).AsItem().AsString().Value = DrawingUtil.ColorToString(_stickyText.SelectedColor);
      }
      return true;
    }

    /// <summary>
    /// Draws each drop-down entry as a sample candle whose width is the entry index plus one,
    /// matching the item values 1 to 7. The CandleDrawing is disposed after each draw.
    /// </summary>
    private void OnCandleWidthBox_DrawItem(object sender, DrawItemEventArgs args) {
      CandleDrawing cd = new CandleDrawing(args.ForeColor, args.BackColor, Color.White, args.Index+1);
      Rectangle rect = args.Bounds;
      cd.DrawYosen(args.Graphics, rect.X + 13, rect.Y + 4, rect.Bottom-4, rect.Y + 1, rect.Bottom - 2);
      cd.Dispose();
    }
 
    /// <summary>
    /// Maps the background scheme to colours in the chart-drawing and current-price folders. Black
    /// passes Color.Empty, which SetColor turns into each item's initial value, while White writes
    /// explicit black. The delimiter pen stays dotted in both cases. Both branches touch the same
    /// eight items, so a change to one list belongs in the other too.
    /// </summary>
    private static void ApplyColorScheme(Poderosa.Preferences.IPreferenceFolder chart_dr, Poderosa.Preferences.IPreferenceFolder cpinfo_dr, ColorScheme cs) {
      ChartDrawingSettings dr = VelnonexRoot.FixedPreferences.Chart.ChartDrawingSettings;
      CurrentPriceInfoGraphicsSettings cpi = VelnonexRoot.FixedPreferences.Chart.CurrentPriceInfoGraphicsSettings;
      Color black = Color.Black;
      Color empty = Color.Empty;

      if(cs == ColorScheme.Black) {
        SetColor(chart_dr, dr.fushiColor, empty);
        SetColor(chart_dr, dr.priceLabelColor, empty);
        SetColor(chart_dr, dr.splitColor, empty);
        SetColor(chart_dr, dr.timeLabelColor, empty);
        SetColor(chart_dr, dr.volumeLabelColor, empty);
        SetColor(cpinfo_dr, cpi.borderColor, empty);
        SetColor(cpinfo_dr, cpi.delimiterPen, empty, BPenStyle.DashStyle.Dot);
        SetColor(cpinfo_dr, cpi.labelColor, empty);
      }
      else {
        SetColor(chart_dr, dr.fushiColor,black);
        SetColor(chart_dr, dr.priceLabelColor, black);
        SetColor(chart_dr, dr.splitColor, black);
        SetColor(chart_dr, dr.timeLabelColor, black);
        SetColor(chart_dr, dr.volumeLabelColor, black);
        SetColor(cpinfo_dr, cpi.borderColor, black);
        SetColor(cpinfo_dr, cpi.delimiterPen, black, BPenStyle.DashStyle.Dot);
        SetColor(cpinfo_dr, cpi.labelColor, black);
      }
    }
    /// <summary>
    /// An empty colour restores the item's InitialValue string instead of formatting a colour; this
    /// is how the black scheme resets items to their defaults.
    /// </summary>
    private static void SetColor(Poderosa.Preferences.IPreferenceFolder chart_dr, DSBrush br, Color value) {
      chart_dr.ChildAt(br.PreferenceItem.Index).AsItem().AsString().Value = value.IsEmpty ? br.PreferenceItem.AsString().InitialValue : DrawingUtil.ColorToString(value);
    }
    /// <summary>
    /// Pen variant: an empty colour restores the initial value. Otherwise a BPenStyle is built from
    /// the colour and dash style, with 1 as its third argument, and stored as its string.
    /// </summary>
    private static void SetColor(Poderosa.Preferences.IPreferenceFolder chart_dr, DSPenStyle pen, Color value, BPenStyle.DashStyle dash) {
      chart_dr.ChildAt(pen.PreferenceItem.Index).AsItem().AsString().Value = value.IsEmpty ? pen.PreferenceItem.AsString().InitialValue : new BPenStyle(value, dash, 1).ToString();
    }
  }
		

}
