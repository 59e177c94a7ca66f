/*
 * Draws an owner-drawn list of FX trade positions, with a header row followed by one row per
 * position, and turns clicks on a row's order icon, numeric shortcuts and right-clicks into
 * commands. Column geometry lives in ItemPosition objects built once in Init. Their visibility
 * comes from the stored hidden-column preference, and AdjustPositions lays them out left to right
 * whenever the control resizes or the visible set changes. DrawItem reads _items, _settings and
 * _formatter for every row, so content, Settings and ItemFormatter must be assigned before
 * painting. The mouse handlers share the hover fields to drive the tooltip and cursor, and
 * ResetInternalState clears them.
 */
namespace Velnonex.Ordering.FX {
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using Velnonex.Common;
	using Velnonex.Drawing;
	using Velnonex.Environment;
	using Velnonex.Forms;
	using Velnonex.Values;
	using Brarevan;

	public class PositionListControl : VelnonexListControl {
		/// <summary>
		/// Null when built with the public constructor. ReloadPreference checks for that, but
		/// GetDocumentStatus outside test mode, the date column, ShowClosePositionForm and
		/// OnVisibleConfigChanged all require a parent form.
		/// </summary>
		private PositionListForm _parentForm;
		/// <summary>
		/// When true, GetDocumentStatus reports Complete without consulting the parent form's
		/// document.
		/// </summary>
		private bool _testMode;
		private ToolTip _toolTip;
		private TradePositionList _items;
		private PositionListDrawingSettings _settings;
		private IOrderItemFormatter _formatter;

		private ItemPosition _posIndex;
		private ItemPosition _posType;
		private ItemPosition _posStock;
		private ItemPosition _posVolume;
		private ItemPosition _posPrice;
		private ItemPosition _posTatebi;
		private ItemPosition _posKeihi;
		private ItemPosition _posProfitAmount;
		private ItemPosition _posOrder;

		/// <summary>
		/// Shared by every row whose OrderRestriction is None. GetIconSetInfoFor returns null for
		/// other rows, which then get no drawn or clickable icon.
		/// </summary>
		private IconSetInfo _iconSetInfoForFX;

		/// <summary>
		/// -1 means nothing is hovered. Item indexes count the header as 0, so a position row n is
		/// _items[n - 1].
		/// </summary>
		private int _hoveringItemIndex;
		private int _hoveringIconIndex;

		public PositionListControl() {
			this.Init(null);
		}

		internal PositionListControl(PositionListForm f) {
			this.Init(f);
		}

		private void Init(PositionListForm f) {
			_parentForm = f;
			_toolTip = new ToolTip();

			this.BackColor = Color.Black;

			_iconSetInfoForFX = CreateIconSetForFX();

			// Start with no hovered row or icon, so the first mouse move over an icon registers as
			// a change.
			_hoveringItemIndex = -1;
			_hoveringIconIndex = -1;

			// Applies opacity first; CreateItemPositions then also applies the hidden-column
			// preference.
			this.ReloadPreference();
			this.CreateItemPositions();
		}

		public bool TestMode {
			get { return _testMode; }
			set { _testMode = value; }
		}

		public PositionListDrawingSettings Settings {
			get { return _settings; }
			set { _settings = value; }
		}

		public IOrderItemFormatter ItemFormatter {
			get { return _formatter; }
			set { _formatter = value; }
		}

		internal void SetContent(TradePositionList value) {
			_items = value;
		}

		public void SetContentForTest(TradePositionList value) {
			_items = value;
		}

		public override void ReloadPreference() {
			OrderingPreferences pref = VelnonexRoot.FixedPreferences.Ordering;
			bool halfTransparentView = pref.HalfTransparentView;
			if(_parentForm != null) {
				// Half-transparent view gives the parent form 80% opacity, otherwise it is fully
				// opaque. Without a parent form nothing changes.
				_parentForm.Opacity = (halfTransparentView ? 0.8 : 1.0);
			}
		}

		protected override void OnResize(EventArgs e) {
			base.OnResize(e);
			// Column x positions and widths depend on the content width, so they are recomputed on
			// every resize.
			this.AdjustPositions(this.ContentWidth);
		}

		protected override void ResetInternalState() {
			_hoveringItemIndex = -1;
			_hoveringIconIndex = -1;
		}

