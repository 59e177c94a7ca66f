/*
 * Builds the order entry panel and turns its inputs into a TradeOrderItem for a new order, a close
 * of an existing position, or a change to a live order. InitContent is the entry point: it stores
 * the OrderFormParameter, sets the selected stock, fills the fields from any existing order or
 * position, and chooses one of two layouts. Button clicks, the mouse wheel and typed values all go
 * through shared helpers. These helpers keep the buy/sell, deal type, new/close, account and
 * volume fields consistent, and each raises OrderContentChanged. A snapshot of the stock is
 * fetched asynchronously and supplies the allowed price range and, for a fresh order, a starting
 * price. For multiple-position closes, a grid lets the user split the volume across position
 * elements, and it is kept in sync with the volume box in both directions. SendOrderUI and
 * ReserveOrderUI build the order, save the confirm and PIN preferences, and hand the order to the
 * order data provider.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Text;

using Brarevan;
using Brarevan.LocationOperation;

using Poderosa;
using Poderosa.Util;
using Poderosa.Commands;

using Velnonex.Common;
using Velnonex.Data;
using Velnonex.Values;
using Velnonex.Forms;

namespace Velnonex.Ordering {
	//注文入力画面の説明
	//あらゆるパネルの構成は以下の3つからなる
	//・ヘッダ(売買の種類を表現する領域)
	//	・(左上の項目名)
	//・現在のポジション/現在の注文
	//・買ボタン 売ボタン 新規ボタン 返済ボタン
	//・価格/数量
	// 	執行値段 -/+ 条件
	//	数量       -/+
	//	(追加の指値 - 数量の2セット目)
	//	(+ 追加の指値 - 数量の3セット目)
	//・その他条件

	//UI Hostには2種類あることに注意
	//一つは、注文専門(売買注文)の画面
	//もう一つは、チャートの一部としての入力欄

#region OrderControl
	public class OrderControl : UserControl {

		/// <summary>
		/// Supplies the stock and profile the panel works on; price steps, volume units, deal type
		/// availability and account choices all read from it each time rather than caching.
		/// </summary>
		public interface IOrderControlHost {
			Stock CurrentStockForOrder {get;}
			AbstractStockProfile CurrentStockProfile {get;}
		}

		/// <summary>
		/// Selects the label and the list of conditions for one price row; Empty hides the whole
		/// row and leaves its condition list empty.
		/// </summary>
		public enum SashineTagStyle {
			Empty, Normal, IFD, OCO1, OCO2
		}

		public delegate void StockChangedDelegate(AbstractStockProfile prof);

		/// <summary>
		/// Equals the grid index of the editable 注文 column; the grid handlers below address that
		/// column with the literal 3.
		/// </summary>
		private const int VOLUME_COLUMN = 3;

		//よく使う画数色他の一覧
		private OrderFormParameter _parameter;
		/// <summary>
		/// Last style passed to ApplyConditionalOrder; CreateTradeOrderItem reads it to decide
		/// whether a new/close choice is required and to force New for IFD-type orders.
		/// </summary>
		private ConditionalOrder _currentConditionalOrder;

		private IOrderControlHost _host;
		private Font _orderMainFont;
		private Font _UINumericFont;
		private Font _figureFont;
		/// <summary>
		/// Vertical shift added when numbers are drawn with _figureFont so they line up with the
		/// label text drawn in the main font; currently 0.
		/// </summary>
		private int _figureFontYOffset;
		private Brush _figureBrush;
		/// <summary>
		/// Red marks buying or long positions and dark blue marks selling or short ones in the
		/// painted position/order summary.
		/// </summary>
		private Brush _buyMarkBrush;
		private Brush _sellMarkBrush;
		private Color _backColor;
		private Color _foreColor;
		
		/// <summary>
		/// Extra height the host adds for the detail grid; InitContent sets it to 48 when the grid
		/// is shown and otherwise leaves it as it was.
		/// </summary>
		private int _additionalPanelHeight;

		public int AdditionalPanelHeight {get {return _additionalPanelHeight;}}

		/// <summary>
		/// Most recent snapshot handed to ReceiveStockSnapshot, stored even when the request did
		/// not return OK.
		/// </summary>
		private OrderDataStockSnapshot _stockSnapshot;

		//***** UIパーツ宣言 *****
		private Label _orderTypeLabel;
		private Label _baibaiLabel;
		/// <summary>
		/// These three ribbons behave as one radio group through OnDealTypeCheckedChanged and
		/// AdjustOrderType.
		/// </summary>
		private RibbonMenuButton _dealTypeGenbutsu;
		private RibbonMenuButton _dealTypeSeido;
		private RibbonMenuButton _dealTypeIppan;

		/// <summary>
		/// Buy/sell and new/close are each mutually exclusive pairs, kept that way by their click
		/// handlers.
		/// </summary>
		private RibbonMenuButton _buyButton;
		private RibbonMenuButton _sellButton;
		private RibbonMenuButton _newPositionButton;
		private RibbonMenuButton _closePositionButton;

		/// <summary>
		/// Painted by OnPaintCurrentPositionOrOrder; for multiple-position closes the detail grid
		/// is laid out inside it.
		/// </summary>
		private Control _currentPositionOrOrder; //"現在のポジション" or "取消できる数量"
		private DataGridView _positionDetailList;

		public bool IsGridVisible {get {return _positionDetailListVisible;}}
		/// <summary>
		/// Mirrors the grid visibility chosen in InitContent so that OnResize can pick the matching
		/// layout operator.
		/// </summary>
		private bool _positionDetailListVisible;

		public bool OmitConfirmDialogBox {get {return _omitConfirmDialogBox.Checked;}}

		//新規/返済グループ
		private Label _separator2;

		/// <summary>
		/// One price-entry row: label, price box, four step buttons and a condition combo. Three
		/// instances exist (main and two alternates). It reads the parent's colors and numeric font
		/// in its constructor, so it must be created after those fields are set.
		/// </summary>
		private class SashineTag {
			private OrderControl _parent;
			private SashineTagStyle _style;
			public Label label;
			public VolumeInputBox priceBox; //指値　or 逆指値
			public HoveringLabel dec10, dec, inc, inc10; //値段(指値 or 逆指値)
			public ComboBox conditionBox; //注文の条件

			/// <summary>
			/// Creates the row's controls and wires each input path (buttons, wheel, arrow keys,
			/// typed value) to ChangeSashine or the parent's recalculation, so that each path
			/// raises the parent's OrderContentChanged.
			/// </summary>
			public SashineTag(OrderControl parent) {
				_parent = parent;
				label = FormUtil.CreateLabel("");
				priceBox = new VolumeInputBox();
				// The image indexes are the same ones the volume step buttons use: 3 and 4 for the
				// ten-step pair, 5 and 6 for the single steps.
				dec10 = CreateSashineChangeLabel(3);
				dec = CreateSashineChangeLabel(5);
				inc = CreateSashineChangeLabel(6);
				inc10 = CreateSashineChangeLabel(4);
				conditionBox = FormUtil.CreateComboBox();
				conditionBox.SelectedIndexChanged += OnConditionChanged;
				priceBox.BackColor = parent._backColor;
				priceBox.ForeColor = parent._foreColor;
				priceBox.Style = VolumeInputBox.StyleT.FX2;
				priceBox.Font = _parent._UINumericFont;
				priceBox.MouseWheel += OnMouseWheelSashine;
				// Called by the box for a one-unit step request; it moves one tick instead of one
				// integer so the price stays on a valid tick.
				priceBox.UnitChangeHandler = delegate(bool increment) {
					ChangeSashine(increment, false);
					_parent.OrderContentChanged();
				};
				priceBox.TextAlign = HorizontalAlignment.Right;
				// A value typed by key changes the trade amount, so the amount text is recomputed
				// before listeners are told.
				priceBox.ValueChangeByKey = delegate(int newvalue) { _parent.AdjustTradeAmountLabel(); _parent.OrderContentChanged(); };
			}

			/// <summary>
			/// Rebuilds the condition combo from GetConditions and selects its first entry. That
			/// selection fires OnConditionChanged, which sets whether the price box is enabled:
			/// Normal starts on Nariyuki, while IFD/OCO start on Sashine. An Empty style leaves the
			/// combo empty with no selection.
			/// </summary>
			public void ApplyStyle(SashineTagStyle style) {
				_style = style;
				Visible = style != SashineTagStyle.Empty;
				label.Text = FormatLabel(style);
				OrderCondition[] conds = GetConditions(style);
				conditionBox.Items.Clear();
				foreach(OrderCondition cond in conds)
					conditionBox.Items.Add(EnumDescAttribute.For(typeof(OrderCondition)).GetDescription(cond));
				if(conditionBox.Items.Count > 0)
					conditionBox.SelectedIndex = 0;
			}

			/// <summary>
			/// Shows or hides every control in the row together; the getter reports the label's
			/// state, which the setter keeps equal to the rest.
			/// </summary>
			public bool Visible {
				get { return label.Visible; }
				set {
					label.Visible = value;
					conditionBox.Visible = value;
					priceBox.Visible = value;
					inc.Visible = value;
					dec.Visible = value;
					inc10.Visible = value;
					dec10.Visible = value;
				}
			}
			/// <summary>
			/// Maps the combo index back through the same array that filled it. It is only
			/// meaningful on a styled row with a selection; an Empty row has no entries and index
			/// -1.
			/// </summary>
			public OrderCondition CurrentOrderCondition {
				get { return GetConditions(_style)[conditionBox.SelectedIndex]; }
			}
			/// <summary>
			/// Only left clicks act; the sender decides the direction and whether one tick or ten
			/// ticks are applied.
			/// </summary>
			private void OnSashineChangeButtonClick(object sender, MouseEventArgs args) {
				if(args.Button != MouseButtons.Left)
					return;
				if(sender == dec10) ChangeSashine(false, true);
				else if(sender == dec) ChangeSashine(false, false);
				else if(sender == inc) ChangeSashine(true, false);
				else if(sender == inc10) ChangeSashine(true, true);
				_parent.OrderContentChanged();
			}
			/// <summary>
			/// A positive wheel delta raises the price by one tick, a negative one lowers it.
			/// </summary>
			private void OnMouseWheelSashine(object sender, MouseEventArgs args) {
				ChangeSashine(args.Delta > 0, false);
				_parent.OrderContentChanged();
			}

			//呼び値単位で値段を増減する。10倍指定の場合は呼び値10個分を増減する
			private void ChangeSashine(bool increment, bool ten_times) {
				// A disabled price box means the current condition takes no price, so step
				// requests are ignored.
				if(!priceBox.Enabled)
					return;
				int current = priceBox.GetTextAsInt();
				Stock stock = _parent.GetCurrentStock();
				if(ten_times) {
					// diff is the tick size at the current price, taken as the distance to the
					// next tick up. Ten of them are applied at once and the result is snapped to
					// the nearest valid tick, e.g. current 1000 with next tick 1001 gives diff 1
					// and 1010 (or 990 going down).
					int diff = MarketUtil.YobineIncrement(stock, current) - current;
					current = MarketUtil.AdjustNearestYobine(stock, current + diff * (increment ? 10 : -10));
				}
				else
					current = increment ? MarketUtil.YobineIncrement(stock, current) : MarketUtil.YobineDecrement(stock, current);

				// Results are clamped to 1..MaximumValue, so stepping down from the lowest tick
				// stays at 1.
				if(current < 1)
					current = 1;
				if(current > priceBox.MaximumValue)
					current = priceBox.MaximumValue;
				priceBox.SetTextByInt(current);
			}

			/// <summary>
			/// Enables the price box only for conditions that OrderingUtil.IsSashineRequired
			/// accepts; an empty list or no selection disables it.
			/// </summary>
			private void OnConditionChanged(object sender, EventArgs args) {
				OrderCondition[] conds = GetConditions(_style);
				if(conds.Length > 0 && conditionBox.SelectedIndex != -1)
					priceBox.Enabled = OrderingUtil.IsSashineRequired(conds[conditionBox.SelectedIndex]);
				else
					priceBox.Enabled = false;
			}

			/// <summary>
			/// Builds a step button from two bitmaps of the same column (rows 0 and 1) and routes
			/// its MouseDown to the shared click handler.
			/// </summary>
			private HoveringLabel CreateSashineChangeLabel(int image_index) {
				IconList l = VelnonexRoot.CommonIcons.ControlBoxes;
				HoveringLabel ret = new HoveringLabel(l.GetBitmap(0, image_index), l.GetBitmap(1, image_index));
				ret.MouseDown += OnSashineChangeButtonClick;
				return ret;
			}

			/// <summary>
			/// The &amp; marks the keyboard mnemonic for each label; Empty gives an empty label.
			/// </summary>
			private static string FormatLabel(SashineTagStyle style) {
				if(style == SashineTagStyle.Normal) return "執行(&P)";
				else if(style == SashineTagStyle.IFD) return "IFD決済(&I)";
				else if(style == SashineTagStyle.OCO1) return "条件&1";
				else if(style == SashineTagStyle.OCO2) return "条件&2";
				else return "";
			}

			/// <summary>
			/// The array order is the combo order. For Normal, index 0 is Nariyuki, and
			/// AdjustTradeAmountLabel and CreateTradeOrderItem rely on index 0 meaning a market
			/// order.
			/// </summary>
			private static OrderCondition[] GetConditions(SashineTagStyle style) {
				if(style == SashineTagStyle.Normal)
					return new OrderCondition[]{OrderCondition.Nariyuki, OrderCondition.Sashine, OrderCondition.Stop, OrderCondition.Streaming};
				else if(style == SashineTagStyle.IFD || style == SashineTagStyle.OCO1 || style == SashineTagStyle.OCO2)
					return new OrderCondition[]{OrderCondition.Sashine, OrderCondition.Stop};
				else
					return new OrderCondition[0];
			}
		}

		/// <summary>
		/// Volume row: the box plus four step buttons handled by OnVolumeChangeButtonClick and
		/// ChangeVolume.
		/// </summary>
		private Label _volumeLabel;
		private VolumeInputBox _volumeBox;
		private HoveringLabel _volumeDec10, _volumeDec, _volumeInc, _volumeInc10;
	
		//区切りグループ
		private Label _separator3;

		//価格難易度関連グループ
		private struct PriceInfoTexts {
			/// <summary>
			/// priceRangeText comes from the snapshot's limit prices and tradeAmountText from
			/// AdjustTradeAmountLabel; FormatPriceInfoText builds the tooltip from them.
			/// </summary>
			public string priceRangeText;
			public string tradeAmountText;
		}

		/// <summary>
		/// Hovering this icon shows the price information tooltip; hover is tracked by
		/// OnMouseMoveForPriceInfoIcon.
		/// </summary>
		private HoveringLabel _priceInfoIcon;
		private PriceInfoTexts _priceInfoTexts;

		//期日/PINコードグループ
		private Label _dateLabel;
		private Label _sikkoLabel;
		/// <summary>
		/// Index order here (なし, 寄付, 引け, 指成) is the order SikkoBoxIndexToOrderCondition and
		/// GetSikkoBoxSelectedIndexFromOrderCondition assume.
		/// </summary>
		private ComboBox _sikkoBox;
		private Label _kouzaLabel;
		/// <summary>
		/// Holds 特定 at index 0 and 一般 at index 1, or a single disabled "--" entry when there is no
		/// stock or it is a future or option.
		/// </summary>
		private ComboBox _kouzaBox;
		private ComboBox _dateBox;
		/// <summary>
		/// Its checked state is saved into preferences by SendOrderUI and ReserveOrderUI and also
		/// controls whether the PIN save box can be changed.
		/// </summary>
		private CheckBox _omitConfirmDialogBox;
		private Label _pinCodeLabel;
		private TextBox _pinCodeBox;
		private CheckBox _savePinCodeBox;

		//区切りグループ
		private Label _separator4;

		//***** 設定関係 *****
		private SashineTag _sashine;
		/// <summary>
		/// The alternate rows are only styled and shown for IFD, OCO and IFO; otherwise they are
		/// set to Empty.
		/// </summary>
		private SashineTag _altSashine1, _altSashine2;

		//***** 角の位置制御 *****
		
		private RectOp _regularMainRectOp, _gridMainRectOp;
		/// <summary>
		/// Filled by whichever main layout operator ran last, then used as the area for
		/// _positionOrDealTypeRectOp.
		/// </summary>
		private BRect _positionOrDealTypeRect;
		private RectOp _positionOrDealTypeRectOp;
		private BRect _priceAndVolumeRect;
		private RectOp _priceAndVolumeRectOp;

		/// <summary>
		/// Raised directly after each user edit, so the host must subscribe before the user can
		/// interact with the panel.
		/// </summary>
		public event VoidVoidDelegate OrderContentChanged;
		public event VoidVoidDelegate OmitOrderConfirmChanged;

		/// <summary>
		/// Creates all controls, then builds the layout operators. The order matters: colors and
		/// fonts are assigned before the SashineTag rows are created, because their constructors
		/// copy them.
		/// </summary>
		public OrderControl(IOrderControlHost host) {
			_host = host;
			_backColor = Color.Black;
			_foreColor = Color.White;
			this.BorderStyle = BorderStyle.None;

			IconList iconlist = VelnonexRoot.CommonIcons.SmallCommandButtons;
			// Fixed Japanese monospace fonts: 9 pt for labels and figures, 10.5 pt for the numeric
			// input boxes.
			_orderMainFont = new Font("ＭＳ ゴシック", 9);
			_UINumericFont = new Font("ＭＳ ゴシック", 10.5f);
			_figureFont = new Font("ＭＳ ゴシック", 9);
			// Near-black brush used for the numbers in the painted summary so they stand apart
			// slightly from the surrounding text.
			_figureBrush = new SolidBrush(Color.FromArgb(16, 0, 0));
			_figureFontYOffset = 0;
			_buyMarkBrush = new SolidBrush(Color.Red);
			_sellMarkBrush = new SolidBrush(Color.DarkBlue);

			_positionOrDealTypeRect = new BRect();
			_priceAndVolumeRect = new BRect();

			//***** ヘッダ関連初期化 *****
			_orderTypeLabel = FormUtil.CreateLabel("");
			_orderTypeLabel.TextAlign = ContentAlignment.TopLeft;

			_baibaiLabel = FormUtil.CreateLabel("売買");
			_baibaiLabel.TextAlign = ContentAlignment.TopLeft;

			// All three deal type ribbons share one handler, which chooses among them by sender.
			_dealTypeGenbutsu = CreateTextOnlyRibbon("現物", OnDealTypeCheckedChanged);
			_dealTypeSeido = CreateTextOnlyRibbon("制度", OnDealTypeCheckedChanged);
			_dealTypeIppan = CreateTextOnlyRibbon("無期限", OnDealTypeCheckedChanged);

			//***** ポジション関連初期化 *****
			_buyButton = CreateBuyOrSellButton("", 7);
			_sellButton = CreateBuyOrSellButton("", 8);
			_newPositionButton = CreateTextOnlyRibbon("新規", OnNewOrCloseCheckedChanged);
			_closePositionButton = CreateTextOnlyRibbon("決済", OnNewOrCloseCheckedChanged);
			
			//***** 「現在のポジション」関連初期化 *****
			_currentPositionOrOrder = FormUtil.CreateCustomPaintControl(OnPaintCurrentPositionOrOrder);
			_currentPositionOrOrder.Resize += OnResizeCurrentPositionOrOrder;
			_currentPositionOrOrder.Font = _orderMainFont;
			_positionDetailList = CreatePositionDetailListView();

			//***** 区切りグループ *****
			_separator2 = FormUtil.CreateSeparatorAsLabel();

			//***** 指値・数量関連 *****
			_sashine = new SashineTag(this);
			_altSashine1 = new SashineTag(this);
			_altSashine2 = new SashineTag(this);

			// MouseMove is hooked on both the panel and the icon, so that moving off the icon onto
			// the panel is seen as leaving it.
			_priceInfoIcon = new HoveringLabel(iconlist.GetBitmap(1), iconlist.GetBitmap(2));
			this.MouseMove += OnMouseMoveForPriceInfoIcon;
			this._priceInfoIcon.MouseMove += OnMouseMoveForPriceInfoIcon;

			_volumeLabel = CreateLabelVM("数量(&V)");
			_volumeBox = new VolumeInputBox();
			_volumeBox.Font = _UINumericFont;

			_volumeDec10 = CreateVolumeChangeLabel(3);
			_volumeDec = CreateVolumeChangeLabel(5);
			_volumeInc = CreateVolumeChangeLabel(6);
			_volumeInc10 = CreateVolumeChangeLabel(4);

			//***** 区切りグループ *****
			_separator3 = FormUtil.CreateSeparatorAsLabel();

			//***** 期限など その他条件グループ *****
			EventHandler ev = delegate(object sender, EventArgs args) { OrderContentChanged(); };
			_sikkoBox = CreateComboBox(new string[]{"なし", "寄付", "引け", "指成"});
			_sikkoBox.SelectedIndexChanged += ev;
			_sikkoLabel = CreateLabelVM("執行区分(&E)");

			_kouzaLabel = CreateLabelVM("口座(&Z)");
			_kouzaBox = CreateComboBox(new string[]{});
			_kouzaBox.SelectedIndexChanged += ev;
			_dateLabel = CreateLabelVM("期限(&D)");
			_dateBox = CreateComboBox(new string[]{"当日", "週末"});
			_dateBox.SelectedIndexChanged += ev;
			_omitConfirmDialogBox = new CheckBox();
			_omitConfirmDialogBox.Text = "確認画面省略(&R)";
			// Checking omit-confirm forces PIN saving on and locks that box; unchecking unlocks it
			// but leaves it checked. The host is told through OmitOrderConfirmChanged if it
			// subscribed.
			_omitConfirmDialogBox.CheckedChanged += delegate (object sender, EventArgs args) {
				_savePinCodeBox.Checked = true;
				_savePinCodeBox.Enabled = !_omitConfirmDialogBox.Checked;
				if(OmitOrderConfirmChanged != null)
					OmitOrderConfirmChanged();
			};

			_pinCodeLabel = CreateLabelVM("暗証(&N)");
			_pinCodeBox = new TextBox();
			// The PIN text is masked; its length is capped at the end of the constructor.
			_pinCodeBox.PasswordChar = '*';
			_savePinCodeBox = new CheckBox();
			_savePinCodeBox.Text = "取引暗証記憶(&S)";

			//***** 区切りグループ *****
			_separator4 = FormUtil.CreateSeparatorAsLabel();

			//***** UIパーツを追加 *****
			this.Controls.AddRange(new Control[]{
				_orderTypeLabel, _baibaiLabel,
				_buyButton, _sellButton, _newPositionButton, _closePositionButton, 
				_currentPositionOrOrder, _positionDetailList,
				_separator2,
				_volumeLabel, _volumeBox, _volumeInc10,_volumeInc,_volumeDec,_volumeDec10, 
				_sashine.label, _sashine.priceBox, _sashine.inc10, _sashine.inc, _sashine.dec, _sashine.dec10, _sashine.conditionBox,
				_altSashine1.label, _altSashine1.priceBox, _altSashine1.inc10, _altSashine1.inc, _altSashine1.dec, _altSashine1.dec10, _altSashine1.conditionBox,
				_altSashine2.label, _altSashine2.priceBox, _altSashine2.inc10, _altSashine2.inc, _altSashine2.dec, _altSashine2.dec10, _altSashine2.conditionBox,
				_separator3,
				_dateLabel, _dateBox, _omitConfirmDialogBox,
				_pinCodeLabel, _pinCodeBox, _savePinCodeBox
			});

			//***** 配置の制御 *****

			//大きさ定数
			int BASE_PANEL_HEIGHT = 24;
			// Sizes in pixels for rows, labels, fields and buttons used by the layout builders
			// below.
			int LABEL_HEIGHT_PLUS = 19;
			int CONTROL_HEIGHT = 30;
			int LEFTTOP_CORNER_MARGIN = 8;
			int LEFTTOP_CORNER_OFFSET_X = 4;
			int LABEL_WIDTH = 64;
			int LABEL_TEXT_WIDTH = LABEL_WIDTH - 4;
			int TEXTFIELD_WIDTH = 80;
			int CHANGE_BUTTON_HEIGHT = 20;
			int BUYSELL_BUTTON_WIDTH = 52;
			int BUYSELL_BUTTON_HEIGHT = 48;
			int CONDITION_BOX_WIDTH = 96;

			// Fixed band heights: an 8 px separator shrunk 3 px on each edge, a 56 px header and a
			// 208 px price/volume area.
			const int VERTICAL_SEPARATOR_HEIGHT = 8;
			const int SEPARATOR_SHRINK = 3;
			const int HEADER_HEIGHT = 56;
			const int PRICE_AND_VOLUME_HEIGHT = 208;

			//個別の見栄えを調整するための補正
			_sashine.priceBox.Height = CONTROL_HEIGHT - 4;
			_volumeBox.Height = CONTROL_HEIGHT - 4;

			// Stacks the price/volume area top to bottom: separator, volume row, main price row,
			// two alternate price rows, separator, date row, PIN row and bottom separator. These
			// bands total 8+28+24+24+24+8+24+24+8 = 172 px, which fits in the 208 px area. Each
			// Split carves a band off the remaining area, and CloseBranch returns to what is left.
			_priceAndVolumeRectOp = new RectangleOperatorBuilder(0)
									.SplitTop(VERTICAL_SEPARATOR_HEIGHT).Shrink(SEPARATOR_SHRINK) //最上部の区切り線の大きさと位置
										.ProbeControl(_separator2)
									.CloseBranch()
									.SplitTop(BASE_PANEL_HEIGHT + 4)

										//数量のグループ
										.SplitFixed(SplitDir.Left, LABEL_WIDTH + CONDITION_BOX_WIDTH)
											.PlaceControl(ContentAlignment.MiddleLeft, _volumeLabel, LABEL_TEXT_WIDTH, BASE_PANEL_HEIGHT)
										.CloseBranch()
										.PlaceControl(ContentAlignment.TopLeft, _volumeBox, TEXTFIELD_WIDTH, BASE_PANEL_HEIGHT)
										.VCenter(CHANGE_BUTTON_HEIGHT)
										.RightControlMM(_volumeInc10, 2)
										.RightControl(_volumeInc)
										.RightControl(_volumeDec)
										.RightControl(_volumeDec10)
									.CloseBranch()
						
									//通常のグループ
									.SplitTop(BASE_PANEL_HEIGHT)
										.SplitFixed(SplitDir.Left, LABEL_WIDTH)
											.PlaceControl(ContentAlignment.MiddleLeft, _sashine.label, LABEL_TEXT_WIDTH, BASE_PANEL_HEIGHT)
										.CloseBranch()
										.PlaceControl(ContentAlignment.TopLeft, _sashine.conditionBox, CONDITION_BOX_WIDTH, BASE_PANEL_HEIGHT)
										.RightControl(_sashine.priceBox, TEXTFIELD_WIDTH, BASE_PANEL_HEIGHT)
										.VCenter(CHANGE_BUTTON_HEIGHT)
											.RightControlMM(_sashine.inc10, 2)
											.RightControl(_sashine.inc)
											.RightControl(_sashine.dec)
											.RightControl(_sashine.dec10)
									.CloseBranch()

									//IFDの場合(期限以降の表示だと画面がかえってわかりにくいため、全てのスタイルで同じように注文時条件を表示させる)
									.SplitTop(BASE_PANEL_HEIGHT)
										.SplitFixed(SplitDir.Left, LABEL_WIDTH)
											.PlaceControl(ContentAlignment.MiddleLeft, _altSashine1.label, LABEL_TEXT_WIDTH, BASE_PANEL_HEIGHT)
										.CloseBranch()
										.PlaceControl(ContentAlignment.TopLeft, _altSashine1.conditionBox, CONDITION_BOX_WIDTH, BASE_PANEL_HEIGHT)
										.RightControl(_altSashine1.priceBox, TEXTFIELD_WIDTH, BASE_PANEL_HEIGHT)
										.VCenter(CHANGE_BUTTON_HEIGHT)
											.RightControlMM(_altSashine1.inc10, 2)
											.RightControl(_altSashine1.inc)
											.RightControl(_altSashine1.dec)
											.RightControl(_altSashine1.dec10)
									.CloseBranch()

									//OCO/IFOの場合(期限以降の表示だと画面がかえってわかりにくいため、全てのスタイルで同じように注文時条件を表示させる)
									.SplitTop(BASE_PANEL_HEIGHT)
										.SplitFixed(SplitDir.Left, LABEL_WIDTH)
											.PlaceControl(ContentAlignment.MiddleLeft, _altSashine2.label, LABEL_TEXT_WIDTH, BASE_PANEL_HEIGHT)
										.CloseBranch()
										.PlaceControl(ContentAlignment.TopLeft, _altSashine2.conditionBox, CONDITION_BOX_WIDTH, BASE_PANEL_HEIGHT)
										.RightControl(_altSashine2.priceBox, TEXTFIELD_WIDTH, BASE_PANEL_HEIGHT)
										.VCenter(CHANGE_BUTTON_HEIGHT)
											.RightControlMM(_altSashine2.inc10, 2)
											.RightControl(_altSashine2.inc)
											.RightControl(_altSashine2.dec)
											.RightControl(_altSashine2.dec10)
									.CloseBranch()
								.SplitFixed(SplitDir.Top, VERTICAL_SEPARATOR_HEIGHT).Shrink(SEPARATOR_SHRINK) //区切り線
									.ProbeControl(_separator3)
								.CloseBranch()
									
								//日付選択
								.SplitFixed(SplitDir.Top, BASE_PANEL_HEIGHT)
									.SplitRatio(SplitDir.Left, 0.6f, 64)
										.SplitFixed(SplitDir.Left, LABEL_WIDTH)
										.CornerOffset(RectCorner.TopLeft, LEFTTOP_CORNER_OFFSET_X, 0, LABEL_TEXT_WIDTH, LABEL_HEIGHT_PLUS)
											.ProbeControl(_dateLabel)
										.CloseBranch()
										.PlaceControl(ContentAlignment.TopLeft, _dateBox, TEXTFIELD_WIDTH, BASE_PANEL_HEIGHT)
									.CloseBranch()
									.ProbeControl(_omitConfirmDialogBox) //長すぎて左二つに乗っからないので、一番したの行に
								.CloseBranch()

								//暗証番号
								.SplitFixed(SplitDir.Top, BASE_PANEL_HEIGHT)
									.SplitRatio(SplitDir.Left, 0.6f, 64)
										.SplitFixed(SplitDir.Left, LABEL_WIDTH)
										.CornerOffset(RectCorner.TopLeft, LEFTTOP_CORNER_OFFSET_X, 0, LABEL_TEXT_WIDTH, LABEL_HEIGHT_PLUS)
											.ProbeControl(_pinCodeLabel)
										.CloseBranch()
										.PlaceControl(ContentAlignment.TopLeft, _pinCodeBox, TEXTFIELD_WIDTH, BASE_PANEL_HEIGHT)
									.CloseBranch()
									.ProbeControl(_savePinCodeBox) //長すぎて左二つに乗っからないので、一番したの行に
								.CloseBranch()
								.SplitFixed(SplitDir.Top, VERTICAL_SEPARATOR_HEIGHT).Shrink(SEPARATOR_SHRINK) //一番下部の区切り線
									.ProbeControl(_separator4)
								.CloseBranch()
								
							.Finish();

			// Header layout: a 64 px label column with the type label at the top and 売買 28 px
			// lower, then the position summary and the 52x48 buy/sell buttons with new/close
			// stacked to their right. The summary and the buttons are laid out over the same
			// region; InitContent makes only one set visible.
			_positionOrDealTypeRectOp = new RectangleOperatorBuilder(0)				
								.SplitFixed(SplitDir.Left, LABEL_WIDTH)
									//ラベル
									.CornerOffset(RectCorner.TopLeft, LEFTTOP_CORNER_OFFSET_X, 0, LABEL_TEXT_WIDTH, BASE_PANEL_HEIGHT)
										.ProbeControl(_orderTypeLabel)
									.CornerOffset(RectCorner.TopLeft, 0, 28, LABEL_TEXT_WIDTH, BASE_PANEL_HEIGHT) //売買
										.ProbeControl(_baibaiLabel)
									.CloseBranch()
				
								.Tee()
									//ポジショングループ
									.ProbeControl(_currentPositionOrOrder)
								.CloseBranch()

								//売買ボタン
								.PlaceControl(ContentAlignment.TopLeft, _buyButton, BUYSELL_BUTTON_WIDTH, BUYSELL_BUTTON_HEIGHT)
								.RightControlMM(_sellButton, 2, BUYSELL_BUTTON_WIDTH, BUYSELL_BUTTON_HEIGHT)
								
								//新規/返済ボタン
								.CornerOffset(RectCorner.TopRight, LEFTTOP_CORNER_MARGIN, 0, BUYSELL_BUTTON_WIDTH, BASE_PANEL_HEIGHT) //新規
									.ProbeControl(_newPositionButton)
								.CornerOffset(RectCorner.BottomLeft, 0, BUYSELL_BUTTON_HEIGHT - BASE_PANEL_HEIGHT * 2, BUYSELL_BUTTON_WIDTH, BASE_PANEL_HEIGHT)
									.ProbeControl(_closePositionButton)
							.Finish();

			// Layout without the grid: the header band is 56 px at the top and the price/volume
			// band is 208 px directly under it.
			RectangleOperatorBuilder ro = new RectangleOperatorBuilder();
			ro.SplitFixed(SplitDir.Top, HEADER_HEIGHT)
				.ProbeBRect(_positionOrDealTypeRect)
			.CloseBranch();
			ro.SplitFixed(SplitDir.Top, PRICE_AND_VOLUME_HEIGHT)
				.ProbeBRect(_priceAndVolumeRect)
			.CloseBranch();
			_regularMainRectOp = ro.Finish();

			// Layout with the grid: the price/volume band is pinned 208 px from the bottom and
			// everything above it goes to the position area, giving the grid the rest of the
			// height.
			ro = new RectangleOperatorBuilder();
			ro.SplitFixed(SplitDir.Bottom, PRICE_AND_VOLUME_HEIGHT)
				.ProbeBRect(_priceAndVolumeRect)
				.CloseBranch();
			ro.ProbeBRect(_positionOrDealTypeRect);
			_gridMainRectOp = ro.Finish();

			// The second assignment wins, so the panel uses the system control color while the
			// input boxes keep the black and white scheme set below.
			BackColor = _backColor;
			this.BackColor = SystemColors.Control;

			_volumeBox.BackColor = _backColor;
			_volumeBox.ForeColor = _foreColor;
			_volumeBox.MouseWheel += OnMouseWheelVolume;
			// One-step requests from the volume box move by one trading unit through ChangeVolume.
			_volumeBox.UnitChangeHandler = delegate(bool increment) {
				ChangeVolume(increment, false);
				OrderContentChanged();
			};
			// A typed volume is also spread into the detail grid so the grid total keeps matching
			// the box.
			_volumeBox.ValueChangeByKey = delegate(int newvalue) { AdjustTradeAmountLabel(); AdjustVolumeInGrid(newvalue); OrderContentChanged();  };

			_pinCodeBox.BackColor = _backColor;
			_pinCodeBox.ForeColor = _foreColor;
			// The PIN length is capped by the runtime option shared with other password entries.
			_pinCodeBox.MaxLength = BRuntimeOpts.MAX_PASSWORD_LENGTH;
		}

		/// <summary>
		/// Label factories that copy this control's font and colors at creation time; later changes
		/// to the control are not carried over.
		/// </summary>
		private Label CreateLabelVT(string text) {
			Label ret = FormUtil.CreateLabelVT(text);
			ret.Font = this.Font;
			ret.ForeColor = this.ForeColor;
			ret.BackColor = this.BackColor;
			return ret;
		}
		private Label CreateLabelVM(string text) {
			Label ret = FormUtil.CreateLabel(text);
			ret.Font = this.Font;
			ret.ForeColor = this.ForeColor;
			ret.BackColor = this.BackColor;
			return ret;
		}

		/// <summary>
		/// The tooltip is created lazily on the first hover, so it is disposed only if it exists.
		/// </summary>
		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
			if(disposing) {
				if(_priceInfoToolTip != null)
					_priceInfoToolTip.Dispose();
			}
		}

		/// <summary>
		/// Buy and sell buttons use large ordering icons with text below the image; the text itself
		/// is set later by AdjustBuySellButtonText.
		/// </summary>
		private RibbonMenuButton CreateBuyOrSellButton(string text, int image_index) {
			RibbonMenuButton ret = FormUtil.CreateRibbonMenuButton(text, LargeBitmap(image_index), OnBuyOrSellButtonClick);
			ret.Checked = false;
			ret.TextAlign = ContentAlignment.BottomCenter;
			return ret;
		}
		/// <summary>
		/// Text-only ribbons start unchecked; callers attach the handler that keeps their group
		/// exclusive.
		/// </summary>
		private RibbonMenuButton CreateTextOnlyRibbon(string text, MouseEventHandler click) {
			RibbonMenuButton ret = FormUtil.CreateRibbonMenuButton(text, null, click);
			ret.Checked = false;
			ret.TextAlign = ContentAlignment.MiddleCenter;
			return ret;
		}
		private HoveringLabel CreateVolumeChangeLabel(int image_index) {
			IconList l = VelnonexRoot.CommonIcons.ControlBoxes;
			HoveringLabel ret = new HoveringLabel(l.GetBitmap(0, image_index), l.GetBitmap(1, image_index));
			ret.MouseDown += OnVolumeChangeButtonClick;
			return ret;
		}
		/// <summary>
		/// Combos get the dark input color scheme.
		/// </summary>
		private ComboBox CreateComboBox(params string[] items) {
			ComboBox ret = FormUtil.CreateComboBox(items);
			ret.BackColor = _backColor;
			ret.ForeColor = _foreColor;
			return ret;
		}
		/// <summary>
		/// Buttons made here start disabled until the caller enables them.
		/// </summary>
		private Button CreateTextCommandButton(string text, EventHandler click) {
			Button b = new Button();
			b.Text = text;
			b.FlatStyle = FlatStyle.System;
			b.Click += click;
			b.Enabled = false;
			return b;
		}

		/// <summary>
		/// Single-letter shortcuts (P, V, Q, M, Shift+M, B, S, N, C) move focus or press the
		/// matching button, but only if that control is enabled and the PIN box is not focused, so
		/// typing a PIN never triggers them.
		/// </summary>
		protected override bool ProcessDialogKey(Keys k) {
			if(!_pinCodeBox.Focused) {
				if(k == Keys.P && _sashine.priceBox.Enabled) _sashine.priceBox.Focus();
				else if(k == Keys.V && _volumeBox.Enabled) _volumeBox.Focus();
				else if(k == Keys.Q && _dealTypeGenbutsu.Enabled) OnDealTypeCheckedChanged(_dealTypeGenbutsu, null);
				else if(k == Keys.M && _dealTypeSeido.Enabled) OnDealTypeCheckedChanged(_dealTypeSeido, null);
				else if(k == (Keys.M | Keys.Shift) && _dealTypeIppan.Enabled) OnDealTypeCheckedChanged(_dealTypeIppan, null);
				else if(k == Keys.B && _buyButton.Enabled) OnBuyOrSellButtonClick(_buyButton, null);
				else if(k == Keys.S && _sellButton.Enabled) OnBuyOrSellButtonClick(_sellButton, null);
				else if(k == Keys.N && _newPositionButton.Enabled) OnNewOrCloseCheckedChanged(_newPositionButton, null);
				else if(k == Keys.C && _closePositionButton.Enabled) OnNewOrCloseCheckedChanged(_closePositionButton, null);
			}
			//DataGridViewが持つショートカット(エスケープ及びリターン)を優先する
			if(k == Keys.Escape && _positionDetailList.Focused) return true;
			// Escape while the grid has focus and Return while a cell is being edited are consumed
			// here so the grid keeps its own handling.
			if(k == Keys.Return && _positionDetailList.EditingControl != null) return true;
			return base.ProcessDialogKey(k);
		}
		/// <summary>
		/// Fills the panel for one order form parameter and picks the layout. Any exception is
		/// reported and turned into CommandResult.Failed, leaving the fields partly filled.
		/// </summary>
		public CommandResult InitContent(OrderFormParameter info) {
			bool updown = false;
			try {
				_parameter = info;
				IOrderItemFormatter fo = VelnonexRoot.OrderDataProvider.OrderItemFormatter;

				AbstractStockProfile prof = info.StockProfile;
				// SetCurrentStock resets the volume and starts the snapshot request; the branches
				// below then overwrite the volume with the right value for the category.
				SetCurrentStock(prof == null ? null : prof.Primary);
		
				// The saved PIN is prefilled only when auto-PIN is on and the PIN has already been
				// verified.
				_pinCodeBox.Text = VelnonexRoot.FixedPreferences.AutoPinCode && VelnonexRoot.FixedPreferences.PinCodeVerified ? VelnonexRoot.FixedPreferences.SavedPinCode : "";
				_savePinCodeBox.Checked = VelnonexRoot.FixedPreferences.AutoPinCode;
				_omitConfirmDialogBox.Checked = !VelnonexRoot.FixedPreferences.Ordering.ShowOrderConfirmDialog;

				// New-order branch: no summary or grid, and the deal type, buy/sell and new/close
				// choices come from an existing order if one is being edited.
				if(_parameter.OrderCategory == OrderFormParameter.Category.NewPosition) 
				{
					TradeOrderItem oinfo = _parameter.CurrentOrder;
					bool newmode = oinfo == null;
					bool have_credit_account = VelnonexRoot.OrderDataProvider.AccountInfo.CreditAccountEnabled;

					_currentPositionOrOrder.Visible = false;
					_positionDetailList.Visible = false;
					
					_baibaiLabel.Visible = true;
					if(!newmode) {
						// Derivative orders also show as the 現物 ribbon, which AdjustOrderType
						// relabels as 通常 for futures and options.
						_dealTypeGenbutsu.Checked = oinfo.DealType == OrderDealType.Genbutsu || oinfo.DealType == OrderDealType.Derivatives;
						_dealTypeSeido.Checked = oinfo.DealType == OrderDealType.CreditSeido;
						_dealTypeIppan.Checked = oinfo.DealType == OrderDealType.CreditIppan;
						_buyButton.Checked = oinfo.IsBuying;
						_sellButton.Checked = !oinfo.IsBuying;
						// A cash (Genbutsu) order has no new/close choice, so both buttons are
						// disabled and left unchecked.
						_newPositionButton.Enabled = !(oinfo.DealType == OrderDealType.Genbutsu);
						_closePositionButton.Enabled = !(oinfo.DealType == OrderDealType.Genbutsu);
						_newPositionButton.Checked = oinfo.DealType != OrderDealType.Genbutsu && oinfo.NewOrClose == OrderNewClose.New;
						_closePositionButton.Checked = oinfo.DealType != OrderDealType.Genbutsu && oinfo.NewOrClose == OrderNewClose.Close;
					}
					// ApplyConditionalOrder reads _parameter, so it can only run after _parameter
					// is assigned above.
					ApplyConditionalOrder(ConditionalOrder.None);
					// A fresh order starts from GetInitialSashinePrice (or 0 with no stock); an
					// existing order shows its stored price through AdjustPriceI.
					_sashine.priceBox.SetTextByInt(
						newmode 
						? prof == null ? 0 : GetInitialSashinePrice(info)
						: oinfo.AdjustPriceI(oinfo.Sashine));

					_sashine.conditionBox.Enabled = true;
					_volumeBox.Enabled = true;
					_volumeBox.SetTextByInt(newmode ? (prof == null ? 0 : prof.Primary.VolumeUnit) : oinfo.Volume);
					// The 100,000,000 cap limits the wheel, the step buttons and typed values
					// alike.
					_volumeBox.MaximumValue = 100000000;
					// A volume unit of 100 gives 2 fixed zero digits, 1000 gives 3; with no stock
					// it is 0.
					_volumeBox.ZeroFixedDigits = prof == null ? 0 : GetZeroDigitsCountFromVolumeUnit(prof.Primary.VolumeUnit);

					_sikkoBox.Enabled = true;
					_sikkoBox.SelectedIndex = newmode ? 0 : GetSikkoBoxSelectedIndexFromOrderCondition(oinfo.Condition);
					AdjustKouzaBox(true);

					_dateBox.SelectedIndex = newmode ? 0 : oinfo.LimitDate == OrderLimitDate.Today ? 0 : 1;
					_dateBox.Enabled = true;
				}
				else {
					// Close and change branch: buy/sell and deal type controls are hidden and the
					// summary is shown.
					bool changemode = _parameter.OrderCategory == OrderFormParameter.Category.Change;
					bool nonchangemode = !changemode;

					TradeOrderItem oinfo = _parameter.CurrentOrder;
					TradePositionItem pinfo = _parameter.CurrentPosition;

					_currentPositionOrOrder.Visible = true;
					// Only a multiple-position close shows the detail grid; updown also selects
					// the grid layout and the extra panel height.
					if(_parameter.CloseType == OrderFormParameter.ClosePositionType.MultiplePosition) {
						updown = true;
						InitPositionDetailListContent(oinfo);
					}

					_orderTypeLabel.Text = nonchangemode ? "ポジション" : "注文";
					_baibaiLabel.Visible = false;
					_dealTypeGenbutsu.Visible = _dealTypeSeido.Visible = _dealTypeIppan.Visible = _buyButton.Visible = _sellButton.Visible = _newPositionButton.Visible = _closePositionButton.Visible = false;

					_volumeBox.Enabled = !changemode;
					// In change mode the volume box is locked and capped at the order's own
					// volume; for a close it is capped at the parameter's maximum. With no
					// existing order the box starts at that maximum.
					int volume_maximum = changemode ? oinfo.Volume : _parameter.MaximumVolume;
					_volumeBox.MaximumValue = volume_maximum;
					int volume = oinfo == null ? volume_maximum : oinfo.Volume;
					_volumeBox.SetTextByInt(volume);
					_volumeBox.ZeroFixedDigits = GetZeroDigitsCountFromVolumeUnit(prof.Primary.VolumeUnit);
					// Execution type and date can be edited only for closes; a change keeps the
					// order's values.
					_sikkoBox.Enabled = nonchangemode;
					_sikkoBox.SelectedIndex = oinfo == null ? 0 : GetSikkoBoxSelectedIndexFromOrderCondition(oinfo.Condition);
					ApplyConditionalOrder(ConditionalOrder.None);
					_dateBox.Enabled = nonchangemode;
					_dateBox.SelectedIndex = oinfo == null ? 0 : oinfo.LimitDate == OrderLimitDate.Today ? 0 : 1;
					AdjustKouzaBox(true);
				}

				// The grid flag is set before ResizeOrderPanel so the layout and OnResize agree on
				// which operator to use.
				_positionDetailList.Visible = _positionDetailListVisible = updown;
				ResizeOrderPanel(updown);

				if(updown) { //下ボタン分のサイズ補正はここでまとめて行う
					//下ボタン分の補正
					_additionalPanelHeight = 48;
				}
				return CommandResult.Succeeded;
			}
			catch(Exception ex) {
				RuntimeUtil.ReportException(ex);
				return CommandResult.Failed;
			}
		}

		/// <summary>
		/// Always asks the host, so a stock change in the host is picked up without notifying this
		/// control.
		/// </summary>
		private Stock GetCurrentStock() {
			return _host.CurrentStockForOrder;
		}

		//************* 条件注文(sendspecial)のstyle切り替え *************
		public void ApplyConditionalOrder(ConditionalOrder co) {
			// New/close buttons may be shown only on a new order; for close and change they stay
			// hidden whatever the style.
			bool ordering = _parameter.OrderCategory == OrderFormParameter.Category.NewPosition;
			_currentConditionalOrder = co;
			switch(co) {
				case ConditionalOrder.None:
					_newPositionButton.Visible = ordering;
					_closePositionButton.Visible = ordering;
					_sashine.ApplyStyle(SashineTagStyle.Normal);
					_altSashine1.ApplyStyle(SashineTagStyle.Empty);
					_altSashine2.ApplyStyle(SashineTagStyle.Empty);
					break;
				// IFD hides new/close, because CreateTradeOrderItem always makes IFD-type orders
				// New. The settlement row starts at the main row's price.
				case ConditionalOrder.IFD:
					_newPositionButton.Visible = false;
					_closePositionButton.Visible = false;
					_sashine.ApplyStyle(SashineTagStyle.Normal);
					_altSashine1.ApplyStyle(SashineTagStyle.IFD);
					_altSashine1.priceBox.SetTextByInt(_sashine.priceBox.GetTextAsInt());
					_altSashine2.ApplyStyle(SashineTagStyle.Empty);
					break;
				// OCO styles the main row as condition 1 and the first alternate as condition 2,
				// starting from the same price.
				case ConditionalOrder.OCO:
					_newPositionButton.Visible = ordering;
					_closePositionButton.Visible = ordering;
					_sashine.ApplyStyle(SashineTagStyle.OCO1);
					_altSashine1.ApplyStyle(SashineTagStyle.OCO2);
					_altSashine1.priceBox.SetTextByInt(_sashine.priceBox.GetTextAsInt());
					_altSashine2.ApplyStyle(SashineTagStyle.Empty);
					break;
				// IFO keeps a normal entry row and adds two OCO settlement rows, both seeded with
				// the entry price.
				case ConditionalOrder.IFO:
					_newPositionButton.Visible = false;
					_closePositionButton.Visible = false;
					_sashine.ApplyStyle(SashineTagStyle.Normal);
					_altSashine1.ApplyStyle(SashineTagStyle.OCO1);
					_altSashine1.priceBox.SetTextByInt(_sashine.priceBox.GetTextAsInt());
					_altSashine2.ApplyStyle(SashineTagStyle.OCO2);
					_altSashine2.priceBox.SetTextByInt(_sashine.priceBox.GetTextAsInt());
					break;
			}
		}
		//************* 銘柄選択 *************

		public void SetCurrentStockExternal(Stock stock) {
			// Lets the host push a new stock into the panel through the same path InitContent
			// uses.
			SetCurrentStock(stock);
		}
		private void SetCurrentStock(Stock stock) {
			IOrderItemFormatter fo = VelnonexRoot.OrderDataProvider.OrderItemFormatter;

			// Each stock change resets the volume to one trading unit of the new stock, or 0 with
			// none.
			_volumeBox.SetTextByInt(stock == null ? 0 : stock.VolumeUnit);
			_volumeBox.MaximumValue = 100000000;
			_volumeBox.ZeroFixedDigits = stock == null ? 0 : GetZeroDigitsCountFromVolumeUnit(stock.VolumeUnit);

			// The deal type ribbons are hidden for close and change, so the deal type is only
			// adjusted on a new-order panel.
			if(_dealTypeGenbutsu.Visible) //ordering window
				AdjustOrderType();

			if(stock != null) {
				_priceInfoTexts.priceRangeText = "";
				// The old range is cleared first so a previous stock's limits are not shown while
				// the request is pending; the answer arrives in ReceiveStockSnapshot.
				VelnonexRoot.OrderDataProvider.GetStockSnapshot(stock.Profile, ReceiveStockSnapshot);
			}
			else {
				_priceInfoTexts.priceRangeText = "";
			}
			AdjustTradeAmountLabel();
		}

		/// <summary>
		/// Maps an order condition to an execution combo index: plain limit or market orders give 0
		/// (なし), 指成 gives 3, close-of-day conditions give 2, and any other condition gives 1 (寄付).
		/// </summary>
		private int GetSikkoBoxSelectedIndexFromOrderCondition(OrderCondition cond) {
			switch(cond) {
				case OrderCondition.Sashine :
				case OrderCondition.Nariyuki :
					return 0;
				case OrderCondition.Sashinari :
					return 3;
				case OrderCondition.Hikenari :
				case OrderCondition.Hikesashi:
					return 2;
			}
			return 1;
		}
		/// <summary>
		/// Inverse of the mapping above; the nariyuki flag chooses between the market and limit
		/// variant for indexes 0–2, and index 3 is always Sashinari.
		/// </summary>
		private OrderCondition SikkoBoxIndexToOrderCondition(int index, bool nariyuki) {
			if(index == 0)
				return nariyuki ? OrderCondition.Nariyuki : OrderCondition.Sashine;
			else if(index == 1)
				return nariyuki ? OrderCondition.Yorinari : OrderCondition.Yorisashi;
			else if(index == 2)
				return nariyuki ? OrderCondition.Hikenari : OrderCondition.Hikesashi;
			else
				return OrderCondition.Sashinari;
		}

		//************* 執行関係のイベントハンドラ *************

		//ユーザがボタンをクリックしたときの処理
		private void OnBuyOrSellButtonClick(object sender, MouseEventArgs args) {
			// Clicking the already selected button does nothing, so the buy/sell choice cannot be
			// cleared by a click.
			RibbonMenuButton b = (RibbonMenuButton)sender;
			if(b.Checked) {
				return;
			}
			_buyButton.Checked = (System.Object)b == (System.Object)_buyButton;
			_sellButton.Checked = (System.Object)b == (System.Object)_sellButton;
			OrderContentChanged();
		}

		//ユーザが取引種のチェックボックスをクリックしたときの処理
		private void OnDealTypeCheckedChanged(object sender, MouseEventArgs args) {
			// Exactly one deal type ends up checked: the one that was clicked.
			_dealTypeGenbutsu.Checked = (System.Object)sender == (System.Object)_dealTypeGenbutsu;
			_dealTypeSeido.Checked = (System.Object)sender == (System.Object)_dealTypeSeido;
			_dealTypeIppan.Checked = (System.Object)sender == (System.Object)_dealTypeIppan;

			Stock stock = GetCurrentStock();
			// Cash trading of a non-derivative has no new/close, so both are disabled and cleared;
			// in other cases they are enabled and New is chosen if neither was set.
			if(!(stock != null && stock.Profile.IsDerivative) && _dealTypeGenbutsu.Checked) {
				_newPositionButton.Enabled = false;
				_closePositionButton.Enabled = false;
				_newPositionButton.Checked = false;
				_closePositionButton.Checked = false;
			}
			else {
				_newPositionButton.Enabled = true;
				_closePositionButton.Enabled = true;
				if(!_newPositionButton.Checked && !_closePositionButton.Checked)
					_newPositionButton.Checked = true;
			}
			AdjustBuySellButtonText();
			OrderContentChanged();
		}

		private void OnNewOrCloseCheckedChanged(object sender, MouseEventArgs args) {
			_newPositionButton.Checked = (System.Object)sender == (System.Object)_newPositionButton;
			_closePositionButton.Checked = (System.Object)sender == (System.Object)_closePositionButton;
			AdjustBuySellButtonText();
			OrderContentChanged();
		}
		/// <summary>
		/// Sets the deal type ribbons for the current stock. Futures and options get a single 通常
		/// choice. Stocks get 現物 plus the two credit types, which are available only with a credit
		/// account and matching stock flags.
		/// </summary>
		private void AdjustOrderType() {
			bool have_credit_account = VelnonexRoot.OrderDataProvider.AccountInfo.CreditAccountEnabled;
			AbstractStockProfile prof = _host.CurrentStockProfile;
			Stock stock = _host.CurrentStockForOrder;
			if(prof != null && OrderingUtil.IsFutureOrOption(prof.Flags)) {
				_orderTypeLabel.Text = "注文タイプ";
				_dealTypeGenbutsu.Text = "通常";
				_dealTypeSeido.Visible = _dealTypeIppan.Visible = false;
				_dealTypeGenbutsu.Checked = true;
				_dealTypeSeido.Checked = _dealTypeIppan.Checked = false;
				_newPositionButton.Enabled = _closePositionButton.Enabled = true;
			}
			else {
				_orderTypeLabel.Text = "取引";
				_dealTypeGenbutsu.Text = "現物";
				_dealTypeSeido.Visible = _dealTypeIppan.Visible = true;
				// With a credit account and no stock yet, both credit types stay enabled; with a
				// stock, 制度 needs the Taisyaku or Seido flag and 無期限 needs the Ippan flag.
				_dealTypeSeido.Enabled = have_credit_account && (stock == null || 0 != (stock.StockFlags & (StockFlags.Taisyaku | StockFlags.Seido)));
				_dealTypeIppan.Enabled = have_credit_account && (stock == null || 0 != (stock.StockFlags & StockFlags.Ippan));
				// A credit type that has just become unavailable is unchecked and the choice falls
				// back to 現物.
				if(!_dealTypeSeido.Enabled && _dealTypeSeido.Checked) {
					_dealTypeSeido.Checked = false;
					_dealTypeGenbutsu.Checked = true;
				}
				if(!_dealTypeIppan.Enabled && _dealTypeIppan.Checked) {
					_dealTypeIppan.Checked = false;
					_dealTypeGenbutsu.Checked = true;
				}
				// New/close are usable only for credit trading, and a choice that has become
				// unavailable is cleared.
				_newPositionButton.Enabled = _closePositionButton.Enabled = !_dealTypeGenbutsu.Checked;
				if(!_newPositionButton.Enabled && _newPositionButton.Checked)
					_newPositionButton.Checked = false;
				if(!_closePositionButton.Enabled && _closePositionButton.Checked)
					_closePositionButton.Checked = false;
			}
			AdjustBuySellButtonText();
			AdjustKouzaBox(false);
		}
		/// <summary>
		/// Rebuilds the account combo. for_init_content takes the choice from the current order;
		/// otherwise it keeps what the user had before the rebuild.
		/// </summary>
		private void AdjustKouzaBox(bool for_init_content) {
			Stock stock = GetCurrentStock();
			if(stock == null || OrderingUtil.IsFutureOrOption(stock.Profile.Flags)) {
				_kouzaBox.Items.Clear();
				_kouzaBox.Items.Add("--");
				_kouzaBox.Enabled = false;
				_kouzaBox.SelectedIndex = 0;
				return;
			}

			// The index is read before Items.Clear resets the selection.
			int current_selection = _kouzaBox.SelectedIndex;
			
			_kouzaBox.Items.Clear();
			_kouzaBox.Items.Add("特定");
			_kouzaBox.Items.Add("一般");
			if(_parameter.OrderCategory == OrderFormParameter.Category.NewPosition) {
				if(VelnonexRoot.DataSourceHost.ExternalEnvironment.AccountInfo.TokuteiKouzaAvailable) {
					_kouzaBox.Enabled = true;
					TradeOrderItem co = _parameter.CurrentOrder;
					// On init, an order on 一般 selects index 1 and anything else, including no
					// order, selects 特定; on later rebuilds, only a previous 1 is kept.
					if(for_init_content)
						_kouzaBox.SelectedIndex = co == null || co.Kouza != OrderKouza.Ippan ? 0 : 1;
					else
						_kouzaBox.SelectedIndex = current_selection == 1 ? 1 : 0;

				}
				else {
					// Without a 特定 account the choice is fixed to 一般.
					_kouzaBox.Enabled = false;
					_kouzaBox.SelectedIndex = 1;
				}
			}
			else {
				//クローズする口座が、特定であるか否かに応じて変更
				_kouzaBox.Enabled = false;
				// For close and change the account follows the position or order being acted on
				// and cannot be edited.
				_kouzaBox.SelectedIndex = (_parameter.OrderCategory == OrderFormParameter.Category.ClosePosition ? _parameter.CurrentPosition.OrderKouza : _parameter.CurrentOrder.Kouza) == OrderKouza.Tokutei ? 0 : 1;
			}
		}
		//取引種と、新規返済チェックボックスの状態に応じて、ボタンのテキストを自動的に設定する
		private void AdjustBuySellButtonText() {
			// Button captions follow the current state: derivatives and credit trades show new or
			// close buy/sell, cash shows 現物買/現物売, and with nothing chosen the captions are blank.
			AbstractStockProfile prof = _host.CurrentStockProfile;
			if((prof != null && prof.IsDerivative) || _dealTypeSeido.Checked || _dealTypeIppan.Checked) {
				if(_newPositionButton.Checked) {
					_buyButton.Text = "新規買";
					_sellButton.Text = "新規売";
				}
				else if(_closePositionButton.Checked) {
					_buyButton.Text = "返済買";
					_sellButton.Text = "返済売";
				}
				else {
					_buyButton.Text = "";
					_sellButton.Text = "";
				}
			}
			else if(_dealTypeGenbutsu.Checked) {
				_buyButton.Text = "現物買";
				_sellButton.Text = "現物売";
			}
			else {
				_buyButton.Text = "";
				_sellButton.Text = "";
			}
		}
		//sendspecialコマンドの価格パネル用
		public void SetSashineExternal(int price) {
			_sashine.conditionBox.SelectedIndex = 1; //次に表示するのは必ず指値のはず
			_sashine.priceBox.SetTextByInt(price);
			// The price was set directly without a change event, so the trade amount is recomputed
			// here.
			AdjustTradeAmountLabel();
		}

		/// <summary>
		/// Created on first hover and disposed in Dispose.
		/// </summary>
		private ToolTip _priceInfoToolTip;

		/// <summary>
		/// Last hover state of the price icon, so enter and leave run only when that state changes.
		/// </summary>
		bool _onEnteringMouseMove = false;

		/// <summary>
		/// The tooltip is hidden and shown again at the cursor so its text is rebuilt each time the
		/// icon is entered.
		/// </summary>
		void OnPriceInfoMouseEnter(object sender, EventArgs args) {
			if(_priceInfoToolTip == null)
				_priceInfoToolTip = new ToolTip();

			string text = FormatPriceInfoText();

			_priceInfoToolTip.Hide(this);
			_priceInfoToolTip.Active = true;
			// 3600000 ms keeps the tooltip up for an hour, so it stays until the pointer leaves.
			_priceInfoToolTip.Show(text, this, this.PointToClient(Control.MousePosition), 3600000);
		}

		void OnPriceInfoMouseLeave(object sender, EventArgs args) {
			_priceInfoToolTip.Active = false;
		}

		/// <summary>
		/// Hover is checked against the icon's bounds in this control's coordinates, because the
		/// event can come from either the panel or the icon.
		/// </summary>
		void OnMouseMoveForPriceInfoIcon(object sender, MouseEventArgs args) {
			bool currently_hovered = _priceInfoIcon.Bounds.Contains(this.PointToClient(Control.MousePosition));
			if(_onEnteringMouseMove != currently_hovered) {
				if(currently_hovered) OnPriceInfoMouseEnter(_priceInfoIcon, null);
				else OnPriceInfoMouseLeave(_priceInfoIcon, null);
				_onEnteringMouseMove = currently_hovered;
			}
		}

		/// <summary>
		/// Leaves the amount blank for market orders (combo index 0), with no stock, or when price
		/// or volume is 0.
		/// </summary>
		private void AdjustTradeAmountLabel() {
			Stock s = GetCurrentStock();
			if(_sashine.conditionBox.SelectedIndex != 0 && s != null) {
				int price = _sashine.priceBox.GetTextAsInt();
				int volume = _volumeBox.GetTextAsInt();
				if(price != 0 && volume != 0) {
					// The product is computed in long to avoid int overflow; e.g. 1,000 units at
					// 50,000 with factor 1 gives 50,000,000, shown as "50,000,000円".
					long tradeamount = (long)volume * price * s.Profile.ImplicitPriceFactor;
					_priceInfoTexts.tradeAmountText = string.Format("{0:N0}円", tradeamount);
					return;
				}
			}
			_priceInfoTexts.tradeAmountText = "";
		}
		/// <summary>
		/// Builds the tooltip text from the price range only. Each part ends with a newline, and
		/// the last one is trimmed, so an empty range gives an empty string.
		/// </summary>
		private string FormatPriceInfoText() {
			StringBuilder b = new StringBuilder();
			if(!string.IsNullOrEmpty(_priceInfoTexts.priceRangeText))
				b.Append("可能値幅　　 ").Append(_priceInfoTexts.priceRangeText).Append("\n");
			if(b.Length > 0)
				b.Remove(b.Length-1, 1);
			return b.ToString();
		}

		/// <summary>
		/// Runs when the snapshot request completes; any exception here is swallowed, leaving the
		/// texts as far as they got.
		/// </summary>
		private void ReceiveStockSnapshot(AsyncOpResult result, OrderDataStockSnapshot snapshot) {
			try {
				_priceInfoTexts.priceRangeText = "";
				if(result == AsyncOpResult.OK) {
					// -1 marks a limit that is not available; the range is shown only when both
					// limits are known.
					if(snapshot.UpperLimitPrice != -1 && snapshot.LowerLimitPrice != -1) {
						_priceInfoTexts.priceRangeText = string.Format("{0:N0} - {1:N0}円", snapshot.LowerLimitPrice, snapshot.UpperLimitPrice);
					}

					// The current price becomes the starting limit price only for a fresh order
					// with no preset price, and focus moves to the price box for editing.
					if(snapshot.CurrentPrice != -1 && _parameter.CurrentOrder == null && _parameter.NewPositionInfo == null) {
						_sashine.priceBox.SetTextByInt(snapshot.CurrentPrice);
						_sashine.priceBox.Focus();
						OrderContentChanged();
					}
				}
				_stockSnapshot = snapshot;
				AdjustTradeAmountLabel();
			}
			catch(Exception) {}
		}

		/// <summary>
		/// Left clicks only; the sender picks the direction and whether one unit or ten units are
		/// applied.
		/// </summary>
		private void OnVolumeChangeButtonClick(object sender, MouseEventArgs args) {
			if(args.Button != MouseButtons.Left)
				return;
			if(sender == _volumeDec10) ChangeVolume(false, true);
			else if(sender == _volumeDec) ChangeVolume(false, false);
			else if(sender == _volumeInc) ChangeVolume(true, false);
			else if(sender == _volumeInc10) ChangeVolume(true, true);
			OrderContentChanged();
		}

		/// <summary>
		/// Each wheel notch moves the volume by one trading unit.
		/// </summary>
		private void OnMouseWheelVolume(object sender, MouseEventArgs args) {
			ChangeVolume(args.Delta > 0, false);
			OrderContentChanged();
		}
		/// <summary>
		/// Moves the volume by one unit or to the next multiple of ten units, then clamps to [unit,
		/// MaximumValue] and pushes the value into the grid and the trade amount. With no stock the
		/// unit is 1.
		/// </summary>
		private void ChangeVolume(bool increment, bool ten_times) {
			if(!_volumeBox.Enabled)
				return;
			int v = _volumeBox.GetTextAsInt();
			int unit = _host.CurrentStockForOrder == null ? 1 : _host.CurrentStockForOrder.VolumeUnit;
			if(ten_times) {
				if(increment) {
					// Ten-step up rounds down to a multiple of ten units and adds ten units: unit
					// 100, 250 becomes 0 then 1000; 1000 becomes 2000.
					v -= v % (unit * 10);
					v += (unit * 10);
				}
				else {
					// Ten-step down rounds up first and then subtracts: 2300 becomes 3000 then
					// 2000; 250 becomes 1000 then 0, which the clamp raises to 100.
					int remainder = v % (unit * 10);
					if(remainder > 0)
						v += unit * 10 - remainder;
					v -= unit * 10;
				}
			}
			else
				v += increment ? unit : -unit;

			// The volume never drops below one trading unit and never exceeds the box maximum.
			if(v < unit)
				v = unit;
			if(v > _volumeBox.MaximumValue)
				v = _volumeBox.MaximumValue;
			_volumeBox.SetTextByInt(v);
			AdjustVolumeInGrid(v);
			AdjustTradeAmountLabel();
		}

		/// <summary>
		/// Draws the summary for close and change forms; new orders draw nothing beyond the
		/// parameter check. Errors are reported, not thrown, so a bad item cannot break painting.
		/// </summary>
		private void OnPaintCurrentPositionOrOrder(object sender, PaintEventArgs args) {
			try {
				if(_parameter == null)
					return;
				IOrderItemFormatter fmt = VelnonexRoot.OrderDataProvider.OrderItemFormatter;

				Font browser_font = _currentPositionOrOrder.Font;
				Brush fontbrush = SystemBrushes.WindowText;

				Graphics g = args.Graphics;
				if(_parameter.OrderCategory == OrderFormParameter.Category.ClosePosition) {
					TradePositionItem pos = _parameter.CurrentPosition;
					// A multiple-position close shows the total volume of the position; a
					// single-element close shows that element's volume.
					int volume = _parameter.CloseType == OrderFormParameter.ClosePositionType.MultiplePosition ? pos.TotalVolume : _parameter.PositionElement.Volume;
					// The open date is drawn only for a single credit element; multi-element
					// credit closes and cash positions skip it.
					bool multi_dealtype = pos.DealType != OrderDealType.Genbutsu && _parameter.CloseType == OrderFormParameter.ClosePositionType.MultiplePosition;

					{
						int x = 0, y = 0;
						DrawStringUtil.ToRight(g, FormatCurrentPosition(fmt, pos), browser_font, OrderingUtil.IsLong(pos.LongShort) ? _buyMarkBrush : _sellMarkBrush, ref x, y);
						if(pos.DealType != OrderDealType.Genbutsu && !multi_dealtype) {
							DrawStringUtil.ToRight(g, "    成立日 ", browser_font, fontbrush, ref x, y);
							DrawStringUtil.ToRight(g, BDate.FormatYYMMDD(_parameter.PositionElement.Date), browser_font, fontbrush, ref x, y);
						}
					}
					{
						// The second line starts one font height below the first; x restarts at 0
						// and ToRight advances it after each piece.
						int x = 0, y = DrawStringUtil.GetFontHeightAsInt(browser_font, g);
						//数量
						DrawStringUtil.ToRight(g, pos.DealType == OrderDealType.Genbutsu || pos.DealType == OrderDealType.FX ? "保有数量 " : "建玉数量 ", browser_font, fontbrush, ref x, y);
						DrawStringUtil.ToRight(g, volume.ToString("N0"), _figureFont, _figureBrush, ref x, y + _figureFontYOffset);
						DrawStringUtil.ToRight(g, pos.Stock.Profile.VolumeUnitString, browser_font, fontbrush, ref x, y);
						if(pos.TotalOrderingVolume != 0) {
							DrawStringUtil.ToRight(g, "(注文中 ", browser_font, fontbrush, ref x, y);
							DrawStringUtil.ToRight(g, pos.TotalOrderingVolume.ToString(), _figureFont, _figureBrush, ref x, y + _figureFontYOffset);
							DrawStringUtil.ToRight(g, pos.Stock.Profile.VolumeUnitString, browser_font, fontbrush, ref x, y);
							DrawStringUtil.ToRight(g, ")", browser_font, fontbrush, ref x, y);
						}

						//単価
						if(_parameter.CloseType == OrderFormParameter.ClosePositionType.SpecifiedElement) {
							x = 0;
							y += DrawStringUtil.GetFontHeightAsInt(browser_font, g);
							DrawStringUtil.ToRight(g, pos.DealType == OrderDealType.FX ? "単価　　　" : pos.DealType == OrderDealType.Genbutsu ? "取得単価 " : "建単価　 ", browser_font, fontbrush, ref x, y);
							string price = pos.Stock.Profile.FormatPrice(_parameter.PositionElement.Price100);
							DrawStringUtil.ToRight(g, price, _figureFont, _figureBrush, ref x, y + _figureFontYOffset);
							if(pos.DealType != OrderDealType.FX)
								DrawStringUtil.ToRight(g, "円", browser_font, fontbrush, ref x, y);
						}
					}
				}
				else if(_parameter.OrderCategory == OrderFormParameter.Category.Change) {
					// For a change form, the summary draws three lines: the trade type, the volume
					// with any partial fill, and the condition with its prices.
					TradeOrderItem order = _parameter.CurrentOrder;
					int x = 0, y = 0;
					Brush brush = order.IsBuying ? _buyMarkBrush : _sellMarkBrush;
					DrawStringUtil.ToRight(g, order.DealType == OrderDealType.Genbutsu ? "現物" : OrderingUtil.IsShinnyo(order.DealType) ? "信用" : "", browser_font, brush, ref x, y);
					DrawStringUtil.ToRight(g, fmt.FormatTradeDescription(order.DealType, order.LongShort, order.NewOrClose), browser_font, brush, ref x, y);
					
					if(OrderingUtil.IsShinnyo(order.DealType)) {
						DrawStringUtil.ToRight(g, "(", browser_font, brush, ref x, y);
						DrawStringUtil.ToRight(g, fmt.FormatShinnyoKubun(order.DealType), browser_font, brush, ref x, y);
						DrawStringUtil.ToRight(g, ")", browser_font, brush, ref x, y);
					}
					
					x = 0;
					y += DrawStringUtil.GetFontHeightAsInt(browser_font, g);
					DrawStringUtil.ToRight(g, "数量 ", browser_font, fontbrush, ref x, y);
					DrawStringUtil.ToRight(g, order.Volume.ToString("N0"), _figureFont, _figureBrush, ref x, y + _figureFontYOffset);
					DrawStringUtil.ToRight(g, order.Stock.Profile.VolumeUnitString, browser_font, fontbrush, ref x, y);
					if(order.TradedVolume != 0) {
						PartialTradeDisplay d = VelnonexRoot.FixedPreferences.Ordering.PartialTradeDisplay;
						// The preference picks whether to show the traded part or the untraded
						// remainder: a 1,000 order with 300 traded shows 300 or 700.
						int v = d == PartialTradeDisplay.ShowTradedPart ? order.TradedVolume : order.Volume - order.TradedVolume;
						DrawStringUtil.ToRight(g, d == PartialTradeDisplay.ShowTradedPart ? "(約定済 " : "(未約定 ", browser_font, fontbrush, ref x, y);
						DrawStringUtil.ToRight(g, v.ToString("N0"), _figureFont, _figureBrush, ref x, y + _figureFontYOffset);
						DrawStringUtil.ToRight(g, order.Stock.Profile.VolumeUnitString, browser_font, fontbrush, ref x, y);
						DrawStringUtil.ToRight(g, ")", browser_font, fontbrush, ref x, y);
					}

					x = 0;
					y += DrawStringUtil.GetFontHeightAsInt(browser_font, g);
					DrawStringUtil.ToRight(g, fmt.FormatOrderCondition(order.Condition), browser_font, fontbrush, ref x, y);
					if(OrderingUtil.IsSashineRequired(order.Condition)) {
						x += 5;
						DrawStringUtil.ToRight(g, order.AdjustPriceI(order.Sashine).ToString("N0"), _figureFont, _figureBrush, ref x, y + _figureFontYOffset);
						DrawStringUtil.ToRight(g, "円", browser_font, fontbrush, ref x, y);
					}
					// A trigger price line is added with 以上 for an upper break and 以下 otherwise.
					if(OrderingUtil.IsTriggerAvailable(order.TriggerType)) {
						DrawStringUtil.ToRight(g, "  (逆指値 ", browser_font, fontbrush, ref x, y);
						DrawStringUtil.ToRight(g, order.AdjustPriceI(order.TriggerPrice).ToString("N0"), _figureFont, _figureBrush, ref x, y + _figureFontYOffset);
						DrawStringUtil.ToRight(g, "円", browser_font, fontbrush, ref x, y);
						DrawStringUtil.ToRight(g, order.TriggerType == OrderTriggerType.UpperBreak ? "以上)" : "以下)", browser_font, fontbrush, ref x, y);
					}
				}
			}
			catch(Exception ex) {
				RuntimeUtil.ReportException(ex);
			}
		}
		/// <summary>
		/// Credit positions get a parenthesized suffix: the credit type for change forms, the
		/// credit term otherwise.
		/// </summary>
		private string FormatCurrentPosition(IOrderItemFormatter fmt, TradePositionItem pos) {
			StringBuilder b = new StringBuilder();
			b.Append(fmt.FormatPosition(pos.DealType, pos.LongShort));
			if(OrderingUtil.IsShinnyo(pos.DealType)) {
				bool change = _parameter.OrderCategory == OrderFormParameter.Category.Change;
				b.Append(" (").Append(change ? fmt.FormatShinnyoKubun(pos.DealType) : fmt.FormatShinnyoKigen(pos.DealType)).Append(")");
			}
			return b.ToString();
		}
		/// <summary>
		/// Builds the four-column detail grid. Only the 注文 column is editable, editing starts with
		/// F2, and the wheel is routed to OnDataGridMouseWheel.
		/// </summary>
		private DataGridView CreatePositionDetailListView() {
			VelnonexDataGrid g = new VelnonexDataGrid();
			g.ColumnCount = 4;
			g.Font = new Font(FontFamily.GenericSerif, 8);
			g.ColumnHeadersDefaultCellStyle.Font = new Font(FontFamily.GenericSerif, 8);
			// Edits begin only on F2, so a click selects a cell for wheel adjustment without
			// opening an editor.
			g.EditMode = DataGridViewEditMode.EditOnF2;
			g.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
			g.AllowUserToAddRows = false;
			g.AllowUserToDeleteRows = false;
			g.RowHeadersVisible = false;
			g.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Raised;
			g.CellBeginEdit += OnBeforePositionDetailEdit;
			g.CellValidated += OnAfterPositionDetailEdit;
			g.CellValidating += OnValidatingPositionDetailEdit;
			g.PrivateMouseWheel = OnDataGridMouseWheel;
			g.ScrollBars = ScrollBars.Vertical;

			this.SetDataGridColumn(g, 0, "建日", 60, false);
			this.SetDataGridColumn(g, 1, "単価", 48, false);
			this.SetDataGridColumn(g, 2, "建玉", 48, false);
			this.SetDataGridColumn(g, 3, "注文", 48, true);
			return g;
		}
		/// <summary>
		/// Every cell holds a string, which the handlers parse with int.Parse; read-only columns
		/// are grayed out.
		/// </summary>
		private void SetDataGridColumn(DataGridView g, int index, string text, int width, bool editable) {
			DataGridViewColumn c = g.Columns[index];
			c.HeaderText = text;
			c.Width = width;
			c.ValueType = typeof(string);
			if(!editable)
				c.DefaultCellStyle.BackColor = Color.LightGray;
		}

		/// <summary>
		/// Fills the grid with one row per position element. Each row shows the volume not already
		/// on order and the volume to close, starting from the existing order's split when one is
		/// being edited.
		/// </summary>
		private void InitPositionDetailListContent(TradeOrderItem current_order) {
			PositionAndVolumeList pv = current_order == null ? null : current_order.ClosePositionDetail;
			 
			_positionDetailList.CancelEdit();
			_positionDetailList.Rows.Clear();
			_positionDetailList.BringToFront();
			//ポジション一覧から
			
			bool buying = _parameter.CurrentPosition.LongShort == LongShort.Long;
			
			// Works on a copy so sorting does not reorder the position itself.
			List<TradePositionItem.Element> list = _parameter.CurrentPosition.ElementCollectionCopy();
			// Rows go by open date, oldest first. Within the same date, long positions list the
			// highest price first and short positions the lowest price first.
			list.Sort(delegate(TradePositionItem.Element e1, TradePositionItem.Element e2) {
				if(e1.DateAsInt == e2.DateAsInt) {
					return buying ? e2.Price100 - e1.Price100 : e1.Price100 - e2.Price100;
				}
				else {
					return e1.DateAsInt - e2.DateAsInt;
				}
			});
			for(int i=0;i<list.Count;i++) {
				TradePositionItem.Element item = list[i];
				// The close volume starts at all remaining volume, or at the smaller of that and
				// the amount the existing order assigned to this element's ID.
				int volumeremain = item.Volume - item.OrderingVolume;
				int volumeM = pv == null ? volumeremain : Math.Min(volumeremain, pv.Find(item.UniqueID));
				_positionDetailList.Rows.Add(new object[]{BDate.FormatYYMMDD(item.Date), (item.Price100/100).ToString(), volumeremain.ToString(), volumeM.ToString()});
				DataGridViewRow r = _positionDetailList.Rows[_positionDetailList.Rows.Count-1];
				r.Resizable = DataGridViewTriState.False;
				// The row tag holds the element, which validation, the wheel handler and
				// CreatePositionAndVolumeList read back for limits and IDs.
				r.Tag = item;
				object val = r.Cells[3].Value;
			}
		}

		/// <summary>
		/// The grid sits 32 px below the top of the summary, leaving room for its text, and is 4 px
		/// narrower.
		/// </summary>
		private void OnResizeCurrentPositionOrOrder(object sender, EventArgs args) {
			_positionDetailList.Location = new Point(_currentPositionOrOrder.Left, _currentPositionOrOrder.Top + 32);
			_positionDetailList.Size = new Size(_currentPositionOrOrder.Width-4, _currentPositionOrOrder.Height - 32);
		}

		/// <summary>
		/// The main operator runs first because it fills the two BRects that the header and
		/// price/volume operators then lay out.
		/// </summary>
		private void ResizeOrderPanel(bool detail_grid_visible) {
			Rectangle r = this.ClientRectangle;
			if(detail_grid_visible)
				_gridMainRectOp.Rect(r);
			else
				_regularMainRectOp.Rect(r);

			_positionOrDealTypeRectOp.Rect(_positionOrDealTypeRect.Value);
			_priceAndVolumeRectOp.Rect(_priceAndVolumeRect.Value);
		}
		/// <summary>
		/// Relays out on every size change using the layout picked by InitContent.
		/// </summary>
		protected override void OnResize(EventArgs args) {
			base.OnResize(args);

			ResizeOrderPanel(_positionDetailListVisible);
		}
		
		/// <summary>
		/// Edits are cancelled for every column except 注文.
		/// </summary>
		private void OnBeforePositionDetailEdit(object sender, DataGridViewCellCancelEventArgs args) {
			if(args.ColumnIndex != 3) args.Cancel = true;
		}

		/// <summary>
		/// After a 注文 cell is accepted, the volume box takes the grid total.
		/// </summary>
		private void OnAfterPositionDetailEdit(object sender, DataGridViewCellEventArgs args) {
			if(args.ColumnIndex != 3) return;

			_volumeBox.SetTextByInt(GetTotalVolumeInGrid());
			OrderContentChanged();
		}

		/// <summary>
		/// Sums column 3 of every row; it relies on each cell holding an integer string, which
		/// validation and the handlers keep.
		/// </summary>
		private int GetTotalVolumeInGrid() {
			int total = 0;
			for(int i=0;i<_positionDetailList.Rows.Count;i++) {
				DataGridViewCell c = _positionDetailList.Rows[i].Cells[3];
				total += int.Parse((string)c.Value);
			}
			return total;
		}

		/// <summary>
		/// Rejects non-integers, values below 0 or above the element's volume not already on order,
		/// and values that are not whole trading units. Cancelling keeps the editor open until a
		/// valid value is entered.
		/// </summary>
		private void OnValidatingPositionDetailEdit(object sender, DataGridViewCellValidatingEventArgs args) {
			if(args.ColumnIndex != 3 || !_positionDetailList.Visible) return;
			DataGridViewRow row = _positionDetailList.Rows[args.RowIndex];
			DataGridViewCell cell = row.Cells[args.ColumnIndex];
			row.ErrorText = "";
			int v;
			if(!int.TryParse((string)args.FormattedValue, out v)) {
				args.Cancel = true;
				BUtil.ShowWarningMessageBox("数値を入力してください");
			}
			else {
				TradePositionItem.Element element = row.Tag as TradePositionItem.Element;
				if(v < 0 || v > element.Volume - element.OrderingVolume) {
					args.Cancel = true;
					BUtil.ShowWarningMessageBox("有効な数値ではありません");
				}
				else if(v % _host.CurrentStockProfile.VolumeUnit != 0) {
					args.Cancel = true;
					BUtil.ShowWarningMessageBox("単位株の倍数を入力してください");
				}
			}
		}

		//マウスホイールの動作
		//0. 条件を満たせないブロックでは動作させない
		//1. 現在のセルが3以外の場合は、マウスホイールは動かさない
		//2. 現在のセルが3の場合は、マウスホイールの動き量、単位株に応じて、数値を増減する(ただし CapacityのRange内部)
		private bool OnDataGridMouseWheel(int delta) {
			// Returning false leaves the wheel to the grid's normal scrolling; true means the
			// wheel was used to change a cell.
			if(_positionDetailList.EditingControl != null)
				return false;
			DataGridViewSelectedCellCollection s = _positionDetailList.SelectedCells;

			if(s.Count != 1)  return false; //deltaの内容は見る必要なし
			DataGridViewCell cell = s[0];
			if(cell.ColumnIndex != 3) return false;

			TradePositionItem.Element element = cell.OwningRow.Tag as TradePositionItem.Element;
			int cur = int.Parse((string)cell.Value);
			int unit = _host.CurrentStockProfile.VolumeUnit;
			// One notch moves one trading unit, clamped to 0 and to the element's volume not
			// already on order; e.g. unit 100, 200 remaining, 200 → 200 on a wheel up.
			cur = delta > 0 ? cur + unit : cur - unit;
			if(cur < 0 ) cur = 0;
			else if(cur > element.Volume - element.OrderingVolume) cur = element.Volume - element.OrderingVolume;
			cell.Value = cur.ToString();

			_volumeBox.SetTextByInt(GetTotalVolumeInGrid());
			OrderContentChanged();
			AdjustTradeAmountLabel();
			return true;
		}

		//詳細指定時、上ボタンからの数量増減は、元からある縦リストの数量をいじってセーブする
		private void AdjustVolumeInGrid(int newvalue) {
			// Only multiple-position closes use the grid. The difference between the new total and
			// the grid total is spread over the rows, and nothing is done when they already match.
			if(_parameter.OrderCategory != OrderFormParameter.Category.ClosePosition || _parameter.CloseType != OrderFormParameter.ClosePositionType.MultiplePosition) return;
			int diff = newvalue - GetTotalVolumeInGrid();
			if(diff == 0) return;

			// Because rows are sorted oldest first, the newest elements absorb the change first.
			// E.g. raising the total by 300 fills the last row up to its element volume before
			// moving up a row.
			for(int i=_positionDetailList.Rows.Count-1;i>=0;i--) { //後ろから見る
				DataGridViewRow row = _positionDetailList.Rows[i];
				DataGridViewCell cell = row.Cells[3]; //newvalue
				int current_newvalue = int.Parse((string)cell.Value);
				if(diff > 0) {
					// An increase is limited to the element's volume minus the current cell; a
					// decrease stops at 0.
					int inc = Math.Min(diff, ((TradePositionItem.Element)row.Tag).Volume - current_newvalue);
					cell.Value = (current_newvalue + inc).ToString();
					diff -= inc;
				}
				else if(diff < 0){
					int dec = Math.Min(-diff, current_newvalue);
					cell.Value = (current_newvalue - dec).ToString();
					diff += dec;
				}
				if(diff == 0)
					break;
			}
		}

		/// <summary>
		/// Only rows with a nonzero close volume are put in the list, keyed by the element's ID.
		/// </summary>
		private PositionAndVolumeList CreatePositionAndVolumeList() {
			PositionAndVolumeList r = new PositionAndVolumeList();
			for(int i=0;i<_positionDetailList.Rows.Count;i++) {
				DataGridViewRow row = _positionDetailList.Rows[i];
				DataGridViewCell cell = row.Cells[3]; //newvalue
				int v = int.Parse((string)cell.Value);
				if(v != 0)
					r.Add(((TradePositionItem.Element)row.Tag).UniqueID, v);
			}
			return r;
		}

		/// <summary>
		/// With messages, failed checks show a warning; the silent form returns null without any
		/// dialog.
		/// </summary>
		public TradeOrderItem CreateTradeOrderItemUI() {
			return CreateTradeOrderItem(true);
		}

		public TradeOrderItem CreateTradeOrderItemSilent() {
			return CreateTradeOrderItem(false);
		}
		/// <summary>
		/// Builds the order from the panel state. Checks on stock, volume and price run only in
		/// message mode, but the buy/sell and new/close checks return null in both modes. Close and
		/// new orders start fresh; a change clones the current order.
		/// </summary>
		private TradeOrderItem CreateTradeOrderItem(bool show_messagebox) {
			Stock stock = GetCurrentStock();
			int p;
			if(show_messagebox) {
				if(stock == null) {
					CreateTradeOrderItemUIFail("銘柄が入力されていません");
					return null;
				}
				if(_volumeBox.GetTextAsInt() == 0) {
					CreateTradeOrderItemUIFail("数量が入力されていません");
					return null;
				}
				// In message mode a price-taking condition needs a positive price.
				if(OrderingUtil.IsSashineRequired(_sashine.CurrentOrderCondition)) {
					p = _sashine.priceBox.GetTextAsInt();
					if(p <= 0) {
						CreateTradeOrderItemUIFail("有効な指値が入力されていません");
						return null;
					}
				}
			}
			TradeOrderItem o;
			IOrderItemFormatter fmt = VelnonexRoot.OrderDataProvider.OrderItemFormatter;

			if(_parameter.OrderCategory == OrderFormParameter.Category.NewPosition) {
				o = new TradeOrderItem(stock);
				o.OrderStatus = OrderStatus.Ordered;
				o.MarketAsText = stock == null ? null : new string[]{fmt.FormatStockExchange(stock.Market)};

				bool are_derivative_or_forex;
				bool is_currency_conversion;
				if(stock == null) {
					are_derivative_or_forex = false;
					is_currency_conversion = false;
				}
				else {
					are_derivative_or_forex = stock.Profile.IsDerivative;
					is_currency_conversion = stock.Profile.IsCurrency;
				}

				// A new order must have buy or sell chosen.
				if(!_buyButton.Checked && !_sellButton.Checked) {
					if(show_messagebox) CreateTradeOrderItemUIFail("売買の指定がありません");
					return null;
				}
				// Derivatives and currency orders need new/close unless the style is IFD-type;
				// stocks need it unless 現物 is chosen.
				if((are_derivative_or_forex || is_currency_conversion ? !OrderingUtil.IsIFDCondition(_currentConditionalOrder) : !_dealTypeGenbutsu.Checked) && !_newPositionButton.Checked && !_closePositionButton.Checked) {
					if(show_messagebox) CreateTradeOrderItemUIFail("新規/返済の指定がありません");
					return null;
				}

				// The deal type is set by priority: currency first, then other derivatives, then
				// the 現物 or credit ribbons.
				if(is_currency_conversion) {
					o.DealType = OrderDealType.FX;
				}
				else if(are_derivative_or_forex) {
					o.DealType = OrderDealType.Derivatives;
				}
				else {
					// A cash order is always long: buying opens a holding and selling closes it.
					if(_dealTypeGenbutsu.Checked) {
						o.DealType = OrderDealType.Genbutsu;
						o.LongShort = LongShort.Long;
						o.NewOrClose = _buyButton.Checked ? OrderNewClose.New : OrderNewClose.Close;
					}
					else {
						o.DealType = _dealTypeSeido.Checked ? OrderDealType.CreditSeido : OrderDealType.CreditIppan;
					}
				}
				if(o.DealType != OrderDealType.Genbutsu) { //派生/金先
					// Buy+new gives Long, buy+close gives Short, sell+new gives Short and
					// sell+close gives Long.
					o.LongShort = _buyButton.Checked ^ _closePositionButton.Checked ? LongShort.Long : LongShort.Short; //XOR
					//IFDは必ず新規
					o.NewOrClose = OrderingUtil.IsIFDCondition(_currentConditionalOrder) || _newPositionButton.Checked ? OrderNewClose.New : OrderNewClose.Close;
				}
				
				// Combo indexes map directly: account 0 is 特定, date 0 is today and anything else
				// is the weekend.
				o.Kouza = _kouzaBox.SelectedIndex == 0 ? OrderKouza.Tokutei : OrderKouza.Ippan;
				o.LimitDate = _dateBox.SelectedIndex == 0 ? OrderLimitDate.Today : OrderLimitDate.Weekend;
				o.Volume = _volumeBox.GetTextAsInt();
			}
			else if(_parameter.OrderCategory == OrderFormParameter.Category.ClosePosition) {
				// A close copies side, deal type and account from the position being closed; the
				// user supplies only volume, date and condition.
				o = new TradeOrderItem(stock);
				o.OrderStatus = OrderStatus.Ordered;
				o.MarketAsText = stock == null ? null : new string[]{fmt.FormatStockExchange(stock.Market)};

				o.NewOrClose = OrderNewClose.Close;
				o.LongShort = _parameter.CurrentPosition.LongShort;
				o.DealType = _parameter.CurrentPosition.DealType;
				o.Kouza = _parameter.CurrentPosition.OrderKouza;
				o.LimitDate = _dateBox.SelectedIndex == 0 ? OrderLimitDate.Today : OrderLimitDate.Weekend;
				o.Volume = _volumeBox.GetTextAsInt();
				o.TargetPosition = _parameter.CurrentPosition;
				// A credit close either carries the per-element split from the grid or targets one
				// element; a cash close always targets the given element.
				if(o.DealType != OrderDealType.Genbutsu) {
					if(_parameter.CloseType == OrderFormParameter.ClosePositionType.MultiplePosition)
						o.ClosePositionDetail = CreatePositionAndVolumeList();
					else
						o.TargetPositionElement = _parameter.PositionElement;
				}
				else {
					o.TargetPositionElement = _parameter.PositionElement;
				}
			}
			else {
				// A change keeps every field of the cloned order except those set below.
				o = _parameter.CurrentOrder.Clone();
				o.OrderStatus = OrderStatus.Changed;
			}
			// Combines the execution combo with whether the main row is on its market entry.
			o.Condition = SikkoBoxIndexToOrderCondition(_sikkoBox.SelectedIndex, _sashine.conditionBox.SelectedIndex == 0);
			// A price-taking condition needs the price box enabled; otherwise the main row is on a
			// condition that takes no price.
			if(OrderingUtil.IsSashineRequired(o.Condition)) {
				if(!_sashine.priceBox.Enabled) {
					if(show_messagebox) CreateTradeOrderItemUIFail("指値の入力が必要です");
					return null;
				}
				p = _sashine.priceBox.GetTextAsInt();
				// Derivative prices are stored ×100: an entered 25,000 is saved as 2,500,000.
				if(stock != null && stock.Profile.IsDerivative) p *= 100;
				o.Sashine = p;
			}
			
			// The timestamp is taken when the item is built and truncated to the minute.
			DateTime now = DateTime.Now;
			o.OrderDate = new BDate(BDate.DateTimeToInt(now));
			o.OrderTime = new BTime(now.Hour, now.Minute, 0);
			o.TransactionStatus = OrderTransactionStatus.Stable;

			return o;
		}
		private void CreateTradeOrderItemUIFail(string message) {
			BUtil.ShowWarningMessageBox(message);
		}

		/// <summary>
		/// Builds the order with messages and submits it through the route that matches the
		/// category. Order rule errors are shown to the user, and other errors are reported; both
		/// return false.
		/// </summary>
		public bool SendOrderUI() {
			try {
				TradeOrderItem info = CreateTradeOrderItemUI();
				if(info == null)
					return false;
				// The confirm and PIN-save choices are saved before sending, so they hold even if
				// the send throws.
				VelnonexRoot.FixedPreferences.Ordering.ShowOrderConfirmDialog = !_omitConfirmDialogBox.Checked;
				VelnonexRoot.FixedPreferences.AutoPinCode = _savePinCodeBox.Checked;

				// Sending an order that was reserved removes it from the reserved list first.
				if(_parameter.CurrentOrder != null && _parameter.CurrentOrder.OrderStatus == OrderStatus.Preparing)
					VelnonexRoot.OrderDataProvider.RemoveReservedOrder(_parameter.CurrentOrder);

				// Changes, credit closes and all other orders each use their own send call,
				// passing the PIN as typed.
				if(_parameter.OrderCategory == OrderFormParameter.Category.Change)
					VelnonexRoot.OrderDataProvider.SendChangeOrder(info, _pinCodeBox.Text);
				else if(_parameter.OrderCategory == OrderFormParameter.Category.ClosePosition && info.DealType != OrderDealType.Genbutsu)
					VelnonexRoot.OrderDataProvider.SendSpecifiedElementCloseOrder(info, _pinCodeBox.Text);
				else
					VelnonexRoot.OrderDataProvider.SendNewOrCloseOrder(info, _pinCodeBox.Text);

				return true;
			}
			catch(IllegalOrderException ex) {
				BUtil.ShowWarningMessageBox(ex.Message);
				return false;
			}
			catch(VelnonexException ex) {
				RuntimeUtil.ReportException(ex);
				return false; //nothing can be done
			}
			catch(Exception ex) {
				RuntimeUtil.ReportException(ex);
				return false; //nothing can be done
			}
		}

		/// <summary>
		/// Stores the order as Preparing in the reserved list instead of sending it. It returns
		/// true so the caller can close, except when Ctrl is held or the order could not be built.
		/// </summary>
		public bool ReserveOrderUI() {
			TradeOrderItem info = CreateTradeOrderItemUI();
			if(info != null) {
				VelnonexRoot.FixedPreferences.Ordering.ShowOrderConfirmDialog = !_omitConfirmDialogBox.Checked;

				info.OrderStatus = OrderStatus.Preparing;

				info.TransactionStatus = OrderTransactionStatus.Stable;
				VelnonexRoot.OrderDataProvider.AddReservedOrder(info);
				//Ctrlキーを押したままにすると、そのまま注文画面が閉じられないようにする
				if(System.Windows.Forms.Control.ModifierKeys != Keys.Control) return true;
			}
			return false;
		}

		/// <summary>
		/// Picks the starting limit price: an explicit price from the new-position info (-1 meaning
		/// none), else the last close of the intraday data, else 0.
		/// </summary>
		private static int GetInitialSashinePrice(OrderFormParameter p) {
			NewPositionSimpleOrderItem newposinfo = p.NewPositionInfo; //this may be null
			if(newposinfo != null && newposinfo.price != -1)
				return newposinfo.price;

			IntraDayTrade td = VelnonexRoot.IntraDayTradeProvider.Lookup(p.StockProfile.Primary);
			//CurrentPriceInfoは、ここに入る時点で初期化されてる
			if(td != null)
				return td.CurrentPriceInfo.LastClose.Value;
			else
				return 0;
		}
		/// <summary>
		/// Counts trailing decimal zeros of the unit: 100 gives 2, 1000 gives 3, 1 or 5 gives 0. It
		/// expects a nonzero unit, since 0 % 10 is 0 and the loop would not end.
		/// </summary>
		private static int GetZeroDigitsCountFromVolumeUnit(int unit) {
			int ret = 0;
			while(unit % 10 == 0) {
				ret++;
				unit /= 10;
			}
			return ret;
		}
		/// <summary>
		/// Large buy/sell icons come from the ordering plugin's icon list.
		/// </summary>
		private static Bitmap LargeBitmap(int index) {
			return (Bitmap)OrderingPlugin.OrderingIcons.GetBitmap(index);
		}

		/// <summary>
		/// Tells the user that F4 reaches the main condition combo.
		/// </summary>
		public void InitToolTipText(ToolTip tt) {
			tt.SetToolTip(_sashine.conditionBox, "ショートカット F4");
		}
	}
#endregion
}
