/*
 * Draws the held trade positions as framed rows of column cells and lets the user open a
 * close-position order from an icon in the order column or from a numeric shortcut. Row 0 is a
 * header and row n shows _items[n - 1]; DrawItem, OnMouseMove and OnMouseUp all share that offset
 * of one. Columns are built once in CreateItemPositions. AdjustPositions then gives out widths in
 * priority order and chains x positions on every resize or column-visibility change.
 * GetIconSetInfoFor decides, for drawing, hovering and clicking alike, whether a row has an order
 * icon. No rows appear until SetContent supplies a list.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Brarevan;

using Velnonex.Drawing;
using Velnonex.Environment;
using Velnonex.Forms;
using Velnonex.Ordering.Channel;
using Velnonex.Plugin;
using Velnonex.Values;

namespace Velnonex.Ordering.Sec {
	public class PositionListControl : VelnonexListControl {
		private PositionListForm			_parentForm;
		private bool						_testMode;
		private ToolTip						_toolTip;
		
		private TradePositionList			_items;
		private PositionListDrawingSettings	_settings;
		private IOrderItemFormatter			_formatter;

		/// <summary>
		/// Per-column layout; DrawItem skips every column whose width is 0, so hidden or
		/// squeezed-out columns draw nothing.
		/// </summary>
		private ItemPosition _posIndex;
		private ItemPosition _posType;
		private ItemPosition _posStock;
		private ItemPosition _posMarket;
		private ItemPosition _posKouza;
		private ItemPosition _posVolume;
		private ItemPosition _posPrice;
		private ItemPosition _posTatebi;
		private ItemPosition _posKeihi;
		private ItemPosition _posProfitAmount;
		private ItemPosition _posOrder;

		/// <summary>
		/// Built once in Init; each set holds a single icon shared by every row of its kind.
		/// </summary>
		private IconSetInfo		_iconSetInfoForGenbutsu;
		private IconSetInfo		_iconSetInfoForShinnyo;

		// マウスを被せているアイテム番号
		private int				_hoveringItemIndex;
		/// <summary>
		/// Icon index under the mouse within the row's icon set, -1 when none. Together with
		/// _hoveringItemIndex it lets OnMouseMove change the tooltip and cursor only when the
		/// target changes.
		/// </summary>
		private int				_hoveringIconIndex;

		/// <summary>
		/// With no parent form, TestMode must be set before painting, because GetDocumentStatus
		/// otherwise reads _parentForm.Document.
		/// </summary>
		public PositionListControl() {
			Init(null);
		}
		
		internal PositionListControl(PositionListForm f) {
			Init(f);
		}

		private void Init(PositionListForm f) {
			// Assigned before ReloadPreference, which changes the parent's opacity only when a
			// parent is present.
			_parentForm = f;
			_toolTip = new ToolTip();
			
			BackColor = Color.Black;
			
			_iconSetInfoForGenbutsu	= CreateIconSetForGenbutsu();
			_iconSetInfoForShinnyo	= CreateIconSetForShinyo();
			
			// -1 means no row is hovered.
			_hoveringItemIndex = -1;
			_hoveringItemIndex = -1;
			
			ReloadPreference();
			// Reads the hidden-column preference, so the columns exist with their visibility
			// applied before the first resize lays them out.
			CreateItemPositions();
		}
		
		public bool TestMode {get{return _testMode;} set{_testMode = value;}}
		public PositionListDrawingSettings Settings {get{return _settings;} set{_settings = value;}}
		public IOrderItemFormatter ItemFormatter {get{return _formatter;} set{_formatter = value;}}

		internal void SetContent(TradePositionList value) {
			// Only stores the list reference; nothing here triggers a repaint.
			_items = value;
		}
		
		public void SetContentForTest(TradePositionList value) {
			_items = value;
		}
		
		public override void ReloadPreference() {
			OrderingPreferences op = VelnonexRoot.FixedPreferences.Ordering;

			if (_parentForm != null) {
				// The parent window becomes 80% opaque when the half-transparent preference is on,
				// and fully opaque otherwise.
				_parentForm.Opacity = op.HalfTransparentView ? 0.8 : 1; 
			}
		}
		
		protected override void OnResize(EventArgs e) {
			base.OnResize (e);
			AdjustPositions(ContentWidth);
		}

		protected override void ResetInternalState() {
			_hoveringItemIndex = -1;
			_hoveringIconIndex = -1;
		}

		protected override VelnonexDocumentStatus GetDocumentStatus() {
			// Test mode reports Complete without touching the parent form.
			return _testMode ? VelnonexDocumentStatus.Complete : _parentForm.Document.DocumentStatus;
		}
		
		protected override int ItemCount {get{
			// One extra row for the header: 3 positions give 4 rows. With a null list there are 0
			// rows, not even the header.
			return (_items != null) ? (_items.Count + 1) : 0;
		}}
		
		protected override int ItemHeight {get{
			return _settings.itemHeight.V;
		}}
		
		/// <summary>
		/// Any exception thrown while drawing is caught and dropped, so a failing row simply stops
		/// drawing at that point. For example, y = 0, itemHeight 40 and frameMargin 2 give top 2,
		/// bottom 38, middle 20, upperMiddle 11 and lowerMiddle 29, the three text lines used
		/// below.
		/// </summary>
		protected override void DrawItem(int itemIndex, Graphics g, int y) {
			try {
				
			bool isFirstRow		 = (itemIndex == 0);
			TradePositionItem item = isFirstRow ? null : _items[itemIndex - 1];
			int top				 = y + _settings.frameMargin.V;
			int bottom			 = y + _settings.itemHeight.V - _settings.frameMargin.V;
			int middle			 = (top + bottom)/2;
			int upperMiddle		 = (middle + top)/2;
			int lowerMiddle		 = (middle + bottom)/2;
			// Delimiter lines run from 3 px inside top to 3 px inside bottom; h is the horizontal
			// text padding inside a cell.
			int uly				 = top + 3;
			int lry				 = bottom - 3;
			int h				 = 3;
			int px;
			Pen delimitColorPen	 = _settings.delimiterColor.P;
			Pen frameColorPen	 = _settings.frameColor.P;
			
			// 枠を描く
			RoundRectUtil.Draw(g, frameColorPen, new Rectangle(2, y + 2, this.ContentWidth - 4, _settings.itemHeight.V - 4), 4);
			
			// 順番号
			if ( _posIndex.width > 0 ) {
				if (isFirstRow) {
					DrawStringUtil.MiddleCenter(g, "＃", _settings.labelFont.F, _settings.labelColor.B, _posIndex.center, middle);
				} else {
					// Labels use the zero-based item index, the same numbering
					// DoActionByNumericIndex uses to pick _items[index].
					DrawStringUtil.MiddleCenter(g, FormatShortcutKey(itemIndex - 1), _settings.labelFont.F, _settings.labelColor.B, _posIndex.center, middle);
				}
			}
			
			// 種別
			Brush typeBrush;
			if (_posType.width > 0) {
				DrawDelimiter(g, delimitColorPen, _posType.x, uly, lry);
				if (isFirstRow) {
					DrawStringUtil.MiddleCenter(g, "種別", _settings.largeLabelFont.F, _settings.labelColor.B, _posType.center, middle);
				} else {
					// Genbutsu items use one color; all other deal types are colored by buy or
					// sell direction.
					if (item.DealType == OrderDealType.Genbutsu) {
						typeBrush = _settings.genbutsuColor.B;
					} else {
						typeBrush = (item.LongShort == LongShort.Buy) ? _settings.creditBuyColor.B : _settings.creditSellColor.B;
					}
					DrawStringUtil.MiddleCenter(g, _formatter.FormatPosition(item.DealType, item.LongShort), _settings.largeLabelFont.F, typeBrush, _posType.center, middle);
				}
			}
			
			// 銘柄
			if (_posStock.width > 0) {
				DrawDelimiter(g, delimitColorPen, _posStock.x, uly, lry);
				if (isFirstRow) {
					DrawStringUtil.MiddleLeftWithClip(g, "銘柄", _settings.labelFont.F, _settings.labelColor.B, _posStock.x, middle, _posStock.width);
				} else {
					DrawStringUtil.MiddleLeftWithClip(g, item.Stock.Profile.Code, _settings.labelFont.F, _settings.labelColor.B, _posStock.x, upperMiddle, _posStock.width);
					string name = item.Stock.Profile.Name;
					// Names longer than five characters switch from largeLabelFont to labelFont;
					// both code and name are clipped to the column width.
					Font f		= name.Length > 5 ? _settings.labelFont.F : _settings.largeLabelFont.F;
					DrawStringUtil.MiddleLeftWithClip(g, name, f, _settings.labelColor.B, _posStock.x, lowerMiddle, _posStock.width);
				}
			}
			
			// 市場/期限
			if (_posMarket.width > 0) {
				DrawDelimiter(g, delimitColorPen, _posMarket.x, uly, lry);
				if (isFirstRow) {
					DrawStringUtil.MiddleCenter(g, "市場", _settings.labelFont.F, _settings.labelColor.B, _posMarket.center, upperMiddle);
					DrawStringUtil.MiddleCenter(g, "期限", _settings.labelFont.F, _settings.labelColor.B, _posMarket.center, lowerMiddle);
				} else {
					OrderDealType dealType = item.DealType;
					// Shinnyo shows market and term, Derivatives shows market and "--", and any
					// other deal type leaves this cell empty.
					if (OrderingUtil.IsShinnyo(dealType)) {
						DrawStringUtil.MiddleCenter(g, _formatter.FormatStockExchange(item.Stock.Market), _settings.labelFont.F, _settings.labelColor.B, _posMarket.center, upperMiddle);
						DrawStringUtil.MiddleCenter(g, _formatter.FormatShinnyoKigen(dealType), _settings.labelFont.F, _settings.labelColor.B, _posMarket.center, lowerMiddle);
					} else if (dealType == OrderDealType.Derivatives) {
						// 市場は返済専用項目にも出すようにする
						DrawStringUtil.MiddleCenter(g, _formatter.FormatStockExchange(item.Stock.Market), _settings.labelFont.F, _settings.labelColor.B, _posMarket.center, upperMiddle);
						DrawStringUtil.MiddleCenter(g, "--", _settings.labelFont.F, _settings.labelColor.B, _posMarket.center, lowerMiddle);
					}
				}
			}
			
			// 口座
			string kouzaString;
			if (_posKouza.width > 0) {
				DrawDelimiter(g, delimitColorPen, _posKouza.x, uly, lry);
				if (isFirstRow) {
					DrawStringUtil.MiddleCenter(g, "口座", _settings.labelFont.F, _settings.labelColor.B, _posKouza.center, middle);
				} else {
					// Derivatives show "--" in place of an account.
					kouzaString = item.Stock.Profile.IsDerivative ? "--" : _formatter.FormatOrderKouza(item.OrderKouza);
					DrawStringUtil.MiddleCenter(g, kouzaString, _settings.largeLabelFont.F, _settings.labelColor.B, _posKouza.center, middle);
				}
			}
			
			// 建日
			string tatebiString;
			if (_posTatebi.width > 0) {
				DrawDelimiter(g, delimitColorPen, _posTatebi.x, uly, lry);
				if (isFirstRow) {
					DrawStringUtil.MiddleLeft(g, "建日", _settings.labelFont.F, _settings.labelColor.B, _posTatebi.x + h, middle);
				} else if (OrderingUtil.IsShinnyo(item.DealType) || OrderingUtil.IsFutureOrOption(item.Stock.Profile.Flags)) {
					// In the combined-same-stock view a row can cover several positions, so "--"
					// is shown; otherwise the date of LastTradeItem is shown as YYMMDD. Deal types
					// that are neither Shinnyo nor future/option leave the cell blank.
					tatebiString = (_parentForm.DisplayStyle == PositionListDisplayStyle.CombineSameStock) ? "--" : BDate.FormatYYMMDD(item.LastTradeItem.Date); 
					DrawStringUtil.MiddleLeft(g, tatebiString, _settings.labelFont.F, _settings.labelColor.B, _posTatebi.x + h, middle);
				}
			}
			
			// 数量
			if (_posVolume.width > 0) {
				DrawDelimiter(g, delimitColorPen, _posVolume.x, uly, lry);
				// px を右寄せに更に右端から h ピクセルの位置に変換する
				px = _posVolume.right - h;
				if (isFirstRow) {
					DrawStringUtil.MiddleRight(g, "数量", _settings.labelFont.F, _settings.labelColor.B, px, upperMiddle);
					DrawStringUtil.MiddleRight(g, "(注文中)", _settings.labelFont.F, _settings.labelColor.B, px, lowerMiddle);
				} else {
					// y is reused as the text line: with no pending order volume, the held volume
					// is centered on middle. Otherwise it moves to the upper line, and the pending
					// volume goes in parentheses on the lower line.
					y = item.TotalOrderingVolume == 0 ? middle : upperMiddle; 
					DrawStringUtil.MiddleRight(g, item.Stock.Profile.VolumeUnitString, _settings.labelFont.F, _settings.labelColor.B, ref px, y);
					DrawStringUtil.MiddleRight(g, item.TotalVolume.ToString("N0"), _settings.numberFont.F, _settings.numberColor.B, ref px, y + _settings.numberFontYOffset.V);
					if (item.TotalOrderingVolume > 0) {
						// Reset to the right edge so the second line aligns with the first.
						px = _posVolume.right - h;
						y = lowerMiddle;
						DrawStringUtil.MiddleRight(g, item.Stock.Profile.VolumeUnitString + ")", _settings.labelFont.F, _settings.labelColor.B, ref px, y);
						DrawStringUtil.MiddleRight(g, item.TotalOrderingVolume.ToString("N0"), _settings.numberFont.F, _settings.numberColor.B, ref px, y + _settings.numberFontYOffset.V);
						DrawStringUtil.MiddleRight(g, "(",     _settings.labelFont.F, _settings.labelColor.B, ref px, y);
					}
				}
			}
		
			// 平均単価/現在値
			if (_posPrice.width > 0) {
				DrawDelimiter(g, delimitColorPen, _posPrice.x, uly, lry);
				// px を右寄せに更に右端から h ピクセルの位置に変換する
				px = _posPrice.right - h;
				if (isFirstRow) {
					DrawStringUtil.MiddleRight(g, "平均単価", _settings.labelFont.F, _settings.labelColor.B, px, upperMiddle);
				} else {
					DrawStringUtil.MiddleRight(g, "円", _settings.labelFont.F, _settings.labelColor.B, ref px, upperMiddle);
					DrawStringUtil.MiddleRight(g, item.AveragePriceAsString("N2"), _settings.numberFont.F, _settings.numberColor.B, ref px, upperMiddle + _settings.numberFontYOffset.V);
				}

				// 現在値
				px = _posPrice.right - h;
				if (isFirstRow) {
					DrawStringUtil.MiddleRight(g, "現在値", _settings.labelFont.F, _settings.labelColor.B, px, lowerMiddle);
				} else {
					DrawStringUtil.MiddleRight(g, "円", _settings.labelFont.F, _settings.labelColor.B, ref px, lowerMiddle);
					// CurrentPrice100 is passed to FormatPriceHI, which reads it as hundredths of
					// a yen.
					DrawStringUtil.MiddleRight(g, FormatPriceHI(item.CurrentPrice100), _settings.numberFont.F, _settings.numberColor.B, ref px, lowerMiddle + _settings.numberFontYOffset.V);
				}
			}
		
			// 経費/リスク料
			if (_posKeihi.width > 0) {
				DrawDelimiter(g, delimitColorPen, _posKeihi.x, uly, lry);
				// px を右寄せに更に右端から h ピクセルの位置に変換する
				px = _posKeihi.right - h;
				if (isFirstRow) {
					DrawStringUtil.MiddleRight(g, "支払諸経費等", _settings.labelFont.F, _settings.labelColor.B, px, middle);
				} else if (OrderingUtil.IsShinnyo(item.DealType)) {
					DrawStringUtil.MiddleRight(g, "円", _settings.labelFont.F, _settings.labelColor.B, ref px, middle);
					// Shinnyo shows expenses minus interest; Derivatives show "--"; Genbutsu
					// leaves the cell empty.
					DrawStringUtil.MiddleRight(g, (item.TotalKeihi - item.TotalRisoku).ToString("N0"), _settings.numberFont.F, _settings.numberColor.B, ref px, middle + _settings.numberFontYOffset.V);
				} else if (item.DealType == OrderDealType.Derivatives) {
					DrawStringUtil.MiddleRight(g, "--", _settings.labelFont.F, _settings.labelColor.B, px, middle);
				}
			}
			
			// 評価損益
			int profit;
			if (_posProfitAmount.width > 0) {
				DrawDelimiter(g, delimitColorPen, _posProfitAmount.x, uly, lry);
				// px を右寄せに更に右端から h ピクセルの位置に変換する
				px = _posProfitAmount.right - h;
				if (isFirstRow) {
					DrawStringUtil.MiddleRight(g, "評価損益", _settings.labelFont.F, _settings.labelColor.B, px, middle);
				} else {
					// Truncated to int. Only positive values get "+", while negatives already
					// carry "-" from N0: 1234 gives "+1,234" and -50 gives "-50" in minusColor.
					// Zero prints "0" in plusColor.
					profit = (int)item.TotalProfit;
					DrawStringUtil.MiddleRight(g, "円", _settings.labelFont.F, _settings.labelColor.B, ref px, middle);
					DrawStringUtil.MiddleRight(g, string.Format("{0}{1:N0}", (profit > 0 ? "+" : ""), profit), _settings.numberFont.F, profit < 0 ? _settings.minusColor.B : _settings.plusColor.B, ref px, middle + _settings.numberFontYOffset.V);
				}
			}
			
			// 注文
			int iconY;
			IconSetInfo iconSetInfo;
			if (_posOrder.width > 0) {
				DrawDelimiter(g, delimitColorPen, _posOrder.x, uly, lry);
				if (isFirstRow) {
					DrawStringUtil.MiddleCenter(g, "注文", _settings.labelFont.F, _settings.labelColor.B, _posOrder.center, middle);
				} else {
					// Same as middle; the icon set is drawn around the column center at the row's
					// vertical middle.
					iconY = (top + bottom)/2;
					iconSetInfo = GetIconSetInfoFor(item);
					// Null when the item has an order restriction, so no icon is drawn.
					if (iconSetInfo != null) {
						iconSetInfo.Draw(g, _posOrder.center, iconY);
					}
				}
			}

			} catch (Exception) {}
		}

		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove (e);
			ItemAndPoint	iap = GetPointInItem(e.X, e.Y);

			// アイコンが表示されていない項目の場合は無視する
			if (iap.itemIndex > 0 && GetIconSetInfoFor(_items[iap.itemIndex - 1]) == null) {
				iap.itemIndex = -1;
			}
			
			int itemIndex = iap.itemIndex;
			TradePositionItem	item = (itemIndex <= 0) ? null : _items[itemIndex - 1];
			int iconIndex = -1;
			if (itemIndex > 0) {
				IconSetInfo iconSetInfo = GetIconSetInfoFor(item);
				if (iconSetInfo != null) {
					// Offsets are taken from the column center and the row's vertical middle.
					// ItemHeight/2 equals the (top + bottom)/2 used when drawing, measured from
					// the row top.
					iconIndex = iconSetInfo.FindHoveringIndex(iap.x - _posOrder.center, iap.y - ItemHeight/2);
				}
			}
			// The tooltip and cursor are touched only on a change, not on every mouse move within
			// the same icon.
			if (_hoveringItemIndex != itemIndex || _hoveringIconIndex != iconIndex) {
				if (iconIndex < 0) {
					_toolTip.SetToolTip(this, null);
				} else {
					_toolTip.SetToolTip(this, GetIconSetInfoFor(item).GetAt(iconIndex).toolTipText);
				}
				_hoveringItemIndex = itemIndex;
				_hoveringIconIndex = iconIndex;
				this.Cursor = (_hoveringIconIndex != -1) ? Cursors.Hand : Cursors.Default;
			}
		}

		protected override void OnMouseUp(MouseEventArgs e) {
			base.OnMouseUp (e);
			
			if (e.Button == MouseButtons.Left) {
				ItemAndPoint iap = GetPointInItem(e.X, e.Y);
				
				// アイコンが表示されていない項目の場合は無視する
				if (iap.itemIndex > 0 && GetIconSetInfoFor(_items[iap.itemIndex - 1]) != null) {
					TradePositionItem	item = _items[iap.itemIndex - 1];
					IconSetInfo iconSetInfo = GetIconSetInfoFor(item);
					if (iconSetInfo != null) {
						int iconIndex = iconSetInfo.FindHoveringIndex(iap.x - _posOrder.center, iap.y - ItemHeight/2);
						if (iconIndex >= 0) {
							ShowClosePositionForm(item);
						}
					}
				}
			} else if (e.Button == MouseButtons.Right) {
				ShowVisibleConfigContextMenu();
			}
		}
		
		protected override void OnVisibleConfigChanged() {
			// Stores the hidden columns in preferences, lays the columns out again, lets the
			// parent resize, then repaints; this path needs a parent form.
			VelnonexRoot.FixedPreferences.Ordering.PositionListHiddenColumns = FormatHiddenColumns();
			AdjustPositions(ContentWidth);
			_parentForm.AdjustWidthInfo();
			Invalidate();
		}
		
		public override void DoActionByNumericIndex(int index) {
			// Index is zero-based; out-of-range indexes and positions with no LeftVolume are
			// ignored. This path does not check OrderRestriction the way the icon path does.
			if (index >= 0 && index < _items.Count) {
				TradePositionItem item = _items[index];
				if (item.LeftVolume > 0) {
					ShowClosePositionForm(item);
				}
			}
		}
		
		private void ShowClosePositionForm(TradePositionItem item) {
			// Transient and obsolete stocks stop with a warning. The combined-view credit warning
			// below is shown but does not stop the order.
			if (item.Stock.Profile.IsTransient) {
				BUtil.ShowWarningMessageBox("選択した銘柄の注文は会員サイトをご利用ください。");
				return;
			}
			if (item.Stock.IsObsolete) {
				BUtil.ShowWarningMessageBox("選択した銘柄は上場されていません");
				return;
			}
			if (_parentForm.DisplayStyle == PositionListDisplayStyle.CombineSameStock && VelnonexRoot.FixedPreferences.Ordering.ShowMultipleCreditCloseWarning && item.DealType != OrderDealType.Genbutsu) {
				BUtil.ShowWarningMessageBox("参考値である建玉の一括表示から注文を出します");
			}
			// A specific element is targeted only when the item has exactly one element and either
			// the view is not combined or the deal is Genbutsu. For example, a one-element credit
			// item in the combined view still gets ForAll with a null element.
			TradePositionItem.Element teirei = (item.ElementCount == 1 && (_parentForm.DisplayStyle != PositionListDisplayStyle.CombineSameStock || item.DealType == OrderDealType.Genbutsu)) ? item.LastTradeItem : null;
			OrderingPlugin.Instance.Commands.OpenOrderFormCommand(
				CastCommandTarget(),
				OrderFormParameter.ForClosePosition(item, (teirei == null ? OrderFormParameter.ClosePositionType.ForAll : OrderFormParameter.ClosePositionType.SpecifiedElement), teirei));
		}
		
		// 現引現渡注文を要求する
		private void GenhikiGenwatashi(TradePositionItem item) {
			// More than one element is refused, because this dialog always targets LastTradeItem;
			// the dialog is disposed even if it throws.
			if (item.ElementCount > 1) {
				BUtil.ShowWarningMessageBox("同一銘柄で複数建玉のある信用取引の現引き・現渡しは建て玉の指定が必要です。");
				return;
			}
			GenhikiGenwatasiForm	f = new GenhikiGenwatasiForm();
			try {
				f.InitContent(OrderFormParameter.ForClosePosition(item, OrderFormParameter.ClosePositionType.SpecifiedElement, item.LastTradeItem));
				f.ShowDialog(_parentForm);
			} finally {
				f.Dispose();
			}
		}
		
		private void CreateItemPositions() {
			// The order of these lines is not the screen order; _itemPositions below fixes the
			// left-to-right order.
			_posIndex	 		= new ItemPosition("番号", 24, true, true);
			_posType 			= new ItemPosition("種別", 60, true, true);
			_posStock			= new ItemPosition("銘柄", 80, true, true);
			_posOrder			= new ItemPosition("注文", 48, true, true);
			_posVolume 			= new ItemPosition("数量", 108, true, false);
			_posProfitAmount	= new ItemPosition("評価損益", 112, true, false);
			_posPrice 			= new ItemPosition("平均単価/現在値", 124, true, false);
			_posTatebi 			= new ItemPosition("建日", 68, true, false);
			_posKouza 			= new ItemPosition("口座", 52, true, false);
			_posMarket 			= new ItemPosition("市場/期限", 60, true, false);
			_posKeihi			= new ItemPosition("支払諸経費等", 104, true, false);

			_itemPositions = new ItemPosition[]{_posIndex, _posType, _posStock, _posMarket, _posKouza, _posTatebi, _posVolume, _posPrice, _posKeihi, _posProfitAmount, _posOrder};
			// Applies the saved hidden-column setting to the columns.
			AdjustItemPositionVisibility(VelnonexRoot.FixedPreferences.Ordering.PositionListHiddenColumns);
		}
		
		private void AdjustPositions(int width) {
			// Columns claim width from alloc.remain in the priority order below. Any width still
			// left is handed to the stock and profit columns, and omitted_flag records whether
			// something was left out.
			ItemPositionAlloc alloc = new ItemPositionAlloc();
			alloc.remain = width;
			/* この順番はアイテム間の並び順とは関係なく、配分優先順位 */
			SetFixedPositionWidth(_posIndex, ref alloc);
			SetFixedPositionWidth(_posType, ref alloc);
			SetFixedPositionWidth(_posStock, ref alloc);
			SetFixedPositionWidth(_posOrder, ref alloc);
			SetFixedPositionWidth(_posVolume, ref alloc);
			SetFixedPositionWidth(_posProfitAmount, ref alloc);
			SetFixedPositionWidth(_posPrice, ref alloc);
			SetFixedPositionWidth(_posTatebi, ref alloc);
			SetFixedPositionWidth(_posKouza, ref alloc);
			SetFixedPositionWidth(_posMarket, ref alloc);
			SetFixedPositionWidth(_posKeihi, ref alloc);
			if (alloc.remain > 0) {
				AdjustRemainingWidth2(_posStock, _posProfitAmount, alloc.remain);
			}
			// 位置を計算する
			_itemPositions[0].x = 0;
			for (int i = 1; i < _itemPositions.Length; i++) {
				_itemPositions[i].x = _itemPositions[i - 1].right;
			}
			_omittedItemExists = alloc.omitted_flag;
		}
		
		private static IconSetInfo CreateIconSetForGenbutsu() {
			Velnonex.Common.IconList	icons = OrderingPlugin.OrderingIcons;
			IconSetInfo info = new IconSetInfo(icons, new IconPosition[]{
				new IconPosition(13,	-icons.IconSize.Width / 2, "売却注文")
			});
			return info;
		}
		
		private static IconSetInfo CreateIconSetForShinyo() {
			Velnonex.Common.IconList	icons = OrderingPlugin.OrderingIcons;
			IconSetInfo info = new IconSetInfo(icons, new IconPosition[]{
				new IconPosition(12,	-icons.IconSize.Width / 2, "返済注文")
			});
			return info;
		}
		
		private IconSetInfo GetIconSetInfoFor(TradePositionItem item) {
			// Only unrestricted items get icons: Genbutsu items get the sell set, and every other
			// deal type gets the repay set.
			if (item.OrderRestriction == OrderRestriction.None) {
				return (item.DealType == OrderDealType.Genbutsu) ? _iconSetInfoForGenbutsu : _iconSetInfoForShinnyo;
			} else {
				return null;
			}
		}
		
		/// <summary>
		/// value is in hundredths: 150000 gives "1,500", while 150050 gives "1,500.50" with two
		/// decimals.
		/// </summary>
		private static string FormatPriceHI(int value) {
			return (value % 100 == 0) ? (value / 100).ToString("N0") : ((double)value / 100).ToString("N2");
		}

		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
			if (disposing) {
				// Releases the ToolTip created in Init.
				_toolTip.Dispose();
			}
		}
	}
}