		protected override VelnonexDocumentStatus GetDocumentStatus() {
			if(_testMode) {
				return VelnonexDocumentStatus.Complete;
			} else {
				return _parentForm.Document.DocumentStatus;
			}
		}

		protected override int ItemCount {
			// One extra row for the header, so 3 positions give 4 rows. A null list gives 0 rows,
			// hiding even the header.
			get { return (_items == null ? 0 : _items.Count + 1); }
		}

		protected override int ItemHeight {
			get { return _settings.itemHeight.V; }
		}

		protected override void DrawItem(int itemIndex, Graphics g, int y) {
			try {
				// Row 0 is the header and gets a null item; data row n maps to _items[n - 1].
				bool headerMode = (itemIndex == 0);
				TradePositionItem item = (headerMode ? null : _items[itemIndex - 1]);
				// Vertical anchors inside the frame margins: yc is the row centre, and yu and yd
				// are the centres of its upper and lower halves for two-line cells. With y=0,
				// itemHeight 40 and frameMargin 2 this gives y1=2, y2=38, yc=20, yu=11, yd=29.
				int y1 = y + _settings.frameMargin.V;
				int y2 = y + _settings.itemHeight.V - _settings.frameMargin.V;
				int yc = (y1 + y2) / 2;
				int yu = (yc + y1) / 2;
				int yd = (yc + y2) / 2;
				// Delimiter lines stop 3 pixels short of the framed area's top and bottom.
				int dy1 = y1 + 3;
				int dy2 = y2 - 3;
				int textMarginX = 3;

				int xWork;

				Pen penD = _settings.delimiterColor.P;
				Pen penF = _settings.frameColor.P;
				// Frame drawn 2 pixels inside the row on every side.
				RoundRectUtil.Draw(g, penF, new Rectangle(2, y + 2, ContentWidth - 4, _settings.itemHeight.V - 4), 4);

				// A column whose width is not positive is skipped entirely, including its
				// delimiter.
				if(_posIndex.width > 0) {
					if(headerMode) {
						DrawStringUtil.MiddleCenter(g, "＃", _settings.labelFont.F, _settings.labelColor.B, _posIndex.center, yc);
					} else {
						// Data rows show a shortcut label derived from their 0-based position
						// index.
						DrawStringUtil.MiddleCenter(g, FormatShortcutKey(itemIndex - 1), _settings.labelFont.F, _settings.labelColor.B, _posIndex.center, yc);
					}
				}
				if(_posType.width > 0) {
					DrawDelimiter(g, penD, _posType.x, dy1, dy2);
					if(headerMode) {
						DrawStringUtil.MiddleCenter(g, "種別", _settings.largeLabelFont.F, _settings.labelColor.B, _posType.center, yc);
					} else {
						// Buy positions use creditBuyColor; any other direction uses
						// creditSellColor.
						DrawStringUtil.MiddleCenter(g, _formatter.FormatPosition(item.DealType, item.LongShort), _settings.largeLabelFont.F, (item.LongShort == LongShort.Buy ? _settings.creditBuyColor.B : _settings.creditSellColor.B), _posType.center, yc);
					}
				}
				if(_posStock.width > 0) {
					DrawDelimiter(g, penD, _posStock.x, dy1, dy2);
					if(headerMode) {
						DrawStringUtil.MiddleLeftWithClip(g, "通貨", _settings.labelFont.F, _settings.labelColor.B, _posStock.x, yc, _posStock.width);
					} else {
						// xWork is 0, so the name starts 8 pixels into the column and is clipped
						// to the column width minus 8.
						xWork = 0;
						DrawStringUtil.MiddleLeftWithClip(g, item.Stock.Profile.Name, _settings.labelFont.F, _settings.labelColor.B, _posStock.x + xWork + 8, yc, _posStock.width - xWork - 8);
					}
				}
				if(_posTatebi.width > 0) {
					DrawDelimiter(g, penD, _posTatebi.x, dy1, dy2);
					if(headerMode) {
						DrawStringUtil.MiddleLeft(g, "成立日", _settings.labelFont.F, _settings.labelColor.B, _posTatebi.x + textMarginX, yc);
					} else {
						// When same-currency positions are combined there is no single trade date,
						// so "--" is shown instead of the last trade's date.
						string s = (_parentForm.DisplayStyle == PositionListDisplayStyle.CombineSameStock ? "--" : BDate.FormatYYMMDD(item.LastTradeItem.Date));
						DrawStringUtil.MiddleLeft(g, s, _settings.labelFont.F, _settings.labelColor.B, _posTatebi.x + textMarginX, yc);
					}
				}
				if(_posVolume.width > 0) {
					int right;
					DrawDelimiter(g, penD, _posVolume.x, dy1, dy2);
					right = _posVolume.right - textMarginX;
					if(headerMode) {
						DrawStringUtil.MiddleRight(g, "数量", _settings.labelFont.F, _settings.labelColor.B, right, yu);
						DrawStringUtil.MiddleRight(g, "(注文中)", _settings.labelFont.F, _settings.labelColor.B, right, yd);
					} else {
						// With no pending orders the total volume is centred; otherwise it moves
						// to the upper half and the pending volume goes below. y is reused here,
						// but later columns read only yc.
						y = (item.TotalOrderingVolume == 0 ? yc : yu);
						// right is passed by ref. The pending line draws ")", the number and then
						// "(" in that order, building "(n)" leftwards from the column edge.
						DrawStringUtil.MiddleRight(g, item.TotalVolume.ToString("N0"), _settings.numberFont.F, _settings.numberColor.B, ref right, y + _settings.numberFontYOffset.V);
						if(item.TotalOrderingVolume > 0) {
							// Reset to the column edge so the second line aligns with the first.
							right = _posVolume.right - textMarginX;
							y = yd;
							DrawStringUtil.MiddleRight(g, ")", _settings.labelFont.F, _settings.labelColor.B, ref right, y);
							DrawStringUtil.MiddleRight(g, item.TotalOrderingVolume.ToString("N0"), _settings.numberFont.F, _settings.numberColor.B, ref right, y + _settings.numberFontYOffset.V);
							DrawStringUtil.MiddleRight(g, "(", _settings.labelFont.F, _settings.labelColor.B, ref right, y);
						}
					}
				}
				if(_posPrice.width > 0) {
					int right;
					DrawDelimiter(g, penD, _posPrice.x, dy1, dy2);
					right = _posPrice.right - textMarginX;
					if(headerMode) {
						DrawStringUtil.MiddleRight(g, "平均単価", _settings.labelFont.F, _settings.labelColor.B, right, yc);
					} else {
						DrawStringUtil.MiddleRight(g, item.AveragePriceAsString("F2"), _settings.numberFont.F, _settings.numberColor.B, ref right, yc + _settings.numberFontYOffset.V);
					}
				}
				if(_posKeihi.width > 0) {
					int right;
					DrawDelimiter(g, penD, _posKeihi.x, dy1, dy2);
					right = _posKeihi.right - textMarginX;
					if(headerMode) {
						DrawStringUtil.MiddleRight(g, "スワップ", _settings.labelFont.F, _settings.labelColor.B, right, yc);
					} else {
						DrawStringUtil.MiddleRight(g, item.TotalRisoku.ToString("N0"), _settings.numberFont.F, _settings.numberColor.B, ref right, yc + _settings.numberFontYOffset.V);
					}
				}
				if(_posProfitAmount.width > 0) {
					int right;
					DrawDelimiter(g, penD, _posProfitAmount.x, dy1, dy2);
					right = _posProfitAmount.right - textMarginX;
					if(headerMode) {
						DrawStringUtil.MiddleRight(g, "評価損益", _settings.labelFont.F, _settings.labelColor.B, right, yc);
					} else {
						// The cast truncates toward zero. Positive values get an explicit "+",
						// zero gets none, and negatives use minusColor: 1234.7 shows "+1,234" and
						// -50.2 shows "-50". The unit is drawn first at the right edge, with the
						// number to its left.
						int profit = (int)item.TotalProfit;
						DrawStringUtil.MiddleRight(g, "円", _settings.labelFont.F, _settings.labelColor.B, ref right, yc);
						DrawStringUtil.MiddleRight(g, string.Format("{0}{1:N0}", (profit > 0 ? "+" : ""), profit), _settings.numberFont.F, (profit < 0 ? _settings.minusColor.B : _settings.plusColor.B), ref right, yc + _settings.numberFontYOffset.V);
					}
				}
				if(_posOrder.width > 0) {
					DrawDelimiter(g, penD, _posOrder.x, dy1, dy2);
					if(headerMode) {
						DrawStringUtil.MiddleCenter(g, "注文", _settings.labelFont.F, _settings.labelColor.B, _posOrder.center, yc);
					} else {
						// ly equals yc; the icon set is anchored at the column centre and row
						// middle.
						int ly = (y1 + y2) / 2;
						IconSetInfo info = this.GetIconSetInfoFor(item);
						if(info != null) {
							info.Draw(g, _posOrder.center, ly);
						}
					}
				}
			} catch(Exception) {
			}
		}

		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);

