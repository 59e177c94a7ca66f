/*
 * Draws a list of trade orders as rows, one order per row, with a header row at index 0 and a
 * fixed set of columns. Columns are built once in Init. OnResize sets their widths and x positions
 * through AdjustPositions, and DrawItem and the mouse handlers read those positions. OnMouseMove
 * tracks which row, icon and multiple-trade marker the pointer is over, and OnMouseUp uses the
 * same hit tests to send a reserved order, open the change form or cancel an order. Order actions
 * get a PIN from a confirmation dialog or from saved preferences, then call OrderDataProvider and
 * repaint.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text;

using Poderosa;
using Brarevan;

using Velnonex;
using Velnonex.Common;
using Velnonex.Data;
using Velnonex.Drawing;
using Velnonex.Environment;
using Velnonex.Forms;
using Velnonex.Ordering;
using Velnonex.Values;

namespace Velnonex.Ordering.Sec{

	/// <summary>
	/// Row numbering is offset by one because of the header: row 0 is the header, and row i (i ≥ 1)
	/// shows _items[i - 1].
	/// </summary>
	public class OrderListControl : VelnonexListControl {

		/// <summary>
		/// Size of the marker drawn when an order filled in more than one trade; both DrawItem and
		/// the OnMouseMove hit test use it.
		/// </summary>
		private readonly static Size MULTIPLETRADE_ICON_SIZE = new Size(16, 16);

		/// <summary>
		/// Used to set opacity, as owner of the cancel confirmation dialog, and as the source of
		/// the document status whenever _testMode is false.
		/// </summary>
		private OrderListForm _parentForm; //テストケースではnullになる
		/// <summary>
		/// Tooltip for the action icons; OnMouseMove sets its text whenever the hovered row or icon
		/// changes.
		/// </summary>
		private ToolTip _toolTip;

		/// <summary>
		/// When true, GetDocumentStatus reports Complete without asking the parent form.
		/// </summary>
		private bool _testMode;
		/// <summary>
		/// A null list makes ItemCount 0, so not even the header row is drawn.
		/// </summary>
		private TradeOrderList _items; //※※※※※※　重要　※※※※※※、テストケースでもこの値を設定して実データの参照を模擬する
		/// <summary>
		/// Must be set before painting, because ItemHeight and every row layout value are read from
		/// it.
		/// </summary>
		private TradeOrderListDrawingSettings _settings;
		/// <summary>
		/// Supplies the display text for deal types, markets, conditions and statuses; non-header
		/// rows need it to be set.
		/// </summary>
		private IOrderItemFormatter _formatter;

		//一行目に表示する項目
		private ItemPosition _posIndex;
		/// <summary>
		/// Column slots. AdjustPositions fills in width and x, and a column whose width is 0 is
		/// skipped by DrawItem and by the hit tests in OnMouseMove.
		/// </summary>
		private ItemPosition _posBuyOrSell;
		private ItemPosition _posStock;
		private ItemPosition _posMarket;
		private ItemPosition _posKouza;
		private ItemPosition _posVolume;
		private ItemPosition _posTypeAndCondition;
		private ItemPosition _posTrigger;
		private ItemPosition _posTime;
		private ItemPosition _posTradeAmount;
		//二行目
		private ItemPosition _posStatus;
		private ItemPosition _posID;
		private ItemPosition _posSendReserved;
		private ItemPosition _posOrder;

		/// <summary>
		/// Icon layouts for the two action columns: one send icon for orders still being prepared,
		/// and a change and a cancel icon for orders already placed.
		/// </summary>
		private IconSetInfo _iconSetInfoForPreparing;
		private IconSetInfo _iconSetInfoForOrdered;

		//マウスが乗っているアイコン
		private int _hoveringItemIndex; //-1 or 0 origin index of item
		private int _hoveringIconIndex; //-1 or 0 origin index 

		/// <summary>
		/// Whether the pointer is on the multiple-trade marker of the hovered row; OnMouseMove
		/// compares the new state with this value to decide whether to show or hide the breakdown
		/// tooltip.
		/// </summary>
		private bool _hoveringMultipleTrade;
		/// <summary>
		/// A separate tooltip with an almost zero delay that lists each trade of a multiply-filled
		/// order.
		/// </summary>
		private System.Windows.Forms.ToolTip _multipleTradeInfoToolTip;

		/// <summary>
		/// Creates the control with no parent form, so ReloadPreference leaves opacity alone.
		/// </summary>
		public OrderListControl(){
			Init(null);
		}

		internal OrderListControl(OrderListForm f){
			Init(f);
		}

		/// <summary>
		/// The icon sets and tooltips are created here. Columns get their widths and x positions
		/// only later, when OnResize calls AdjustPositions.
		/// </summary>
		private void Init(OrderListForm f){
			_parentForm = f;

			BackColor = Color.Black;

			_iconSetInfoForPreparing = CreateIconSetForPreparingOrderItem();
			_iconSetInfoForOrdered = CreateIconSetForOrderedOrderItem();

			_hoveringItemIndex = -1;
			_hoveringItemIndex = -1;

			_multipleTradeInfoToolTip = new ToolTip();
			// A 1 ms delay makes the trade breakdown appear as soon as the pointer reaches the
			// marker.
			_multipleTradeInfoToolTip.InitialDelay = 1;

			// Only applies opacity and repaints, so calling it before the columns exist does not
			// touch them.
			ReloadPreference();

			_toolTip = new System.Windows.Forms.ToolTip();

			// Builds the column objects and applies the hidden-column preference; x positions stay
			// unset until the first resize.
			CreateItemPositions();
		}

		public TradeOrderListDrawingSettings Settings{
			get{
				return _settings;
			}
			set{
				_settings = value;
			}
		}

		public bool TestMode{
			get{
				return _testMode;
			}
			set{
				_testMode = value;
			}
		}

		public IOrderItemFormatter ItemFormatter{
			get{
				return _formatter;
			}
			set{
				_formatter = value;
			}
		}

		/// <summary>
		/// Replaces the list this control reads rows from; there is no repaint here.
		/// </summary>
		internal void SetContent(TradeOrderList value){
			_items = value;
		}

		/// <summary>
		/// Has the same effect as SetContent but is public, so tests can feed in their own order
		/// data.
		/// </summary>
		public void SetContentForTest(TradeOrderList value){
			_items = value;
		}

		/// <summary>
		/// Half-transparent view sets the parent form's opacity to 0.8, otherwise 1.0, and the
		/// control repaints only while it is visible.
		/// </summary>
		public override void ReloadPreference(){
			OrderingPreferences pref = VelnonexRoot.FixedPreferences.Ordering;
			if(_parentForm != null)
				_parentForm.Opacity = pref.HalfTransparentView ? 0.8 : 1.0;

			if(Visible)
				Invalidate();
		}

		/// <summary>
		/// Every resize recomputes column widths and positions from the new content width.
		/// </summary>
		protected override void OnResize(EventArgs e){
			base.OnResize(e);
			AdjustPositions(this.ContentWidth);
		}

		/// <summary>
		/// Forgets the hovered row and icon, so the next mouse move counts as a change and
		/// refreshes the cursor and tooltip.
		/// </summary>
		protected override void ResetInternalState(){
			_hoveringItemIndex = -1;
			_hoveringIconIndex = -1;
		}

		/// <summary>
		/// In test mode there is no parent form, so the document counts as complete.
		/// </summary>
		protected override VelnonexDocumentStatus GetDocumentStatus(){
			return _testMode ? VelnonexDocumentStatus.Complete : _parentForm.Document.DocumentStatus;
		}

		/// <summary>
		/// Adds one for the header row; for example, 3 orders give 4 rows, rows 1 to 3 mapping to
		/// _items[0] to _items[2].
		/// </summary>
		protected override int ItemCount {
			get {
				return _items != null ? _items.Count + 1 : 0;
			}
		}

		protected override int ItemHeight {
			get {
				return _settings.itemHeight.V;
			}
		}

		/// <summary>
		/// y is the top of the row. Any exception thrown while drawing is caught and ignored, so
		/// the rest of that row is simply left undrawn.
		/// </summary>
		protected override void DrawItem(int itemIndex, Graphics g, int y){
			try{
				bool isHeaderLine = itemIndex == 0;
				TradeOrderItem item = (isHeaderLine ? null : _items[itemIndex - 1]);

				// Vertical anchors inside the frame margin: y1 is the row middle, and yh1 and yh2
				// are the middles of the upper and lower halves. For example, with y = 0,
				// itemHeight 40 and frameMargin 4, the frame spans 4 to 36, so y1 = 20, yh1 = 12
				// and yh2 = 28.
				int y_framemargin = y + _settings.frameMargin.V;
				int y_itembottom = y + _settings.itemHeight.V - _settings.frameMargin.V;
				int y1 = (y_framemargin + y_itembottom) / 2;
				int yh1 = (y1 + y_framemargin) / 2; //半行目
				int yh2 = (y1 + y_itembottom) / 2; //半行目

				// Column delimiter lines stop 3 px short of the frame at the top and bottom.
				int y_delim_t = y_framemargin + 3;
				int y_delim_b = y_itembottom - 3;

				int rightmargin = 3; //右の文字と右端の間に最低限のスペースを空ける

				int rightX; //文字の右端座標
				Pen delimiterPen = _settings.delimiterColor.P;
				Pen framePen = _settings.frameColor.P;
				Rectangle rect;

				// The rounded frame is inset 2 px on every side, so neighbouring rows do not
				// touch.
				rect = new Rectangle(2, y + 2, this.ContentWidth - 4, _settings.itemHeight.V - 4);

				// Orders in a final status are shaded before the frame is drawn, so the frame
				// stays on top of the fill.
				if(!isHeaderLine && OrderingUtil.IsFinalStatus(item.OrderStatus, item.TransactionStatus))
					RoundRectUtil.Fill(g, _settings.finalStatusColor.B, rect, 4);

				RoundRectUtil.Draw(g, framePen, rect, 4);

				#region 留番
				if(_posIndex.width > 0){
					if(isHeaderLine)
						DrawStringUtil.MiddleCenter(g, "＃", _settings.labelFont.F, _settings.labelColor.B, _posIndex.center, y1);
					else{
						// Shows the shortcut label for the zero-based order index, the same index
						// that DoActionByNumericIndex takes.
						DrawStringUtil.MiddleCenter(g, FormatShortcutKey(itemIndex - 1), _settings.labelFont.F, _settings.labelColor.B, _posIndex.center, y1);
					}
				}
				#endregion

				#region 取引・取引区分

				if(_posBuyOrSell.width > 0){
					DrawDelimiter(g, delimiterPen, _posBuyOrSell.x, y_delim_t, y_delim_b);
					if(isHeaderLine)
						DrawStringUtil.MiddleCenter(g, "取引", _settings.largeLabelFont.F, _settings.labelColor.B, _posBuyOrSell.center, y1);
					else{
						Brush brush = (item.IsBuying ? _settings.buyColor.B : _settings.sellColor.B);

						// A derivative shows its trade description centered on one line; with a
						// special close, the description moves to the upper half and the SQ
						// settlement label goes below it.
						if(item.DealType == OrderDealType.Derivatives){ //先物OP//
							if(item.SpecialClose != SpecialOrderClose.None){ //ＳＱ決済
								DrawStringUtil.MiddleCenter(g, _formatter.FormatTradeDescription(item.DealType, item.LongShort, item.NewOrClose),
									_settings.largeLabelFont.F, brush, _posBuyOrSell.center, yh1);
								DrawStringUtil.MiddleCenter(g, "SQ決済", _settings.largeLabelFont.F, brush, _posBuyOrSell.center, yh2);
							}
							else{
								DrawStringUtil.MiddleCenter(g, _formatter.FormatTradeDescription(item.DealType, item.LongShort, item.NewOrClose),
									_settings.largeLabelFont.F, brush, _posBuyOrSell.center, y1);
							}
						}
						else{
							// For other deal types, the upper half shows the deal type category
							// (cash colour for Cash, the other colour otherwise). The lower half
							// shows either the trade description or a special close label.
							Brush voltatilityBrush;

							if(item.DealType == OrderDealType.Cash)
								voltatilityBrush = _settings.genbutsuColor.B;
							else
								voltatilityBrush = _settings.shinnyoColor.B;

							DrawStringUtil.MiddleCenter(g, _formatter.FormatOrderDealTypeCategory(item.DealType), _settings.labelFont.F, voltatilityBrush, _posBuyOrSell.center, yh1);

							if(item.SpecialClose != SpecialOrderClose.None){
								//--強制決済は単元未満株式、現引、現渡--
								string specialCloseLLL = (item.SpecialClose == SpecialOrderClose.Hakabu ?
									"単元未満株" : (item.SpecialClose == SpecialOrderClose.Genhiki ? "現引" : "現渡"));
								DrawStringUtil.MiddleCenter(g, specialCloseLLL, _settings.largeLabelFont.F, brush, _posBuyOrSell.center, yh2);
							}
							else{
								DrawStringUtil.MiddleCenter(g, _formatter.FormatTradeDescription(item.DealType, item.LongShort, item.NewOrClose),
									_settings.largeLabelFont.F, brush, _posBuyOrSell.center, yh2);
							}
						}
					}
				}
				#endregion

				#region 銘柄

				if(_posStock.width > 0){
					DrawDelimiter(g, delimiterPen, _posStock.x, y_delim_t, y_delim_b);

					if(isHeaderLine){
						DrawStringUtil.MiddleLeftWithClip(g, "銘柄", _settings.labelFont.F, _settings.labelColor.B, _posStock.x, y1, _posStock.width);
					}
					else{
						DrawStringUtil.MiddleLeftWithClip(g, item.Stock.Profile.Code, _settings.labelFont.F, _settings.labelColor.B, _posStock.x, yh1, _posStock.width);

						string name = item.Stock.Profile.Name;

						// Names longer than 5 characters switch to the smaller label font so more
						// of the name fits before clipping.
						Font font = (name.Length > 5 ? _settings.labelFont.F : _settings.largeLabelFont.F);
						DrawStringUtil.MiddleLeftWithClip(g, name, font, _settings.labelColor.B, _posStock.x, yh2, _posStock.width);
					}
				}
				#endregion

				#region 市場・有効期限

				if(_posMarket.width > 0){
					DrawDelimiter(g, delimiterPen, _posMarket.x, y_delim_t, y_delim_b);

					if(isHeaderLine){
						DrawStringUtil.MiddleCenter(g, "市場", _settings.labelFont.F, _settings.labelColor.B, _posMarket.center, yh1);
						DrawStringUtil.MiddleCenter(g, "信用区分", _settings.labelFont.F, _settings.labelColor.B, _posMarket.center, yh2);
					}
					else{
						// Cash orders take their market lines from MarketAsText. A single entry
						// goes on the upper half in stockColor, two entries fill both halves, and
						// null or any other length draws nothing.
						if(item.DealType == OrderDealType.Cash){ //現物
							string[] s = item.MarketAsText;

							if(s != null && s.Length == 1)
								DrawStringUtil.MiddleCenter(g, s[0], _settings.labelFont.F, _settings.stockColor.B, _posMarket.center, yh1);
							else if(s != null && s.Length == 2){
								DrawStringUtil.MiddleCenter(g, s[0], _settings.labelFont.F, _settings.labelColor.B, _posMarket.center, yh1);
								DrawStringUtil.MiddleCenter(g, s[1], _settings.labelFont.F, _settings.labelColor.B, _posMarket.center, yh2);
							}
						}
						else if(item.DealType == OrderDealType.Derivatives){ //先物OP
							DrawStringUtil.MiddleCenter(g, _formatter.FormatStockExchange(item.Stock.Market), _settings.labelFont.F, _settings.stockColor.B, _posMarket.center, yh1);
							DrawStringUtil.MiddleCenter(g, "--", _settings.labelFont.F, _settings.stockColor.B, _posMarket.center, yh2);
						}
						else{
							// With a special close, the market is replaced by "--" and only the
							// deal type is shown.
							if(item.SpecialClose != SpecialOrderClose.None){
								DrawStringUtil.MiddleCenter(g, "--", _settings.labelFont.F, _settings.stockColor.B, _posMarket.center, yh1);
								DrawStringUtil.MiddleCenter(g, _formatter.FormatOrderDealType(item.DealType), _settings.labelFont.F, _settings.stockColor.B, _posMarket.center, yh2);
							}
							else{
								DrawStringUtil.MiddleCenter(g, _formatter.FormatStockExchange(item.Stock.Market), _settings.labelFont.F, _settings.stockColor.B, _posMarket.center, yh1);
								DrawStringUtil.MiddleCenter(g, _formatter.FormatOrderDealType(item.DealType), _settings.labelFont.F, _settings.stockColor.B, _posMarket.center, yh2);
							}
						}
					}
				}
				#endregion

				#region 発注口座
				if(_posKouza.width > 0){
					DrawDelimiter(g, delimiterPen, _posKouza.x, y_delim_t, y_delim_b);
					if(isHeaderLine)
						DrawStringUtil.MiddleCenter(g, "口座", _settings.labelFont.F, _settings.labelColor.B, _posKouza.center, y1);
					else{
						// Derivative profiles have no account to show, so "--" is drawn.
						string s = (item.Stock.Profile is DerivativeStockProfile ? "--" : _formatter.FormatOrderKouza(item.Kouza));
						DrawStringUtil.MiddleCenter(g, s, _settings.labelFont.F, _settings.stockColor.B, _posKouza.center, y1);
					}
				}
				#endregion

				#region 注文数量

				if(_posVolume.width > 0){ //3行でやるのは(+_frameMargin)/3じゃなくて2行単位でやるってこと
					DrawDelimiter(g, delimiterPen, _posVolume.x, y_delim_t, y_delim_b);
					rightX = _posVolume.right - rightmargin;

					// The parameter y is reused as the text line for this column: the upper half
					// when a second line (header or partial fill) follows, otherwise the row
					// middle. No later section reads y again.
					y = (isHeaderLine || item.IsPartialTraded ? yh1 : y1);

					if(isHeaderLine)
						DrawStringUtil.MiddleRight(g, "数量", _settings.labelFont.F, _settings.labelColor.B, rightX, y);
					else{
						// With the ref overload, rightX carries on to the next call, so the unit
						// is placed at the right edge and the number is placed to the left of it.
						DrawStringUtil.MiddleRight(g, item.Stock.Profile.VolumeUnitString, _settings.labelFont.F, _settings.labelColor.B, ref rightX, y);
						DrawStringUtil.MiddleRight(g, item.Volume.ToString("N0"), _settings.numberFont.F, _settings.numberColor.B, ref rightX, y + _settings.numberFontYOffset.V);
					}

					// The second line starts again from the column's right edge.
					rightX = _posVolume.right - rightmargin;

					PartialTradeDisplay display = VelnonexRoot.FixedPreferences.Ordering.PartialTradeDisplay;
					if(isHeaderLine)
						DrawStringUtil.MiddleRight(g, (display == PartialTradeDisplay.TradedVolume ? "(約定数量)" : "(未約定数量)"), _settings.labelFont.F, _settings.labelColor.B, rightX, yh2);
					else if(item.IsPartialTraded){
						// The pieces are drawn right to left (unit with ")", then the number, then
						// "("), so the line reads as a bracketed quantity. For example, volume
						// 1,000 with 300 traded shows 700 unless the preference asks for the
						// traded volume.
						DrawStringUtil.MiddleRight(g, item.Stock.Profile.VolumeUnitString + ")", _settings.labelFont.F, _settings.labelColor.B, ref rightX, yh2); //単位

						int v = (display == PartialTradeDisplay.TradedVolume ? item.TradedVolume : item.Volume - item.TradedVolume); //約定数量の表示か未約定数量の表示か
						DrawStringUtil.MiddleRight(g, v.ToString("N0"), _settings.numberFont.F, _settings.numberColor.B, ref rightX, yh2 + _settings.numberFontYOffset.V);
						DrawStringUtil.MiddleRight(g, "(", _settings.labelFont.F, _settings.labelColor.B, ref rightX, yh2);
					}
				}
				#endregion

				#region 注文条件

				if(_posTypeAndCondition.width > 0){
					DrawDelimiter(g, delimiterPen, _posTypeAndCondition.x, y_delim_t, y_delim_b);
					rightX = _posTypeAndCondition.right - rightmargin;

					if(isHeaderLine){
						DrawStringUtil.MiddleRight(g, "注文条件", _settings.labelFont.F, _settings.labelColor.B, rightX, yh1);
						DrawStringUtil.MiddleRight(g, "平均約定単価", _settings.labelFont.F, _settings.labelColor.B, rightX, yh2);
					}
					else{
						// Special close orders skip the limit price and condition line; only the
						// average price can appear for them.
						if(item.SpecialClose == SpecialOrderClose.None){
							// The limit price is shown only when the condition needs one, and it
							// is converted with AdjustPriceI before formatting.
							if(OrderingUtil.IsSashineRequired(item.Condition)){
								DrawStringUtil.MiddleRight(g, "円", _settings.labelFont.F, _settings.labelColor.B, ref rightX, yh1);
								DrawStringUtil.MiddleRight(g, FormatPrice(item.AdjustPriceI(item.Sashine)), _settings.numberFont.F, _settings.numberColor.B, ref rightX, yh1 + _settings.numberFontYOffset.V);
							}

							if(item.Condition != OrderCondition.None)
								DrawStringUtil.MiddleRight(g, _formatter.FormatOrderCondition(item.Condition), _settings.labelFont.F, _settings.labelColor.B, ref rightX, yh1);
						}
						//平均約定単価
						double averagePrice = (item.ElementCount == 0 ? 0 : item.AverageTradePrice);

						if(averagePrice > 0){ //0なら表示しない
							rightX = _posTypeAndCondition.right - rightmargin;

							//複数回約定されていたら小さなアイコンを表示
							if(item.ElementCount > 1){
								Point iconLeftTop = new Point(rightX - MULTIPLETRADE_ICON_SIZE.Width, yh2 - MULTIPLETRADE_ICON_SIZE.Height / 2);
								// MousePosition is in screen coordinates, so it is converted to
								// client coordinates before testing it against the marker
								// rectangle; bitmap 2 is drawn instead of 1 while the pointer is
								// on it.
								bool mouseOver = (new Rectangle(iconLeftTop, MULTIPLETRADE_ICON_SIZE)).Contains(PointToClient(MousePosition));
								
								g.DrawImage(VelnonexRoot.CommonIcons.SmallCommandButtons.GetBitmap(mouseOver ? 2 : 1), iconLeftTop);

								rightX -= 20;
							}

							DrawStringUtil.MiddleRight(g, "円", _settings.labelFont.F, _settings.labelColor.B, ref rightX, yh2);
							DrawStringUtil.MiddleRight(g, FormatPriceAP(averagePrice, item.IsBuying),
								_settings.numberFont.F, _settings.numberColor.B, ref rightX, yh2 + _settings.numberFontYOffset.V);
						}
					}
				}
				#endregion

				#region 逆指値
				if(_posTrigger.width > 0){
					DrawDelimiter(g, delimiterPen, _posTrigger.x, y_delim_t, y_delim_b);

					if(isHeaderLine){
						DrawStringUtil.MiddleRight(g, "注文タイプ", _settings.labelFont.F, _settings.labelColor.B, _posTrigger.right, yh1);
						DrawStringUtil.MiddleRight(g, "逆指値条件", _settings.labelFont.F, _settings.labelColor.B, _posTrigger.right, yh2);
					}
					else{
						OrderTriggerType tt = item.TriggerType;

						// None shows the plain order label, LLL shows "--", and any other trigger
						// type is a stop order: UpperBreak reads "or above" and every other value
						// "or below".
						if(tt == OrderTriggerType.None){
							DrawStringUtil.MiddleCenter(g, "通常", _settings.labelFont.F, _settings.labelColor.B, _posTrigger.center, y1);
						}
						else if(tt == OrderTriggerType.LLL){
							DrawStringUtil.MiddleCenter(g, "--", _settings.labelFont.F, _settings.labelColor.B, _posTrigger.center, y1);
						}
						else{
							DrawStringUtil.MiddleRight(g, "逆指値", _settings.labelFont.F, _settings.labelColor.B, _posTrigger.right, yh1);

							rightX = _posTrigger.right;
							DrawStringUtil.MiddleRight(g, (tt == OrderTriggerType.UpperBreak ? "円以上" : "円以下"), _settings.labelFont.F, _settings.labelColor.B, ref rightX, yh2);
							DrawStringUtil.MiddleRight(g, FormatPrice(item.AdjustPriceI(item.TriggerPrice)), _settings.numberFont.F, _settings.numberColor.B, ref rightX, yh2 + _settings.numberFontYOffset.V);
						}
					}
				}
				#endregion

				#region 注文時刻・注文期間
				if(_posTime.width > 0){
					DrawDelimiter(g, delimiterPen, _posTime.x, y_delim_t, y_delim_b);

					if(isHeaderLine){
						DrawStringUtil.MiddleCenter(g, "発注時刻", _settings.labelFont.F, _settings.labelColor.B, _posTime.center, yh1);
						DrawStringUtil.MiddleCenter(g, "有効期限", _settings.labelFont.F, _settings.labelColor.B, _posTime.center, yh2);
					}
					else{
						// When OrderTime is null the upper half is left blank; the validity line
						// is still drawn.
						if(item.OrderTime != null)
							DrawStringUtil.MiddleLeftWithClip(g, FormatOrderDateTime(item.OrderDate, item.OrderTime), _settings.labelFont.F, _settings.labelColor.B, _posTime.x, yh1, _posTime.width);

						string limitDateTime;
						// Without an explicit limit date, Today gives the same-day label and any
						// other LimitDate value gives the week-end label; an explicit date is
						// shown as MM/DD followed by a suffix.
						if(item.LimitDateValue == null)
							limitDateTime = (item.LimitDate == OrderLimitDate.Today ? "当日" : "週末");
						else
							limitDateTime = BDate.FormatMMDD(item.LimitDateValue) + "まで";

						DrawStringUtil.MiddleLeftWithClip(g, limitDateTime, _settings.labelFont.F, _settings.labelColor.B, _posTime.x, yh2, _posTime.width);
					}
				}
				#endregion

				#region 約定代金

				if(_posTradeAmount.width > 0){
					DrawDelimiter(g, delimiterPen, _posTradeAmount.x, y_delim_t, y_delim_b);
					rightX = _posTradeAmount.right - rightmargin;

					if(isHeaderLine)
						DrawStringUtil.MiddleRight(g, "約定代金", _settings.labelFont.F, _settings.labelColor.B, rightX, y1);
					else if(item.LastTradeItem != null){
						DrawStringUtil.MiddleRight(g, "円", _settings.labelFont.F, _settings.labelColor.B, ref rightX, y1);
						DrawStringUtil.MiddleRight(g, item.TotalTradeAmount.ToString("N0"), _settings.numberFont.F, _settings.numberColor.B, ref rightX, y1 + _settings.numberFontYOffset.V);
					}
				}
				#endregion

				#region 注文状況
				if(_posStatus.width > 0){
					DrawDelimiter(g, delimiterPen, _posStatus.x, y_delim_t, y_delim_b);

					if(isHeaderLine)
						DrawStringUtil.MiddleCenter(g, "状態", _settings.labelFont.F, _settings.labelColor.B, _posStatus.center, y1);
					else{
						string statusMessage = item.OrderStatusMessage; //サーバからきたコメント

						// The status sits in the row middle unless a server message exists; then
						// it moves to the upper half and the message takes the lower half.
						int yy = (String.IsNullOrEmpty(statusMessage) ? y1 : yh1);

						Brush b = (item.OrderStatus == OrderStatus.Preparing ? _settings.reserveColor.B : _settings.labelColor.B);
						DrawStringUtil.MiddleCenter(g, _formatter.FormatOrderStatus(item.OrderStatus, item.TransactionStatus), _settings.labelFont.F, b, _posStatus.center, yy);

						if(!String.IsNullOrEmpty(statusMessage))
							DrawStringUtil.MiddleCenter(g, statusMessage, _settings.labelFont.F, _settings.labelColor.B, _posStatus.center, yh2);
					}
				}
				#endregion

				#region 注文一意番号
				if(_posID.width > 0){
					DrawDelimiter(g, delimiterPen, _posID.x, y_delim_t, y_delim_b);

					if(isHeaderLine)
						DrawStringUtil.MiddleCenter(g, "番号", _settings.labelFont.F, _settings.labelColor.B, _posID.center, y1);
					else{
						DrawStringUtil.MiddleCenter(g, item.UniqueStringEx, _settings.labelFont.F, _settings.labelColor.B, _posID.center, y1);
					}
				}
				#endregion

				#region 発注(新規・返済・取消の)アイコン
				if(_posSendReserved.width > 0){
					DrawDelimiter(g, delimiterPen, _posSendReserved.x, y_delim_t, y_delim_b);

					if(isHeaderLine)
						DrawStringUtil.MiddleCenter(g, "発注", _settings.labelFont.F, _settings.labelColor.B, _posSendReserved.center, y1);
					else if(item.OrderStatus == OrderStatus.Preparing){
						_iconSetInfoForPreparing.Draw(g, _posSendReserved.center, y1);
					}
				}
				#endregion //発注アイコン

				#region 注文修正・取消アイコン
				if(_posOrder.width > 0){
					DrawDelimiter(g, delimiterPen, _posOrder.x, y_delim_t, y_delim_b);

					if(isHeaderLine)
						DrawStringUtil.MiddleCenter(g, "変更/取消", _settings.labelFont.F, _settings.labelColor.B, _posOrder.center, y1);
					else{
						// Change and cancel icons are drawn only for orders that are not Locked
						// and whose status and transaction status allow cancelling. OnMouseMove
						// and OnMouseUp test the same conditions, so a click can only land on an
						// icon that is shown.
						if(item.OrderRestriction != OrderRestriction.Locked){
							OrderStatus os = item.OrderStatus;

							if(OrderingUtil.CanCancellableStatus(os, item.TransactionStatus)){
								_iconSetInfoForOrdered.Draw(g, _posOrder.center, y1);
							}
						}
					}
				}
				#endregion //注文修正取消アイコン
			}
			catch(Exception){
			}
		}

		/// <summary>
		/// ip.x and ip.y are relative to the hovered row, so icon offsets are measured from the
		/// column center and from half the row height. The send icon is tested first, then the
		/// change and cancel icons, then the multiple-trade marker, each only when nothing earlier
		/// was hit.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e){
			base.OnMouseMove(e);

			VelnonexListControl.ItemAndPoint ip = this.GetPointInItem(e.X, e.Y);
			int itemIndex = ip.itemIndex;

			int iconIndex = -1;
			IconSetInfo iconSetInfo = null;

			bool hoveringMT = false;

			// Only order rows are hit-tested; the header row 0 and positions outside any row are
			// skipped.
			if(itemIndex > 0){
				TradeOrderItem item = _items[itemIndex - 1];

				if(item.OrderStatus == OrderStatus.Preparing && _posSendReserved.width > 0){
					iconSetInfo = _iconSetInfoForPreparing;

					iconIndex = iconSetInfo.FindHoveringIndex(ip.x - _posSendReserved.center, ip.y - this.ItemHeight / 2);
				}

				if(iconIndex == -1 && OrderingUtil.CanCancellableStatus(item.OrderStatus, item.TransactionStatus) &&
					item.OrderRestriction != OrderRestriction.Locked && _posOrder.width > 0){
					iconSetInfo = _iconSetInfoForOrdered;

					iconIndex = iconSetInfo.FindHoveringIndex(ip.x - _posOrder.center, ip.y - this.ItemHeight / 2);
				}

				if(iconIndex == -1 && item.ElementCount > 1 && _posTypeAndCondition.width > 0){
					Point lefttop = new Point(_posTypeAndCondition.right - MULTIPLETRADE_ICON_SIZE.Width - 4, this.ItemHeight / 2 - MULTIPLETRADE_ICON_SIZE.Height / 2);
					hoveringMT = (new Rectangle(lefttop, MULTIPLETRADE_ICON_SIZE)).Contains(ip.x, ip.y);
				}
			}

			// Two separate change flags: one drives the cursor and icon tooltip, the other drives
			// the trade breakdown. A move within the same icon or the same marker state therefore
			// does nothing.
			bool hoveringItemChanged = _hoveringItemIndex != itemIndex || _hoveringIconIndex != iconIndex;
			bool hoveringMTChanged = _hoveringItemIndex != itemIndex || _hoveringMultipleTrade != hoveringMT;

			if(hoveringItemChanged){
				Cursor = (iconIndex != -1 ? Cursors.Hand : Cursors.Default);
				_hoveringItemIndex = itemIndex;
				_hoveringIconIndex = iconIndex;

				if(iconIndex < 0)
					_toolTip.SetToolTip(this, null);
				else{
					IconPosition hovering = iconSetInfo.GetAt(iconIndex);
					_toolTip.SetToolTip(this, hovering.toolTipText);
				}
			}

			// Orders with more trades than MaxTradeElementForToolTip get a DetailedTradeList popup
			// instead of the tooltip; the tooltip is shown for 3,600,000 ms, which is one hour.
			if(hoveringMTChanged){
				if(hoveringMT){
					TradeOrderItem item = _items[itemIndex - 1];
					if(item.ElementCount > VelnonexRoot.FixedPreferences.Ordering.MaxTradeElementForToolTip){
						DetailedTradeList tip = new DetailedTradeList();
						tip.Popup(item, this.PointToScreen(e.Location));
					}
					else{
						_multipleTradeInfoToolTip.Active = true;
						_multipleTradeInfoToolTip.Show(FormatMultipleTradeInfoText(item), this, e.Location, 3600000);
					}
				}
				else
					_multipleTradeInfoToolTip.Active = false;

				// Repainting redraws the marker in its hovered or normal bitmap.
				Invalidate();

				_hoveringItemIndex = itemIndex;
				_hoveringMultipleTrade = hoveringMT;
			}
		}

		/// <summary>
		/// Builds one line per trade, "HH:MM price円 volume unit", with lines joined by CRLF. For
		/// example, two fills of 100 shares at 1,500 give two such lines, each ending in the volume
		/// unit string.
		/// </summary>
		private string FormatMultipleTradeInfoText(TradeOrderItem item){
			StringBuilder buf = new StringBuilder();
			string unit = item.Stock.Profile.VolumeUnitString;

			foreach(TradeOrderItem.Element elm in item.Trades){
				if(buf.Length > 0)
					buf.Append("\r\n");

				buf.Append(BTime.FormatHHMM(elm.Time)).Append(" ");
				buf.Append(FormatPrice(item.AdjustPriceI(elm.Price))).Append("円").Append(" ");
				buf.Append(elm.Volume.ToString("N0")).Append(unit);
			}

			return buf.ToString();
		}

		/// <summary>
		/// A left click repeats the hit tests from OnMouseMove at the release point, and Locked
		/// orders ignore it. A preparing order not clicked on its send icon falls through, so its
		/// change and cancel icons still work if CanCancellableStatus allows them. Night-session
		/// (PTSOrder non-zero) and transient-profile orders only get a warning, and a right click
		/// opens the column visibility menu.
		/// </summary>
		protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e){
			base.OnMouseUp(e);

			if(e.Button == MouseButtons.Left){
				VelnonexListControl.ItemAndPoint ip = this.GetPointInItem(e.X, e.Y);
				int itemIndex = ip.itemIndex;

				if(itemIndex > 0){
					TradeOrderItem item = _items[itemIndex - 1];

					if(item.OrderRestriction == OrderRestriction.Locked) //シマのオーダーリミットで変更取消NGな場合
						return;

					int iconIndex;
					OrderStatus status = item.OrderStatus;

					if(status == OrderStatus.Preparing){
						iconIndex = _iconSetInfoForPreparing.FindHoveringIndex(ip.x - _posSendReserved.center, ip.y - this.ItemHeight / 2);

						if(iconIndex == 0){
							SendReservedOrder(item);
							return;
						}
					}

					if(OrderingUtil.CanCancellableStatus(status, item.TransactionStatus)){
						iconIndex = _iconSetInfoForOrdered.FindHoveringIndex(ip.x - _posOrder.center, ip.y - this.ItemHeight / 2);

						if(iconIndex >= 0 && item.PTSOrder != 0){ //夜間取引の注文の場合
							BUtil.ShowWarningMessageBox("夜間取引の注文は会員サイトをご利用ください。");
							return;
						}
						if(iconIndex >= 0 && item.Stock.Profile.IsTransient){ //ISになんか合併とか株式分割とかの特殊債を取引するとエラーがでるらしい
							BUtil.ShowWarningMessageBox("選択した銘柄の注文は会員サイトをご利用ください。");
							return;
						}
						else if(iconIndex == 0){
							ShowChangeOrderForm(item);
							return;
						}
						else if(iconIndex == 1){
							CancelOrder(item);
							return;
						}
					}
				}
			}
			else if(e.Button == MouseButtons.Right){
				ShowVisibleConfigContextMenu();
			}
		}

		/// <summary>
		/// Saves the new hidden-column list to preferences, lays out the columns again, lets the
		/// parent form update its width information, and repaints.
		/// </summary>
		protected override void OnVisibleConfigChanged(){
			VelnonexRoot.FixedPreferences.Ordering.OrderListHiddenColumns = this.FormatHiddenColumns();
			AdjustPositions(ContentWidth);
			_parentForm.AdjustWidthInfo();
			this.Invalidate();
		}

		/// <summary>
		/// index is zero-based into _items, not a row number; the change form opens only for orders
		/// whose status allows cancelling, and out-of-range indexes do nothing.
		/// </summary>
		public override void DoActionByNumericIndex(int index){
			if(index >= 0 && index < _items.Count){
				TradeOrderItem item = _items[index];
				if(OrderingUtil.CanCancellableStatus(item.OrderStatus, item.TransactionStatus))
					ShowChangeOrderForm(item);
			}
		}

		/// <summary>
		/// A prepared order reopens the order form as a new or close entry depending on NewOrClose.
		/// A placed order opens as a change, unless it is Locked or CancelOnly, in which case only
		/// a warning is shown.
		/// </summary>
		private void ShowChangeOrderForm(TradeOrderItem item){
			OrderFormParameter param;

			if(item.OrderStatus == OrderStatus.Preparing){
				if(item.NewOrClose == OrderNewClose.New) //事前入力注文
					param = OrderFormParameter.ForNewPosition(item);
				else
					param = OrderFormParameter.ForClosePosition(item);
			}
			else{
				if(item.OrderRestriction == OrderRestriction.Locked || item.OrderRestriction == OrderRestriction.CancelOnly){
					BUtil.ShowWarningMessageBox("この注文は変更できません。");
					return;
				}

				param = OrderFormParameter.ForChangeOrder(item);
			}

			((OrderingPlugin)OrderingPlugin.Instance).Commands.OpenOrderFormCommand(this.CastCommandTarget(), param);

		}

		/// <summary>
		/// Prepared orders are removed locally and the derivative or stock order event fires, so
		/// listeners refresh. Placed orders need a PIN and a server cancel. In every case that does
		/// not return early, the cursor is reset and the control repaints, including after an
		/// exception.
		/// </summary>
		private void CancelOrder(TradeOrderItem item){
			try{
				if(item.OrderStatus == OrderStatus.Preparing){
					VelnonexRoot.OrderDataProvider.RemoveReservedOrder(item);

					if(item.Stock.Profile.IsDerivative)
						VelnonexRoot.OrderDataProvider.DerivativeOrder.CallEventDelegates(); //event
					else
						VelnonexRoot.OrderDataProvider.StockOrder.CallEventDelegates(); //event
				}
				else{
					string pinCode = null;

					if(item.OrderRestriction == OrderRestriction.Locked){ //シマのオーダーリミットで変更取消NGな場合
						BUtil.ShowWarningMessageBox("この注文は取り消しできません。");
						return;
					}

					// The confirmation dialog appears when the preference asks for it or no
					// verified PIN is saved. On OK it supplies the PIN and stores the dialog's
					// checkbox back into the preference, and closing it any other way aborts the
					// cancel.
					if(VelnonexRoot.FixedPreferences.Ordering.ShowOrderConfirmDialog || !VelnonexRoot.FixedPreferences.PinCodeVerified){
						if(!VelnonexRoot.FixedPreferences.Ordering.ShowOrderConfirmDialog && !VelnonexRoot.FixedPreferences.PinCodeVerified)
							BUtil.ShowWarningMessageBox("取引暗証番号未入力のため確認画面を表示します。");

						using(OrderConfirmDialog dialog = new OrderConfirmDialog("取消確認", item, true, "取消")){
							if(dialog.ShowDialog(_parentForm) == DialogResult.OK){
								pinCode = dialog.PinCode;
								VelnonexRoot.FixedPreferences.Ordering.ShowOrderConfirmDialog = dialog.ShowConfirmDialogChecked;
							}
							else
								return;
						}
					}

					// Without a PIN from the dialog, the saved verified PIN is used, and the
					// cancel stops silently if there is none.
					if(pinCode == null && !GetPinCode(out pinCode))
						return;

					VelnonexRoot.OrderDataProvider.SendCancelOrder(item, pinCode);

					// The item is marked Cancelled and Lock locally only after SendCancelOrder
					// returns without throwing.
					item.OrderStatus = OrderStatus.Cancelled;
					item.TransactionStatus = OrderTransactionStatus.Lock;
				}
			}
			catch(IllegalOrderException ex){
				BUtil.ShowWarningMessageBox(ex.Message);
			}
			catch(VelnonexException ex){
				RuntimeUtil.ReportException(ex);
			}
			catch(Exception ex){
				RuntimeUtil.ReportException(ex);
			}

			Cursor = Cursors.Default;
			this.Invalidate();
		}

		/// <summary>
		/// Sends a prepared order to the server, using the same confirmation and PIN rules as
		/// CancelOrder. Non-cash close orders go through SendSpecifiedElementCloseOrder and
		/// everything else through SendNewOrCloseOrder. The reserved entry is removed only after a
		/// send that did not throw, so a failed send leaves it in the list.
		/// </summary>
		private void SendReservedOrder(TradeOrderItem item){
			try{
				string pinCode = null;
				if(VelnonexRoot.FixedPreferences.Ordering.ShowOrderConfirmDialog || !VelnonexRoot.FixedPreferences.PinCodeVerified){
					if(!VelnonexRoot.FixedPreferences.Ordering.ShowOrderConfirmDialog && !VelnonexRoot.FixedPreferences.PinCodeVerified)
						BUtil.ShowWarningMessageBox("取引暗証番号未入力のため確認画面を表示します。");

					DialogResult dr;
					using(OrderConfirmDialog confirm = new OrderConfirmDialog("発注確認", item, true, "")){
						// The PIN is read before the dialog is disposed; it is used only if the
						// result is OK.
						dr = confirm.ShowDialog(this);
						pinCode = confirm.PinCode;
					}

					if(dr != DialogResult.OK)
						return;
				}

				if(pinCode == null && !GetPinCode(out pinCode)) //キャンセルされた
					return;

				// The wait cursor is set only once a PIN is in hand, and it is reset after the try
				// block whether or not the send succeeded.
				Cursor = Cursors.WaitCursor;

				if(item.NewOrClose == OrderNewClose.Close && item.DealType != OrderDealType.Cash)
					VelnonexRoot.OrderDataProvider.SendSpecifiedElementCloseOrder(item, pinCode);
				else
					VelnonexRoot.OrderDataProvider.SendNewOrCloseOrder(item, pinCode);

				VelnonexRoot.OrderDataProvider.RemoveReservedOrder(item);

				//エラーがなければ成功。失敗していたら例外が出ている
			}
			catch(IllegalOrderException ex){
				BUtil.ShowWarningMessageBox(ex.Message);
			}
			catch(VelnonexException ex){
				RuntimeUtil.ReportException(ex);
			}
			catch(Exception ex){
				RuntimeUtil.ReportException(ex);
			}
			
			Cursor = Cursors.Default;
			this.Invalidate();
		}

		/// <summary>
		/// 保存済みの取引暗証番号を取得する(検証済みでなければfalseを返す)
		/// </summary>
		private bool GetPinCode(out string pinCode){
			if(VelnonexRoot.FixedPreferences.PinCodeVerified){ //この場合はココ以外で入力されて保存されていて、ダイアログは出ていない
				pinCode = VelnonexRoot.FixedPreferences.SavedPinCode;
				return true;
			}
			else{
				pinCode = null;
				return false;
			}
		}

		/// <summary>
		/// The order of _itemPositions sets the left-to-right column order, because AdjustPositions
		/// chains each column's x from the previous one; the hidden-column preference is applied
		/// once the array exists.
		/// </summary>
		private void CreateItemPositions(){
			_posIndex = new ItemPosition("番号", 32, true, true);
			_posStock = new ItemPosition("銘柄", 120, true, true);
			_posStatus = new ItemPosition("状態", 80, true, true);
			_posOrder = new ItemPosition("変更/取消", 72, true, true);
			_posSendReserved = new ItemPosition("発注", 36, true, true);

			_posBuyOrSell = new ItemPosition("取引", 60, true, true); //表示単位が2行的な感じがするので
			_posVolume = new ItemPosition("数量", 108, true, false);
			_posTypeAndCondition = new ItemPosition("注文条件/平均約定単価", 124, true, false);
			_posTrigger = new ItemPosition("注文タイプ/逆指値条件", 112, true, false);
			_posMarket = new ItemPosition("市場/信用区分", 60, true, false);
			_posKouza = new ItemPosition("口座", 52, true, false);
			_posTime = new ItemPosition("発注時刻/有効期限", 80, true, false);
			_posTradeAmount = new ItemPosition("約定代金", 150, false, false);
			_posID = new ItemPosition("注文番号", 48, false, false);

			_itemPositions = new ItemPosition[]{_posIndex, _posBuyOrSell, _posStock, _posMarket, _posKouza,
											   _posVolume, _posTypeAndCondition, _posTrigger, _posTime, _posTradeAmount,
											   _posStatus, _posID, _posSendReserved, _posOrder};

			AdjustItemPositionVisibility(VelnonexRoot.FixedPreferences.Ordering.OrderListHiddenColumns);
		}

		/// <summary>
		/// Widths are requested in a sequence that differs from the display order in
		/// _itemPositions. Any width left over goes to the stock and trade amount columns. Then x
		/// is laid out left to right from 0, each column starting at the previous column's right
		/// edge.
		/// </summary>
		private void AdjustPositions(int width){
			ItemPositionAlloc alloc = new ItemPositionAlloc();
			alloc.remain = width;

			SetFixedPositionWidth(_posIndex, ref alloc);
			SetFixedPositionWidth(_posStock, ref alloc);
			SetFixedPositionWidth(_posStatus, ref alloc);
			SetFixedPositionWidth(_posOrder, ref alloc);
			SetFixedPositionWidth(_posSendReserved, ref alloc);
			SetFixedPositionWidth(_posBuyOrSell, ref alloc);
			SetFixedPositionWidth(_posVolume, ref alloc);
			SetFixedPositionWidth(_posTypeAndCondition, ref alloc);
			SetFixedPositionWidth(_posTrigger, ref alloc);
			SetFixedPositionWidth(_posMarket, ref alloc);
			SetFixedPositionWidth(_posKouza, ref alloc);
			SetFixedPositionWidth(_posTime, ref alloc);
			SetFixedPositionWidth(_posTradeAmount, ref alloc);
			SetFixedPositionWidth(_posID, ref alloc);

			if(alloc.remain > 0)
				AdjustRemainingWidth2(_posStock, _posTradeAmount, alloc.remain);

			_itemPositions[0].x = 0;

			for(int i = 1 ; i < _itemPositions.Length ; i++){
				_itemPositions[i].x = _itemPositions[i - 1].right;
			}

			_omittedItemExists = alloc.omitted_flag;
		}

		/// <summary>
		/// The single send icon is shifted left by half the icon width around the column center;
		/// for example, a 16 px icon gives an offset of -8.
		/// </summary>
		private static IconSetInfo CreateIconSetForPreparingOrderItem(){
			IconList il = OrderingPlugin.OrderingIcons;
			int dx = il.IconSize.Width / 2;

			IconSetInfo info = new IconSetInfo(il, new IconPosition[]{
				new IconPosition(9, - dx, "発注"),
			});

			return info;
		}

		/// <summary>
		/// The change and cancel icons sit either side of the column center with a 2 px gap; for
		/// example, a 16 px icon gives offsets of -17 and 1.
		/// </summary>
		private static IconSetInfo CreateIconSetForOrderedOrderItem(){
			IconList il = OrderingPlugin.OrderingIcons;
			int dx = il.IconSize.Width / 2;

			IconSetInfo info = new IconSetInfo(il, new IconPosition[]{
				new IconPosition(10, - 2 * dx - 1, "変更"),
				new IconPosition(11, 1, "取り消し")
			});

			return info;
		}

		/// <summary>
		/// Keeps two decimals, rounding up for buys and down for sells, and drops the decimals when
		/// they are zero. For example, 1234.561 gives 123456.1, which ceils to 123457 for a buy
		/// ("1,234.57") and floors to 123456 for a sell ("1,234.56"); 1500.0 gives "1,500".
		/// </summary>
		private static string FormatPriceAP(double value, bool buying){
			double vv = value * 100.0;
			vv = (buying ? Math.Ceiling(vv) : Math.Floor(vv));
			double ipart = Math.Truncate(vv / 100.0);
			int dpart = (int)Math.Round((vv - ipart * 100.0));

			if(dpart == 0)
				return ((long)ipart).ToString("N0");
			else
				return String.Format("{0:N0}.{1:D2}", ipart, dpart);
		}

		/// <summary>
		/// Whole prices with group separators in the current culture, e.g. 12345 becomes "12,345".
		/// </summary>
		private static string FormatPrice(int value){
			return value.ToString("N0");
		}

		/// <summary>
		/// The month and day are prefixed only when the order date differs from the current
		/// ordering date; a null date gives the time alone.
		/// </summary>
		private static string FormatOrderDateTime(BDate date, BTime time){
			string mmdd = null;

			if(date != null && date.AsInt() != VelnonexRoot.DataSourceHost.GetCurrentOrderingDate()){
				mmdd = BDate.FormatMMDD(date);
			}

			string hhmm = BTime.FormatHHMM(time);

			if(mmdd != null)
				return mmdd + " " + hhmm;
			else
				return hhmm;
		}
	}
}
