/*
 * Draws a list of trade orders, one row per order, below a header row, and handles the pointer
 * actions on those rows. Columns are ItemPosition slots whose widths AdjustPositions recomputes
 * whenever the control is resized or the set of visible columns changes. DrawItem reads the shared
 * _items, _settings and _formatter fields, so SetContent (or SetContentForTest), Settings and
 * ItemFormatter must be set before the base list paints. Mouse moves track the hovered row and
 * icon to drive the cursor and the tooltips. A left click on the change or cancel icon of an
 * unlocked, cancellable order opens the change form or sends a cancellation.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using Velnonex.Common;
using Velnonex.Data;
using Velnonex.Environment;
using Velnonex.Values;
using Velnonex.Forms;
using Velnonex.Drawing;
using Brarevan;

namespace Velnonex.Ordering.FX {

	public class OrderListControl : VelnonexListControl {
	
		/// <summary>
		/// Null when the public constructor is used. ReloadPreference checks for null, but
		/// GetDocumentStatus outside test mode and OnVisibleConfigChanged dereference it directly,
		/// so those paths need a parent form.
		/// </summary>
		private OrderListForm _parentForm;
		private ToolTip _toolTip;
		private bool _testMode;
		
		/// <summary>
		/// Orders behind the rows. Control row 0 is the header, so control row i maps to
		/// _items[i-1].
		/// </summary>
		private TradeOrderList _items;
		private TradeOrderListDrawingSettings _settings;
		private IOrderItemFormatter _formatter;		
		/// <summary>
		/// Column slots holding x, width, right and center, used for drawing and hit testing.
		/// DrawItem skips any column whose width is not positive.
		/// </summary>
		private ItemPosition _posIndex, _posBuyOrSell, _posStock, _posVolume, _posCondition, _posTime, _posStatus, _posID, _posOrder;
		
		/// <summary>
		/// The ordered set holds the change icon at index 0 and the cancel icon at index 1.
		/// OnMouseUp relies on that order.
		/// </summary>
		private IconSetInfo _iconSetInfoForPreparing, _iconSetInfoForOrdered;
		
		/// <summary>
		/// Row and icon under the pointer at the last mouse move, or -1 for none. OnMouseMove
		/// compares fresh values against these and updates the cursor and tooltip only when they
		/// differ.
		/// </summary>
		private int _hoveringItemIndex, _hoveringIconIndex;

		/// <summary>
		/// True while the pointer was inside the multiple-trade hit area on the previous move. Only
		/// a change in this value or in the hovered row shows or hides the detail tooltip.
		/// </summary>
		private bool _hoveringMultipleTrade;
		/// <summary>
		/// Tooltip listing the individual fills of an order. Init sets its InitialDelay to 1 ms, so
		/// it appears almost at once.
		/// </summary>
		private ToolTip _multipleTradeInfoToolTip;

		public OrderListControl() {
			Init(null);
		}
		
		internal OrderListControl(OrderListForm f) {
			Init(f);
		}
		
		/// <summary>
		/// Shared constructor setup. ReloadPreference runs before CreateItemPositions, which reads
		/// the hidden-column preference. Column widths are not set here; they are first computed by
		/// AdjustPositions on a resize.
		/// </summary>
		private void Init(OrderListForm f) {
			_parentForm = f;
			BackColor = Color.Black;

			_iconSetInfoForPreparing = CreateIconSetForPreparingOrderItem();
			_iconSetInfoForOrdered = CreateIconSetForOrderedOrderItem();
			
			_hoveringItemIndex = -1;
			_hoveringItemIndex = -1;

			_multipleTradeInfoToolTip = new ToolTip();
			_multipleTradeInfoToolTip.InitialDelay = 1;

			ReloadPreference();

			_toolTip = new ToolTip();

			CreateItemPositions();
		}
		
		public TradeOrderListDrawingSettings Settings {
			get { return _settings; }
			set { _settings = value; }
		}
		
		public bool TestMode {
			get {
				return _testMode;
			}
			set {
				_testMode = value;
			}
		}
		
		public IOrderItemFormatter ItemFormatter {
			get {
				return _formatter;
			}
			set {
				_formatter = value;
			}
		}
		
		internal void SetContent(TradeOrderList value) {
			_items = value;
		}
		
		public void SetContentForTest(TradeOrderList value) {
			_items = value;
		}
		
		/// <summary>
		/// Sets the parent form's opacity to 0.8 when the half-transparent view preference is on,
		/// and to 1 otherwise. It repaints only when the control is visible.
		/// </summary>
		public override void ReloadPreference() {
			OrderingPreferences op = VelnonexRoot.FixedPreferences.Ordering;
			if(_parentForm!=null)
				_parentForm.Opacity = op.HalfTransparentView? 0.8 : 1d;

			if (Visible)
				Invalidate();
		}

		/// <summary>
		/// Every resize lays the columns out again for the new ContentWidth.
		/// </summary>
		protected override void OnResize(EventArgs e) {
			base.OnResize(e);
			AdjustPositions(ContentWidth);
		}

		/// <summary>
		/// Clearing both hover indexes to -1 forces the next mouse move to re-evaluate the cursor
		/// and tooltip.
		/// </summary>
		protected override void ResetInternalState() {
			_hoveringItemIndex = -1;
			_hoveringIconIndex = -1;
		}

		/// <summary>
		/// Test mode reports Complete, so the list can draw with no parent form or document behind
		/// it.
		/// </summary>
		protected override VelnonexDocumentStatus GetDocumentStatus() {
			return _testMode? VelnonexDocumentStatus.Complete : _parentForm.Document.DocumentStatus;
		}

		#region Drawing
		/// <summary>
		/// One extra row for the header. For example, 3 orders give 4 rows, and a null list gives 0
		/// rows, so not even the header is drawn.
		/// </summary>
		protected override int ItemCount {
			get {
				return _items==null? 0 : _items.Count + 1; //Including first header item
			}
		}
		
		protected override int ItemHeight {
			get {
				return _settings.itemHeight.V;
			}
		}

		/// <summary>
		/// Row 0 draws the column captions, and every other row draws the fields of
		/// _items[itemIndex-1], starting at pixel y. Any exception is swallowed, so a row that
		/// fails to draw simply stays partly drawn while the other rows still paint.
		/// </summary>
		protected override void DrawItem(int itemIndex, Graphics g, int y) {
			try {
				bool headerItem = itemIndex==0;
				TradeOrderItem item = headerItem? null : _items[itemIndex-1];
				
				// Cells with two lines use center_t and center_b, the midpoints between the center
				// and the top or bottom. For example, with y=0, itemHeight 40 and frameMargin 2:
				// top=2, bottom=38, center=20, center_t=11, center_b=29.
				int top = y+_settings.frameMargin.V;
				int bottom = y+_settings.itemHeight.V-_settings.frameMargin.V;
				int center = (top+bottom)/2;
				int center_t = (center+top)/2;
				int center_b = (center+bottom)/2;
				
				int delimiter_top = top + 3;
				int delimiter_bottom = bottom - 3;
				int rightMargin = 3;
				
				Pen pen_d = _settings.delimiterColor.P;
				Pen pen_f = _settings.frameColor.P;
				
				//Frame
				Rectangle rect = new Rectangle(2, y+2, ContentWidth-4, _settings.itemHeight.V- 4);
				// A row whose order is in a final status is filled before the frame is outlined,
				// so the 4-pixel rounded border stays visible on top of the fill.
				if(!headerItem && OrderingUtil.IsFinalStatus(item.OrderStatus, item.TransactionStatus))
					RoundRectUtil.Fill(g, _settings.finalStatusColor.B, rect, 4);
				RoundRectUtil.Draw(g, pen_f, rect, 4);
				
				//Index
				if(_posIndex.width>0) {
					if(headerItem)
						DrawStringUtil.MiddleCenter(g, "＃", _settings.labelFont.F, _settings.labelColor.B, _posIndex.center, center);
					else
						DrawStringUtil.MiddleCenter(g, FormatShortcutKey(itemIndex-1), _settings.labelFont.F, _settings.labelColor.B, _posIndex.center, center);
				}
				
				//Buy or sell
				if(_posBuyOrSell.width>0) {
					DrawDelimiter(g, pen_d, _posBuyOrSell.x, delimiter_top, delimiter_bottom);
					if(headerItem)
						DrawStringUtil.MiddleCenter(g, "取引", _settings.largeLabelFont.F, _settings.labelColor.B, _posBuyOrSell.center, center);
					else {
						Brush b = item.IsBuying? _settings.buyColor.B : _settings.sellColor.B;
						DrawStringUtil.MiddleCenter(g, _formatter.FormatTradeDescription(item.DealType, item.LongShort, item.NewOrClose), _settings.largeLabelFont.F, b, _posBuyOrSell.center, center);
					}
				}
				
				//Stock
				if(_posStock.width>0) {
					DrawDelimiter(g, pen_d, _posStock.x, delimiter_top, delimiter_bottom);
					if(headerItem)
						DrawStringUtil.MiddleLeftWithClip(g, "通貨", _settings.labelFont.F, _settings.labelColor.B, _posStock.x, center, _posStock.width);
					else {
						// The name starts 8 px inside the column, and the clip width is reduced by
						// the same 8 px, so the text does not run into the next column.
						DrawStringUtil.MiddleLeftWithClip(g, item.Stock.Profile.Name, _settings.labelFont.F, _settings.labelColor.B, _posStock.x + 8, center, _posStock.width - 8);
					}
				}
				
				//Volume
				if(_posVolume.width>0) {
					DrawDelimiter(g, pen_d, _posVolume.x, delimiter_top, delimiter_bottom);
					// Right-aligned values end 3 px (rightMargin) before the column's right edge.
					int x = _posVolume.right - rightMargin;
					if(headerItem)
						DrawStringUtil.MiddleRight(g, "数量", _settings.labelFont.F, _settings.labelColor.B, x, center);
					else
						DrawStringUtil.MiddleRight(g, item.Volume.ToString("N0"), _settings.numberFont.F, _settings.numberColor.B, ref x, center + _settings.numberFontYOffset.V);
				}

				//Condition
				if(_posCondition.width>0) {
					DrawDelimiter(g, pen_d, _posCondition.x, delimiter_top, delimiter_bottom);
					// On the upper line the stop price and then the condition label share x by
					// ref, so both calls work from the same running position.
					int x = _posCondition.right - rightMargin;
					if(headerItem) {
						// Header captions align to the column's right edge itself, without the 3
						// px margin used for values.
						DrawStringUtil.MiddleRight(g, "注文条件", _settings.labelFont.F, _settings.labelColor.B, _posCondition.right, center_t);
						DrawStringUtil.MiddleRight(g, "約定単価", _settings.labelFont.F, _settings.labelColor.B, _posCondition.right, center_b);
					}
					else {
						// The order price is shown only for conditions that OrderingUtil says
						// require one.
						if(OrderingUtil.IsSashineRequired(item.Condition))
							DrawStringUtil.MiddleRight(g, FormatPrice(item.Stock, item.Sashine), _settings.numberFont.F, _settings.numberColor.B, ref x, center_t + _settings.numberFontYOffset.V);
						
						if(item.Condition!=OrderCondition.Normal)
							DrawStringUtil.MiddleRight(g, _formatter.FormatOrderCondition(item.Condition), _settings.labelFont.F, _settings.labelColor.B, ref x, center_t);

						// An order with no fills gets price 0, which leaves the lower line empty.
						// x is reset before drawing, so the average price lines up with the right
						// edge again.
						double price = item.ElementCount==0? 0d : item.AverageTradePrice;
						if(price>0) {
							x = _posCondition.right - rightMargin;
							DrawStringUtil.MiddleRight(g, item.Stock.Profile.FormatPriceD(price), _settings.numberFont.F, _settings.numberColor.B, ref x, center_b + _settings.numberFontYOffset.V);
						}
					}
				}

				//Time
				if(_posTime.width>0) {
					DrawDelimiter(g, pen_d, _posTime.x, delimiter_top, delimiter_bottom);
					if(headerItem) {
						DrawStringUtil.MiddleCenter(g, "発注時刻", _settings.labelFont.F, _settings.labelColor.B, _posTime.center, center_t);
						DrawStringUtil.MiddleCenter(g, "有効期限", _settings.labelFont.F, _settings.labelColor.B, _posTime.center, center_b);
					}
					else {
						// Order date and time go on the upper line, and validity goes on the lower
						// line.
						if(item.OrderTime!=null)
							DrawStringUtil.MiddleLeftWithClip(g, FormatOrderDateTime(item.OrderDate, item.OrderTime), _settings.labelFont.F, _settings.labelColor.B, _posTime.x, center_t, _posTime.width);
						// With no explicit limit date, the text is one of two fixed labels, chosen
						// by whether LimitDate is Today. Otherwise it is the MM/DD date followed
						// by a suffix.
						string limitText = item.LimitDateValue==null? (item.LimitDate==OrderLimitDate.Today? "当日" : "週末") : BDate.FormatMMDD(item.LimitDateValue) + "まで";
						DrawStringUtil.MiddleLeftWithClip(g, limitText, _settings.labelFont.F, _settings.labelColor.B, _posTime.x, center_b, _posTime.width);
					}
				}
				
				//Status
				if(_posStatus.width>0) {
					DrawDelimiter(g, pen_d, _posStatus.x, delimiter_top, delimiter_bottom);
					if(headerItem)
						DrawStringUtil.MiddleCenter(g, "状態", _settings.labelFont.F, _settings.labelColor.B, _posStatus.center, center);
					else {
						string additionalText = item.OrderStatusMessage;
						// Without a status message, the status text is centered vertically. With
						// one, the status moves to the upper line and the message takes the lower
						// line.
						int centerW = String.IsNullOrEmpty(additionalText)? center : center_t;
						// Orders still in Preparing are drawn in reserveColor so they stand apart
						// from submitted orders.
						Brush b = item.OrderStatus==OrderStatus.Preparing? _settings.reserveColor.B : _settings.labelColor.B;
						DrawStringUtil.MiddleCenter(g, _formatter.FormatOrderStatus(item.OrderStatus, item.TransactionStatus), _settings.labelFont.F, b, _posStatus.center, centerW);
						if(!String.IsNullOrEmpty(additionalText))
							DrawStringUtil.MiddleCenter(g, additionalText, _settings.labelFont.F, _settings.labelColor.B, _posStatus.center, center_b);
					}
				}

				//Order ID
				if(_posID.width > 0) {
					DrawDelimiter(g, pen_d, _posID.x, delimiter_top, delimiter_bottom);
					if(headerItem)
						DrawStringUtil.MiddleCenter(g, "番号", _settings.labelFont.F, _settings.labelColor.B, _posID.center, center);
					else 
						DrawStringUtil.MiddleCenter(g, item.UniqueStringEx, _settings.labelFont.F, _settings.labelColor.B, _posID.center, center);
				}
				
				//Order buttons
				if(_posOrder.width>0) {
					DrawDelimiter(g, pen_d, _posOrder.x, delimiter_top, delimiter_bottom);
					if(headerItem)
						DrawStringUtil.MiddleCenter(g, "変更/取消", _settings.labelFont.F, _settings.labelColor.B, _posOrder.center, center);
					else if(item.OrderRestriction!=OrderRestriction.Locked) {
						OrderStatus status = item.OrderStatus;
						if(OrderingUtil.CanCancellableStatus(status, item.TransactionStatus))
							_iconSetInfoForOrdered.Draw(g, _posOrder.center, center);
					}
				}
			}
			catch(Exception) {
				//Just ignore.
			}
		}
		#endregion

		/// <summary>
		/// Works out which row, icon and hover area the pointer is in, and updates state only on
		/// change. Icon hit tests use coordinates relative to the order column's center and the
		/// row's vertical middle (ItemHeight/2).
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);
			
			ItemAndPoint item = GetPointInItem(e.X, e.Y);
			int hoveringItemIndex = item.itemIndex;
			int hoveringIconIndex = -1;

			IconSetInfo iconSet = null;
			bool needDetailedTradeInfo = false;
			if(hoveringItemIndex > 0) {
				TradeOrderItem ti = _items[hoveringItemIndex-1];
				if(hoveringIconIndex==-1 && OrderingUtil.CanCancellableStatus(ti.OrderStatus, ti.TransactionStatus) && ti.OrderRestriction!=OrderRestriction.Locked && _posOrder.width>0) {
					iconSet = _iconSetInfoForOrdered;
					hoveringIconIndex = iconSet.FindHoveringIndex(item.x-_posOrder.center, item.y - ItemHeight/2);
				}
				// The multiple-trade area is tested only for orders with more than one fill, and
				// only when no icon is hovered. For example, with _posCondition.right=400 and
				// ItemHeight 40, the area is the rectangle at (380,12) sized 16x16.
				if(hoveringIconIndex==-1 && ti.ElementCount > 1 && _posCondition.width > 0) {
					Point point = new Point(_posCondition.right - MULTIPLETRADE_ICON_SIZE.Width - 4, ItemHeight/2 - MULTIPLETRADE_ICON_SIZE.Height/2);
					needDetailedTradeInfo = new Rectangle(point, MULTIPLETRADE_ICON_SIZE).Contains(item.x, item.y);
				}
			}

			bool cursorChanged = _hoveringItemIndex!=hoveringItemIndex || _hoveringIconIndex!=hoveringIconIndex;
			// The detail tooltip is re-evaluated when the row changes or when entering or leaving
			// the multiple-trade area flips, independently of the cursor update.
			bool detailedTradeInfoChanged = _hoveringItemIndex!=hoveringItemIndex || _hoveringMultipleTrade != needDetailedTradeInfo;

			if(cursorChanged) {
				Cursor = (hoveringIconIndex!=-1)? Cursors.Hand : Cursors.Default;
				
				_hoveringItemIndex = hoveringItemIndex;
				_hoveringIconIndex = hoveringIconIndex;

				if(hoveringIconIndex<0)
					_toolTip.SetToolTip(this, null);
				else
					_toolTip.SetToolTip(this, iconSet.GetAt(hoveringIconIndex).toolTipText);
			}

			if(detailedTradeInfoChanged) {
				if(needDetailedTradeInfo) {
					TradeOrderItem ti = _items[hoveringItemIndex - 1];
					// Orders with more fills than MaxTradeElementForToolTip open a
					// DetailedTradeList popup at the screen point. Smaller ones get the text
					// tooltip, shown for 3600000 ms (one hour).
					if(ti.ElementCount > VelnonexRoot.FixedPreferences.Ordering.MaxTradeElementForToolTip) {
						DetailedTradeList s = new DetailedTradeList();
						s.Popup(ti, PointToScreen(e.Location));
					}
					else {
						_multipleTradeInfoToolTip.Active = true;
						_multipleTradeInfoToolTip.Show(FormatMultipleTradeInfoText(ti), this, e.Location, 3600000);
					}
				}
				else
					_multipleTradeInfoToolTip.Active = false;

				Invalidate();
				_hoveringItemIndex = hoveringItemIndex;
				_hoveringMultipleTrade = needDetailedTradeInfo;
			}
		}

		/// <summary>
		/// Builds one line per fill (time as HH:MM, the price followed by the yen sign, and the
		/// volume with the stock's unit), with lines joined by CRLF. An order with no fills yields
		/// an empty string.
		/// </summary>
		private string FormatMultipleTradeInfoText(TradeOrderItem item) {
			StringBuilder sb = new StringBuilder();
			string unit = item.Stock.Profile.VolumeUnitString;
			foreach(TradeOrderItem.Element e in item.Trades) {
				if(sb.Length > 0)
					sb.Append("\r\n");
				sb.Append(BTime.FormatHHMM(e.Time)).Append(" ");
				sb.Append(FormatPrice(item.Stock, e.Price)).Append("円").Append(" ");
				sb.Append(e.Volume.ToString("N0")).Append(unit);
			}
			return sb.ToString();
		}

		/// <summary>
		/// A left click runs an icon action only on an unlocked, cancellable row. Icon 0 opens the
		/// change form and icon 1 cancels. A right click opens the column visibility menu instead.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e) {
			base.OnMouseUp(e);	
			if(e.Button == MouseButtons.Left) {
				ItemAndPoint item = GetPointInItem(e.X, e.Y);
				
				if(item.itemIndex>0) {
					TradeOrderItem ti = _items[item.itemIndex-1];
					if(ti.OrderRestriction==OrderRestriction.Locked)
						return;
					OrderStatus status = ti.OrderStatus;
					if(OrderingUtil.CanCancellableStatus(status, ti.TransactionStatus)) {
						int iconIndex = _iconSetInfoForOrdered.FindHoveringIndex(item.x-_posOrder.center, item.y - ItemHeight/2);
						if(iconIndex==0) {
							ShowChangeOrderForm(ti);
							return;
						}
						else if(iconIndex==1) {
							CancelOrder(ti);
							return;
						}
					}
				}
			}
			else if(e.Button == MouseButtons.Right)
				ShowVisibleConfigContextMenu();
		}

		/// <summary>
		/// The new hidden-column set is saved to preferences first. The columns are then laid out
		/// again and the parent form adjusts its width to match.
		/// </summary>
		protected override void OnVisibleConfigChanged() {
			VelnonexRoot.FixedPreferences.Ordering.OrderListHiddenColumns = FormatHiddenColumns();
			AdjustPositions(ContentWidth);
			_parentForm.AdjustWidthInfo();
			Invalidate();
		}

		/// <summary>
		/// index is zero-based into _items, with no header offset. Out-of-range indexes and orders
		/// that are not cancellable are ignored.
		/// </summary>
		public override void DoActionByNumericIndex(int index) {
			if(index >= 0 && index < _items.Count) {
				TradeOrderItem ti = _items[index];
				if(OrderingUtil.CanCancellableStatus(ti.OrderStatus, ti.TransactionStatus))
					ShowChangeOrderForm(ti);
			}
		}

		/// <summary>
		/// A Preparing order reopens the form as a new or closing order, depending on NewOrClose. A
		/// submitted order opens in change mode, unless it is Locked or CancelOnly, in which case a
		/// warning is shown and nothing opens.
		/// </summary>
		private void ShowChangeOrderForm(TradeOrderItem item) {
			OrderFormParameter param;
			if(item.OrderStatus==OrderStatus.Preparing) {
				//preparng data
				if(item.NewOrClose==OrderNewClose.New)
					param = OrderFormParameter.ForNewPosition(item);
				else
					param = OrderFormParameter.ForClosePosition(item);
			}
			else {
				if(item.OrderRestriction==OrderRestriction.Locked || item.OrderRestriction==OrderRestriction.CancelOnly) {
					BUtil.ShowWarningMessageBox("この注文は変更できません。");
					return;
				}
				param = OrderFormParameter.ForChangeOrder(item);
			}
			OrderingPlugin.Instance.Commands.OpenOrderFormCommand(CastCommandTarget(), param);
		}

		/// <summary>
		/// A Preparing order is only removed from the reserved list, and the change event fires on
		/// the derivative or stock side, depending on the stock profile. A submitted order is
		/// cancelled with the saved PIN and then marked locally as Cancelled with Lock transaction
		/// status. IllegalOrderException is shown as a warning, and other exceptions are reported.
		/// The cursor is reset and the list repainted in every case that reaches the end, but not
		/// on the early returns.
		/// </summary>
		private void CancelOrder(TradeOrderItem item) {
			try {
				if(item.OrderStatus==OrderStatus.Preparing) {
					VelnonexRoot.OrderDataProvider.RemoveReservedOrder(item);
					if(item.Stock.Profile.IsDerivative)
						VelnonexRoot.OrderDataProvider.DerivativeOrder.CallEventDelegates();
					else 
						VelnonexRoot.OrderDataProvider.StockOrder.CallEventDelegates();
				}
				else {
					string pinCode = null;
					if(item.OrderRestriction==OrderRestriction.Locked) {
						BUtil.ShowWarningMessageBox("この注文は取り消しできません。");
						return;
					}

					if(pinCode==null && !GetPinCode(out pinCode))
						return;
					VelnonexRoot.OrderDataProvider.SendCancelOrder(item, pinCode);
					item.OrderStatus = OrderStatus.Cancelled;
					item.TransactionStatus = OrderTransactionStatus.Lock;
				}
			}
			catch(IllegalOrderException ex) {
				BUtil.ShowWarningMessageBox(ex.Message);
			}
			catch(VelnonexException ex) {
				Poderosa.RuntimeUtil.ReportException(ex);
			}
			catch(Exception ex) {
				Poderosa.RuntimeUtil.ReportException(ex);
			}
			Cursor = Cursors.Default;
			Invalidate();
		}

		/// <summary>
		/// Succeeds only when the saved PIN is marked verified. Otherwise it returns false, and
		/// CancelOrder stops without any message.
		/// </summary>
		private bool GetPinCode(out string pinCode) {
			if(VelnonexRoot.FixedPreferences.PinCodeVerified) {
				pinCode = VelnonexRoot.FixedPreferences.SavedPinCode;
				return true;
			}
			else {
				pinCode = null;
				return false;
			}
		}
		
		/// <summary>
		/// Creates each column with a caption and a default width. The array order sets the
		/// left-to-right display order that AdjustPositions uses to chain x positions.
		/// Preference-hidden columns are applied right away.
		/// </summary>
		private void CreateItemPositions() {
			_posIndex = new ItemPosition("番号", 32, true, true);
			_posStock = new ItemPosition("通貨", 120, true, true);
			_posStatus = new ItemPosition("状態", 80, true, true);
			_posOrder = new ItemPosition("変更/取消", 72, true, true);
			_posBuyOrSell = new ItemPosition("取引", 60, true, true);
			_posVolume = new ItemPosition("数量", 72, true, false);
			_posCondition = new ItemPosition("注文タイプ/逆指値条件", 112, true, false);
			_posTime = new ItemPosition("発注時刻/有効期限", 80, true, false);
			_posID = new ItemPosition("注文番号", 48, false, false);

			_itemPositions = new ItemPosition[]{_posIndex, _posBuyOrSell, _posStock, _posVolume, _posCondition, _posTime, _posStatus, _posID, _posOrder};

			AdjustItemPositionVisibility(VelnonexRoot.FixedPreferences.Ordering.OrderListHiddenColumns);
		}

		/// <summary>
		/// A negative width is clamped to 0. Fixed widths are requested in a priority order that
		/// differs from display order, with index, stock, status and order first. Any width left
		/// over is spread over the stock and volume columns. x positions then chain in display
		/// order; for example, widths 32 and 60 give x = 0, 32 and 92.
		/// </summary>
		private void AdjustPositions(int width) {
			ItemPositionAlloc alloc = new ItemPositionAlloc();
			alloc.remain = Math.Max(0, width);

			SetFixedPositionWidth(_posIndex, ref alloc);
			SetFixedPositionWidth(_posStock,ref alloc);
			SetFixedPositionWidth(_posStatus, ref alloc);
			SetFixedPositionWidth(_posOrder, ref alloc);
			SetFixedPositionWidth(_posBuyOrSell, ref alloc);
			SetFixedPositionWidth(_posVolume, ref alloc);
			SetFixedPositionWidth(_posCondition, ref alloc);
			SetFixedPositionWidth(_posTime, ref alloc);
			SetFixedPositionWidth(_posID, ref alloc);
			if(alloc.remain>0)
				AdjustRemainingWidth2(_posStock, _posVolume, alloc.remain);

			_itemPositions[0].x = 0;
			for(int i=1; i<_itemPositions.Length; i++)
				_itemPositions[i].x = _itemPositions[i-1].right;

			_omittedItemExists = alloc.omitted_flag;
		}

		/// <summary>
		/// A single icon, offset by half its width so that it sits centered on the column.
		/// </summary>
		private static IconSetInfo CreateIconSetForPreparingOrderItem() {
			IconList il = OrderingPlugin.OrderingIcons;
			int halfSize = il.IconSize.Width / 2;

			IconSetInfo info = new IconSetInfo(il, new IconPosition[] {
				  new IconPosition((int)OrderingIconID.StockOrder, -halfSize, "発注")
			});
			return info;
		}

		/// <summary>
		/// The change icon ends 1 px left of the column center, and the cancel icon starts 1 px
		/// right of it. For example, with 16 px icons, halfSize is 8, so the change icon sits at
		/// -17 and the cancel icon at +1.
		/// </summary>
		private static IconSetInfo CreateIconSetForOrderedOrderItem() {
			IconList il = OrderingPlugin.OrderingIcons;
			int halfSize = il.IconSize.Width / 2;

			IconSetInfo info = new IconSetInfo(il, new IconPosition[] {
				new IconPosition((int)OrderingIconID.OrderChange, - halfSize*2 - 1, "変更"),
				new IconPosition((int)OrderingIconID.OrderCancel, 1, "取り消し")
			});
			return info;
		}

		private static string FormatPrice(Stock stock, int value) {
			return stock.Profile.FormatPrice(value);
		}
		
		/// <summary>
		/// The MM/DD date prefix is added only when the date is non-null and differs from the
		/// current ordering date. Otherwise just HH:MM is returned.
		/// </summary>
		private static string FormatOrderDateTime(BDate date, BTime time) {
			string dt = null;
			if(date != null && date.AsInt()!=VelnonexRoot.DataSourceHost.GetCurrentOrderingDate())
				dt = BDate.FormatMMDD(date);
			string display_t = BTime.FormatHHMM(time);
			return dt==null? display_t : (dt + " " + display_t);
		}


		/// <summary>
		/// Size of the hit area, at the right end of the condition column, that triggers the
		/// multiple-trade details.
		/// </summary>
		private static readonly Size MULTIPLETRADE_ICON_SIZE = new Size(16, 16);
	}

}