			ItemAndPoint inf = this.GetPointInItem(e.X, e.Y);
			// Rows without an order icon count as not hovered, so they never get the hand cursor
			// or a tooltip.
			if(inf.itemIndex > 0 && this.GetIconSetInfoFor(_items[inf.itemIndex - 1]) == null) {
				inf.itemIndex = -1;
			}
			int itemIndex = inf.itemIndex;
			TradePositionItem item = (itemIndex <= 0 ? null : _items[itemIndex - 1]);

			int relButtonIndex = -1;
			if(itemIndex > 0) {
				IconSetInfo info = this.GetIconSetInfoFor(item);
				if(info != null) {
					// Hit-test offsets are taken from the column centre and half the item height,
					// matching the anchor DrawItem uses for the icons.
					relButtonIndex = info.FindHoveringIndex(inf.x - _posOrder.center, inf.y - this.ItemHeight / 2);
				}
			}

			// The tooltip and cursor are touched only when the hovered row or icon changes, not on
			// every move.
			if(_hoveringItemIndex != itemIndex || _hoveringIconIndex != relButtonIndex) {
				if(relButtonIndex < 0) {
					_toolTip.SetToolTip(this, null);
				} else {
					_toolTip.SetToolTip(this, this.GetIconSetInfoFor(item).GetAt(relButtonIndex).toolTipText);
				}
				_hoveringItemIndex = itemIndex;
				_hoveringIconIndex = relButtonIndex;
				this.Cursor = (_hoveringIconIndex != -1 ? Cursors.Hand : Cursors.Default);
			}
		}

		protected override void OnMouseUp(MouseEventArgs e) {
			base.OnMouseUp(e);

			if(e.Button == MouseButtons.Left) {
				ItemAndPoint inf = this.GetPointInItem(e.X, e.Y);
				// A left click on any icon of an eligible row opens the close-position form for
				// that row.
				if(inf.itemIndex > 0 && GetIconSetInfoFor(_items[inf.itemIndex - 1]) != null) {
					TradePositionItem item = _items[inf.itemIndex - 1];
					IconSetInfo info = this.GetIconSetInfoFor(item);
					if(info != null) {
						int n = info.FindHoveringIndex(inf.x - _posOrder.center, inf.y - this.ItemHeight / 2);
						if(n >= 0) {
							ShowClosePositionForm(item);
						}
					}
				}
			} else if(e.Button == MouseButtons.Right) {
				// A right click opens the menu for choosing visible columns.
				ShowVisibleConfigContextMenu();
			}
		}

		protected override void OnVisibleConfigChanged() {
			// Persist the new hidden set, relayout, let the parent form adapt its width, then
			// repaint.
			VelnonexRoot.FixedPreferences.Ordering.PositionListHiddenColumns = FormatHiddenColumns();
			this.AdjustPositions(this.ContentWidth);
			_parentForm.AdjustWidthInfo();
			this.Invalidate();
		}

		public override void DoActionByNumericIndex(int index) {
			// index is 0-based into _items, with no header offset. Positions with no remaining
			// volume are ignored.
			if(index >= 0 && index < _items.Count) {
				TradePositionItem item = _items[index];
				if(item.LeftVolume > 0) {
					this.ShowClosePositionForm(item);
				}
			}
		}

		private void ShowClosePositionForm(TradePositionItem item) {
			TradePositionItem.Element single;
			// A single-element position closes that particular trade unless same-currency
			// combining is on and the deal type is not Settle. Multi-element positions always
			// close as a whole mixed position.
			if(item.ElementCount == 1) {
				if(_parentForm.DisplayStyle == PositionListDisplayStyle.CombineSameStock && item.DealType != OrderDealType.Settle) {
					single = null; // 決済注文の場合のみ明細を選択できる
				} else {
					single = item.LastTradeItem;
				}
			} else {
				single = null;
			}
			// A null single selects WholeMixedPosition; otherwise ParticularPosition targets that
			// element.
			OrderingPlugin.Instance.Commands.OpenOrderFormCommand(CastCommandTarget(), OrderFormParameter.ForClosePosition(item, (single == null ? OrderFormParameter.ClosePositionType.WholeMixedPosition : OrderFormParameter.ClosePositionType.ParticularPosition), single));
		}

		private void CreateItemPositions() {
			// Each column gets a label, a default width and two flags. The first four columns pass
			// true for the last flag and the others pass false.
			_posIndex = new ItemPosition("番号", 24, true, true);
			_posType = new ItemPosition("種別", 60, true, true);
			_posStock = new ItemPosition("通貨", 80, true, true);
			_posOrder = new ItemPosition("注文", 48, true, true);
			_posVolume = new ItemPosition("数量", 108, true, false);
			_posProfitAmount = new ItemPosition("評価損益", 112, true, false);
			_posPrice = new ItemPosition("平均単価", 124, true, false);
			_posTatebi = new ItemPosition("成立日", 68, true, false);
			_posKeihi = new ItemPosition("スワップ", 104, true, false);
			// Display order, which differs from the width-allocation order in AdjustPositions. The
			// x coordinates follow this array.
			_itemPositions = new ItemPosition[] {
				_posIndex, _posType, _posStock,
				_posTatebi, _posVolume, _posPrice,
				_posKeihi, _posProfitAmount, _posOrder
			};

			this.AdjustItemPositionVisibility(VelnonexRoot.FixedPreferences.Ordering.PositionListHiddenColumns);
		}

		private void AdjustPositions(int width) {
			ItemPositionAlloc alloc = new ItemPositionAlloc();
			// A negative width is clamped to 0 before allocation.
			alloc.remain = Math.Max(0, width);

			// Columns claim widths from alloc.remain in this sequence, and alloc records whether
			// any column had to be omitted.
			SetFixedPositionWidth(_posIndex, ref alloc);
			SetFixedPositionWidth(_posType, ref alloc);
			SetFixedPositionWidth(_posStock, ref alloc);
			SetFixedPositionWidth(_posOrder, ref alloc);
			SetFixedPositionWidth(_posVolume, ref alloc);
			SetFixedPositionWidth(_posProfitAmount, ref alloc);
			SetFixedPositionWidth(_posPrice, ref alloc);
			SetFixedPositionWidth(_posTatebi, ref alloc);
			SetFixedPositionWidth(_posKeihi, ref alloc);

			if(alloc.remain > 0) {
				// Leftover width is handed to the currency and profit columns.
				AdjustRemainingWidth2(_posStock, _posProfitAmount, alloc.remain);
			}

			// Columns sit edge to edge: each x is the previous column's right. With default widths
			// 24 and 60, the first three columns start at 0, 24 and 84.
			_itemPositions[0].x = 0;
			for(int i = 1; i < _itemPositions.Length; i++) {
				_itemPositions[i].x = _itemPositions[i - 1].right;
			}

			// Passes the omission result to the base list control.
			_omittedItemExists = alloc.omitted_flag;
		}

		private static IconSetInfo CreateIconSetForFX() {
			IconList icons = OrderingPlugin.OrderingIcons;
			// One icon set half an icon width left of its anchor so it centres on the order
			// column. Its text becomes the tooltip shown in OnMouseMove.
			IconSetInfo info = new IconSetInfo(icons, new IconPosition[] {
				new IconPosition(12, -icons.IconSize.Width / 2, "返済注文"),
			});
			return info;
		}

		private IconSetInfo GetIconSetInfoFor(TradePositionItem item) {
			// Only unrestricted positions offer the order icon.
			if(item.OrderRestriction == OrderRestriction.None) {
				return _iconSetInfoForFX;
			} else {
				return null;
			}
		}

		private static string FormatPriceHI(int value) {
			if(value % 100 != 0) {
				return (value / 100d).ToString("N0");
			} else {
				return (value / 100).ToString("N0");
			}
		}

		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
			if(disposing) {
				// The tooltip was created in Init and is owned by this control.
				_toolTip.Dispose();
			}
		}
	}
}
