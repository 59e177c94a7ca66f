/*
 * Hosts a stock chart inside a Poderosa view. It owns the ChartDrawing that renders the session's
 * chart document, a horizontal scroll bar that selects the visible window, a code input box for
 * choosing the stock, an indicator editor, and a delayed tooltip for sticky-note bodies. Attach
 * and DocumentEvent call SubscribeCompleteOrError once the document has stopped loading; that call
 * binds the document to the drawing, sizes the scroll bar to the latest candles and fills the code
 * box. Resizing, scroll-bar changes, keys and the wheel all work through the scroll bar's end
 * position, which SectionInfo converts into the drawing's DisplayPosition.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Poderosa;
using Poderosa.Forms;
using Poderosa.Commands;
using Poderosa.Sessions;

using Velnonex.Environment;
using Velnonex.Data;
using Velnonex.Forms;
using Velnonex.Checker;
using Velnonex.Drawing;

using Brarevan;
using Brarevan.Forms;
using Brarevan.LocationOperation;


namespace Velnonex.Chart {
	/// <summary>
	/// Subclasses supply the context menus, because both menu factories here return null and a
	/// right click then shows nothing. They may also extend ReloadPreference, PrepareStockChange
	/// and DocumentEvent.
	/// </summary>
	public abstract class ChartViewContentBase : VelnonexViewContent {
		private ChartSessionBase _sessionBase;
		protected ChartDrawing _chartDrawing;
		protected ChartDrawingSettings _chartDrawingSettings;
		protected CodeInputBox _codeInputBox;
		protected BrarevanScrollBar _scrollBar;
		protected IndicatorEditor _indicatorEditor;

		/// <summary>
		/// Sticky leaf whose icon the pointer last hovered. The news-body timer, the body tooltip
		/// and ManualResize all read it, and OnMouseMove resets it to null once the pointer is off
		/// every sticky icon.
		/// </summary>
		private RuntimeStickyLeaf _lastHoveredStickyLeaf;
		private LongTextToolTip _newsBodyToolTip;
		/// <summary>
		/// Starts on hover over a title-only sticky icon. OnNewsBodyTimer stops it after its first
		/// tick, so it works as a one-shot 800 ms delay.
		/// </summary>
		private Timer _newsBodyTimer;

		protected RectOp _rectangleOperator;
		/// <summary>
		/// Drag state for moving an existing free line, shared by OnMouseDown, OnMouseMove and
		/// OnMouseUp.
		/// </summary>
		protected FreeLineDraggingInfo _freeLineDraggingInfo;
		/// <summary>
		/// When false, OnMouseMove skips indicator hit testing, so no indicator element gets focus
		/// or the hand cursor.
		/// </summary>
		protected bool _enableIndicatorToolTip;
		/// <summary>
		/// The one indicator element currently marked Focused. It is kept so the old element can be
		/// unfocused before a new one is focused, and so OnMouseLeave can clear it.
		/// </summary>
		private RuntimeIndicatorElement _focusedIndicatorElement;

		/// <summary>
		/// Rebuilt by ManualResize from GetOmittedScreenItemList; null when nothing is omitted.
		/// </summary>
		protected string _omittedItemInfoText;
		/// <summary>
		/// One-shot callback, invoked and then cleared the first time SubscribeCompleteOrError sees
		/// a Complete document.
		/// </summary>
		private VoidVoidDelegate _subscribeCompleteEvent;
		/// <summary>
		/// Client point of the right click that opened the last context menu. It is stored before
		/// the menu shows, so menu commands can act at the click point.
		/// </summary>
		private Point _lastContextMenuMousePosition;

		/// <summary>
		/// Creates and styles the child controls but adds none of them to a container;
		/// SubscribeCompleteOrError adds the scroll bar and code box later.
		/// </summary>
		public ChartViewContentBase(ChartSessionBase sessionbase, ChartDocumentBase doc) {
			_sessionBase = sessionbase;
			_chartDrawingSettings = VelnonexRoot.FixedPreferences.Chart.ChartDrawingSettings;

			_chartDrawing = new ChartDrawing(_container, VelnonexPlugin.Instance.SansaPlatform, _chartDrawingSettings);
			_chartDrawing.ReloadCandleSettings();
			VelnonexPlugin.Instance.SansaPlatform.AssureStart(); //まだJITSさんが開始してなかったら開始を指示 "LazyStart"

			_scrollBar = new BrarevanHScrollBar();
			_scrollBar.ScrollValueUIChanged += new EventHandler(OnScrollBarValueUIChanged);

			_codeInputBox = new CodeInputBox();
			_codeInputBox.Location = new Point(4, 4);
			_codeInputBox.Size = new Size(272, 24);
			// Cloned so the box holds its own Font object rather than the preferences' instance.
			_codeInputBox.Font = (Font)_chartDrawingSettings.stockBoxFont.F.Clone();
			_codeInputBox.BackColor = Color.Black;
			_codeInputBox.CodeColor = _chartDrawingSettings.stockCodeColor.col;
			_codeInputBox.NameColor = _chartDrawingSettings.stockNameColor.col;
			// ForDaily is true exactly when the document is a StaticChartDocument.
			_codeInputBox.DataProvider = new CodeDropDownDataProvider() {
				ForDaily = doc is StaticChartDocument
			};
			_codeInputBox.StockChanged += new EventHandler(OnStockChanged);

			_indicatorEditor = new IndicatorEditor(this);
			_enableIndicatorToolTip = true;
			_freeLineDraggingInfo = new FreeLineDraggingInfo();

			_newsBodyTimer = new Timer();
			_newsBodyTimer.Tick += new EventHandler(OnNewsBodyTimer);
			_newsBodyTimer.Interval = 800;
			_newsBodyToolTip = new LongTextToolTip();
		}

		#region プロパティ

		public ChartSessionBase ChartSessionBase {
			get {
				return _sessionBase;
			}
		}
		public override IPoderosaDocument IPoderosaDocument {
			get {
				return _sessionBase.IPoderosaDocument;
			}
		}
		public ChartDrawingSettings ChartDrawingSettings {
			get {
				return _chartDrawingSettings;
			}
		}
		public ChartDrawing ChartDrawing {
			get {
				return _chartDrawing;
			}
		}

		public Point LastContextMenuMousePosition {
			get {
				return _lastContextMenuMousePosition;
			}
		}
		public bool EnableIndicatorToolTip {
			get {
				return _enableIndicatorToolTip;
			}
			set {
				_enableIndicatorToolTip = value;
			}
		}

		public VoidVoidDelegate SubscribeCompleteEvent {
			get {
				return _subscribeCompleteEvent;
			}
			set {
				_subscribeCompleteEvent = value;
			}
		}

		#endregion

		#region ライフサイクル

		/// <summary>
		/// If the document has already left the Loading state, it is bound at once. Otherwise
		/// DocumentEvent binds it when the status changes.
		/// </summary>
		public override void Attach(VelnonexDefaultControl parent) {
			_container = parent;
			_container.BackColor = VelnonexRoot.FixedPreferences.Chart.DefaultBackColor;
			_chartDrawing.SetParent(_container);
			ManualResize();
			if (_sessionBase.ChartDocument.DocumentStatus != VelnonexDocumentStatus.Loading) {
				SubscribeCompleteOrError();
			}
		}

		/// <summary>
		/// Clearing the data source lets DocumentEvent rebind the document later. The indicator
		/// tooltip is hidden first because the container reference is dropped next.
		/// </summary>
		public override void Detach() {
			if (_indicatorEditor.Visible) _indicatorEditor.HideIndicatorToolTip();
			_container = null;
			_chartDrawing.SetParent(null);
			_chartDrawing.SetChartDataSource(null);
			_scrollBar.AsControl.Parent = null;
			_codeInputBox.Parent = null;
		}
		public override void Dispose() {
			base.Dispose();
			_scrollBar.Dispose();
			_codeInputBox.Dispose();
			_indicatorEditor.Dispose();
			_newsBodyToolTip.Dispose();
			_newsBodyTimer.Dispose();
			// Null-checked, unlike the other members, which the constructor always creates.
			if (_chartDrawing != null) _chartDrawing.Dispose();
		}

		#endregion

		/// <summary>
		/// Per-chart volume height and candle appearance are read from the session's source schema.
		/// The global volume height and CandleAppearance.Normal are passed to ParseUtil as
		/// defaults, and ReloadCandleSettings then reapplies the candle settings.
		/// </summary>
		public virtual void ReloadPreference() {
			_codeInputBox.FontEx = (Font)_chartDrawingSettings.stockBoxFont.F.Clone();
			_codeInputBox.CodeColor = _chartDrawingSettings.stockCodeColor.col;
			_codeInputBox.NameColor = _chartDrawingSettings.stockNameColor.col;
			// Applied after the font and both colors are changed, so the box picks up all three
			// together.
			_codeInputBox.CommitStyle();
			
			_chartDrawing.ChartLocalSettings.volumeAreaHeight = ParseUtil.ParseInt(_sessionBase.GetSourceSchema().VolumeHeightInfo.Value, _chartDrawingSettings.volumeAreaHeight.V);
			_chartDrawing.ChartLocalSettings.candleAppearance = ParseUtil.ParseEnum<CandleAppearance>(_sessionBase.GetSourceSchema().CandleAppearance.Value, CandleAppearance.Normal);
			_chartDrawing.ReloadCandleSettings();
			if (_container!=null) _container.BackColor = VelnonexRoot.FixedPreferences.Chart.DefaultBackColor;
		}

		public void ReplaceDocument(ChartDocumentBase doc) {
			_chartDrawing.SetChartDataSource(doc);
		}

		public override void AdjustActiveDocumentStatus(bool active) {
			// The code box of the active pane turns dark blue; inactive panes keep the black set
			// in the constructor.
			_codeInputBox.BackColor = active ? Color.FromArgb(0, 0x30, 0x60) : Color.Black;
		}
		/// <summary>
		/// Unbinding makes ManualResize and the mouse handlers treat the chart as empty until
		/// DocumentEvent rebinds it through SubscribeCompleteOrError.
		/// </summary>
		public virtual void PrepareStockChange() {
			_chartDrawing.SetChartDataSource(null);
		}

		public virtual IPoderosaMenuGroup[] CreateContextMenuContent() {
			return null;
		}
		public virtual IPoderosaMenuGroup[] CreateFreeLineMenuContent(FreeLine line) {
			return null;
		}

		public virtual void GetOmittedScreenItemList(ref List<string> list) {
			_chartDrawing.GetOmittedScreenItemList(ref list);
		}

		/// <summary>
		/// Rebinds only when the view is unbound and loading has ended, so repeated events after
		/// binding do nothing.
		/// </summary>
		public virtual void DocumentEvent() {
			if (_chartDrawing.ChartDataSource == null && _sessionBase.ChartDocument.DocumentStatus != VelnonexDocumentStatus.Loading) {
				SubscribeCompleteOrError();
			}
		}

		/// <summary>
		/// The IsDisposed guard covers calls that arrive after Dispose; a null stock clears the
		/// box.
		/// </summary>
		public void ResetCodeInputBox(Stock stock) {
			if (!_codeInputBox.IsDisposed) _codeInputBox.SetTextExternal((stock == null) ? "" : CodeDropDownDataProvider.DefaultFormat(stock.Profile));
		}

		public override void NotifySplitMarkStateChanged() {
		}

		/// <summary>
		/// The split-mark area leaves out the scroll bar's height at the bottom; for example, a
		/// 600-pixel-high client with a 17-pixel bar gives 583.
		/// </summary>
		public override Rectangle SplitMarkDisplayRect {
			get {
				Rectangle r = _container.ClientRectangle;
				r.Height -= _scrollBar.AsControl.Height;
				return r;
			}
		}

		#region コンテンツの外観まわりのメソッド

		public override void OnResize() {
			base.OnResize();
			ManualResize();
		}

		public override void OnGotFocus() {
			base.OnGotFocus();
		}

		/// <summary>
		/// For a bound, Complete document this recomputes the scroll range, keeps the current right
		/// end where it still fits, and rebuilds the drawing. In every other case it disables the
		/// scroll bar and only repaints.
		/// </summary>
		public override void ManualResize() {
			if (_container == null)
				return;
			if (_chartDrawing.ChartDataSource != null) {
				_rectangleOperator.Rect(_container.ClientRectangle);
				List<string> tracker = null;
				GetOmittedScreenItemList(ref tracker);
				if (tracker != null) _omittedItemInfoText = string.Format("サイズが十分大きくないため{0}の表示が省略されています", StringUtil.ConcatString(tracker, ", "));
				else _omittedItemInfoText = null;
				if (_sessionBase.ChartDocument.DocumentStatus == VelnonexDocumentStatus.Complete) {
					// The range is the number of candles that fit the new size against the
					// section's total display length.
					_scrollBar.SetRange(_chartDrawing.GetMaxCandleCount(), _sessionBase.ChartDocument.SectionInfo.GetDisplayLength());
					//スクロールバーの対策を行ってからDisplayLengthを調整する
					CHARTPOSITION pos = _chartDrawing.DisplayPosition;
					// Takes the smaller of the scroll end and the drawing's end index. For
					// example, with ScrollEndPosition 100, a drawing ending at 120 moves to 100,
					// while one ending at 80 stays at 80.
					if (!pos.IsEmpty) _scrollBar.SetScrollPositionByEnd(Math.Min(_scrollBar.ScrollEndPosition, _chartDrawing.DisplayPosition.ToDisplayIndex()));
					// Converting back from the scroll end keeps DisplayPosition in step with the
					// scroll bar.
					_chartDrawing.DisplayPosition = _sessionBase.ChartDocument.SectionInfo.GetChartPosition(_scrollBar.ScrollEndPosition);
					_chartDrawing.DataUpdateDirect();	//サイズが変わったので再構成が必要
					// Sticky leaf bounds can move after the rebuild, so the body tooltip is placed
					// again.
					AdjustNewsBodyToolTip(_lastHoveredStickyLeaf);
					return;
				}
			}
			_scrollBar.Disable();
			_container.Invalidate();
		}

		public override void OnBeforeSansaTick() {
			base.OnBeforeSansaTick();
			// While loading, _invalidateMark is called on each platform tick; PaintIncompleteCases
			// draws the waiting mark from the root timer's tick.
			if (_container != null && !_container.IsDisposed && _sessionBase.ChartDocument.DocumentStatus == VelnonexDocumentStatus.Loading) _invalidateMark();
		}

		#endregion

		#region スクロールバー操作
		public void AdjustToLatest() {
			if (_sessionBase.ChartDocument.DocumentStatus != VelnonexDocumentStatus.Complete) return;
			// With no main drawing area, the range is set to (1, 0) instead of jumping to the
			// newest candle.
			if (_chartDrawing.MainLocation.IsEmpty) //OnPaintでチェックしていたが、ここで対策する方がきれい
				_scrollBar.SetRange(1, 0);
			else
				_scrollBar.SetValueToMaximum();
		}

		/// <summary>
		/// Called when the user moves the scroll bar: the end position becomes the DisplayPosition,
		/// and the data is rebuilt only while the view is attached.
		/// </summary>
		void OnScrollBarValueUIChanged(object sender, EventArgs args) {
			int pos = _scrollBar.ScrollEndPosition;
			_chartDrawing.DisplayPosition = _sessionBase.ChartDocument.SectionInfo.GetChartPosition(pos);
			if (_container != null)
				_chartDrawing.DataUpdateDirect();
		}
		#endregion

		#region コード入力ボックス

		protected virtual void OnStockChanged(object sender, EventArgs args) {
			// Looks up the stock by exact code and switches the session to that stock's Primary
			// listing.
			AbstractStockProfile profile = VelnonexRoot.GlobalStockCollection.FindExact(_codeInputBox.CurrentItem.Code);
			_sessionBase.SetCurrentStockCommand(profile.Primary);
		}
		#endregion

		#region マウスイベント

		/// <summary>
		/// The checks run in priority order and each one that handles the press returns: figure
		/// icon toggle, figure drag, sticky icon, drag of the focused free line, then a new line
		/// inside the main area. Only one action happens per press.
		/// </summary>
		public override void OnMouseDown(MouseEventArgs args) {
			if (_sessionBase.ChartDocument.DocumentStatus != VelnonexDocumentStatus.Complete) return;
			FreeLineSet set = _sessionBase.ChartDocument.FreeLineSet;
			if (args.Button == MouseButtons.Left) {
				if (_chartDrawing.MainLocation.IsEmpty) return;
				if (!_chartDrawing.FigureDrawingPosition.IsDragging) {
					Rectangle rect = _chartDrawing.FigureAreaRect;
					// A click on the icon at the figure area's top-right corner turns the figure
					// panel on or off.
					if (IndicatorFigureDrawing.TopRightToIconRect(rect.Right, rect.Top).Contains(args.Location)) {
						_chartDrawing.ChartLocalSettings.enableFigureDrawing = !_chartDrawing.ChartLocalSettings.enableFigureDrawing;
						_container.Invalidate();
						return;
					} else if (_chartDrawing.ChartLocalSettings.enableFigureDrawing && rect.Contains(args.Location)) {
						_chartDrawing.FigureDrawingPosition.StartDrag(_container.PointToScreen(args.Location));
						// Records the chart position under the pointer for the length of the
						// figure drag; OnMouseUp resets it to empty.
						_chartDrawing.ChartLocalSettings.lastLockedIndicatorFigurePos = _chartDrawing.GetChartPositionFromXPos(args.X);
						_container.Cursor = Cursors.Hand;
						_container.Invalidate();
						return;
					}
				}
				if (MouseActionForSticky(args.Location, false)) return;

				FreeLine line;
				if (!_freeLineDraggingInfo.IsDragging && set.FocusedLine != null) {
					line = set.FocusedLine;
					// With exactly Ctrl held, the focused line is cloned and added, and the copy
					// is dragged while the original stays in place.
					if (Control.ModifierKeys == Keys.Control) {
						line = line.Clone();
						set.AddFreeLine(line);
					}
					_freeLineDraggingInfo.StartDrag(line, _sessionBase.ChartDocument, args.Location);
					_container.Cursor = Cursors.Hand;
					_container.Invalidate();
					return;
				}

				if (_chartDrawing.MainLocation.Contains(args.Location)) {
					set.StartDrawingNewLine(_sessionBase.ChartDocument, _chartDrawing, args.Location);	//マウスのポジションだけで十分なので、preprocessedinfoもじゅうぶんである
				}
			}
		}

		/// <summary>
		/// The left button finishes a figure drag, a new line or a free-line drag; the right button
		/// opens either the free-line menu or the general context menu.
		/// </summary>
		public override void OnMouseUp(MouseEventArgs args) {
			FreeLineSet set = _sessionBase.ChartDocument.FreeLineSet;
			if (args.Button == MouseButtons.Left) {
				if (_sessionBase.ChartDocument.DocumentStatus != VelnonexDocumentStatus.Complete) return;
				if (_chartDrawing.MainLocation.IsEmpty) return;
				if (_chartDrawing.FigureDrawingPosition.IsDragging) {
					BRect rect = new BRect(_container.ClientRectangle);
					_chartDrawing.FigureDrawingPosition.EndDrag(rect, _container.PointToScreen(args.Location), _chartDrawing.FigureAreaRect.Size);
					_chartDrawing.ChartLocalSettings.lastLockedIndicatorFigurePos = CHARTPOSITION.Empty(null);
					_container.Cursor = Cursors.Default;
					_container.Invalidate();
				}

				if (set.IsDrawingNewLine) {  //フラグ値によって挙動が変わる

					// EndDrawingNewLine can return null, and only a non-null line is reported to
					// the document. Serialization runs either way.
					FreeLine line = set.EndDrawingNewLine(_sessionBase.ChartDocument, _chartDrawing, args.Location);
					if (line != null) _sessionBase.ChartDocument.OnFreeLineAdded(line);
					SerializeFreeLine(set);
					_container.Invalidate();
				}
				if (_freeLineDraggingInfo.IsDragging) {
					// A press and release less than 8 apart by GetDistance counts as a click
					// rather than a move, and clicking a focused line removes it.
					if (_freeLineDraggingInfo.GetDistance(args.X, args.Y) < 8) {  //マウスが動いてないものとみなす
						set.RemoveFocusedLine();
						_sessionBase.ChartDocument.OnFreeLineRemoved(_freeLineDraggingInfo.TargetLine);
					}
					_freeLineDraggingInfo.EndDrag();
					_container.Cursor = Cursors.Default;
					SerializeFreeLine(set);
					_container.Invalidate();
				}
			}

			if (args.Button == MouseButtons.Right) {
				IPoderosaMenuGroup[] groups;
				// A focused free line takes precedence over the general chart menu.
				if (set.FocusedLine != null) {
					groups = CreateFreeLineMenuContent(set.FocusedLine);
				} else {
					groups = CreateContextMenuContent();
				}
				if (groups != null && _container != null) {
					IPoderosaForm form = _container.FindForm() as IPoderosaForm;
					// Stored before the menu is shown, so LastContextMenuMousePosition is current
					// while commands run.
					_lastContextMenuMousePosition = args.Location;
					form.ShowContextMenu(groups, this, _container.PointToScreen(args.Location), ContextMenuFlags.None);
					_container.Invalidate();
				}
			}
		}

		/// <summary>
		/// Minutely charts are never persisted. For other units, the serialized lines are stored
		/// under the current stock, chart unit and chart scale.
		/// </summary>
		internal void SerializeFreeLine(FreeLineSet lineset) {
			if (_sessionBase.GetSourceSchema().ChartUnit != Values.Quote.QuoteUnit.Minutely) {
				ChartSchema s = _sessionBase.GetSourceSchema();
				FreeLineSerializeUtil.SetValue(_sessionBase.CurrentStock, s.ChartUnit, s.ChartScale, lineset.Serialize(_sessionBase.ChartDocument.SourceQuote));
			}
		}

		/// <summary>
		/// Runs a cascade in which each stage that sets handled blocks the later ones: figure drag,
		/// new-line drawing, figure hover, indicator hover, free-line drag, focused-line hit test,
		/// then sticky icons. The tracking line is updated in every case, and the cursor falls back
		/// to Default.
		/// </summary>
		public override void OnMouseMove(MouseEventArgs args) {
			base.OnMouseMove(args);
			if (_chartDrawing.ChartDataSource == null) return;
			if (_chartDrawing.MainLocation.IsEmpty) return;

			ChartDocumentBase doc = _sessionBase.ChartDocument;
			FreeLineSet lineset = doc.FreeLineSet;
			//マウスカーソルを被描画対象領域の中にある時だけヒットチェックする
			Cursor newcursor = null;
			bool handled = false;
			if (_chartDrawing.FigureDrawingPosition.IsDragging) {
				Rectangle rect = _chartDrawing.FigureAreaRect;
				_container.Invalidate(DrawingUtil.InflateRect(rect, 30));
				handled = true;
			} else if (lineset.IsDrawingNewLine) {  //フラグ値によって挙動が変わる
				lineset.OnMouseMoveNewLine(doc, _chartDrawing, args.Location);
				_container.Invalidate();
				handled = true;
			} else {
				Rectangle rect = _chartDrawing.FigureAreaRect;
				// While the figure panel is off, only its icon is hot; while it is on, the whole
				// figure area is.
				bool infigure = !_chartDrawing.ChartLocalSettings.enableFigureDrawing ? IndicatorFigureDrawing.TopRightToIconRect(rect.Right, rect.Top).Contains(args.Location) : rect.Contains(args.Location);
				if (infigure) {
					newcursor = Cursors.Hand;
					handled = true;
				}
			}
			// While an indicator is being edited, hover focus stays fixed.
			if (!handled && !_indicatorEditor.IsEditing) {
				RuntimeIndicatorElement elem = _enableIndicatorToolTip ? _chartDrawing.FindRuntimeIndicatorFormMousePosition(args.X, args.Y) : null;
				_indicatorEditor.OnMouseMove(elem, args);
				// Focus moves and a repaint is requested only when the element under the pointer
				// differs from the focused one.
				if (!ReferenceEquals(_focusedIndicatorElement, elem)) {
					if (_focusedIndicatorElement != null) {
						_focusedIndicatorElement.Focused = false;
						_focusedIndicatorElement = null;
					}
					if (elem != null) {
						elem.Focused = true;
						_focusedIndicatorElement = elem;
					}
					if (elem != null) newcursor = Cursors.Hand;
					_container.Invalidate();
					handled = true;
				}
			}
			// A free line moves only while the left button is held.
			if (!handled && args.Button == MouseButtons.Left && _freeLineDraggingInfo.IsDragging) { //ドラッグでフリーラインの移動
				_freeLineDraggingInfo.ProcessDrag(args.X, args.Y, _chartDrawing);
				_container.Invalidate();
				handled = true;
			}
			if (!handled && !lineset.IsDrawingNewLine) {
				bool changed = lineset.OnMouseMoveFocusedLine(doc, _chartDrawing, args.Location);
				if (changed) _container.Invalidate();
				if (lineset.FocusedLine != null) {
					newcursor = Cursors.Hand;
					handled = true;
				}
			}
			if (!handled && doc.StickySet.Count > 0) {
				CHARTPOSITION chartpos = _chartDrawing.GetChartPositionFromXPos(args.X);
				// An index of -1 skips sticky hit testing.
				int index = chartpos.ToDataIndexSoft();
				bool onsticky = false;
				RuntimeStickyLeaf leaf;
				if (index != -1 && doc.StickyHitTest(args.Location, index, out leaf) && leaf.Sticky.TextStyle == StickyTextStyle.TitleAndBody) {
					onsticky = leaf.IconBound.Contains(args.Location);
					if (onsticky) {
						// The timer starts only for a title-only leaf, only when the timer is not
						// already running, and only for a leaf other than the last one hovered.
						// Resting on the same icon therefore does not restart the delay.
						if (leaf.TextStyle == StickyLeafTextStyle.TitleOnly && !_newsBodyTimer.Enabled && !ReferenceEquals(_lastHoveredStickyLeaf, leaf)) {
							_lastHoveredStickyLeaf = leaf;
							_newsBodyTimer.Start();
						}
						newcursor = Cursors.Hand;
					}
				}
				// Moving off every icon cancels any pending delay and hides the body tooltip.
				if (!onsticky) {
					if (_newsBodyTimer.Enabled) _newsBodyTimer.Stop();
					_lastHoveredStickyLeaf = null;
					AdjustNewsBodyToolTip(_lastHoveredStickyLeaf);
				}
				handled = onsticky;
			}

			_chartDrawing.OnMouseMoveForTrackingLine(args.X, args.Y);
			_container.Cursor = (newcursor != null) ? newcursor : Cursors.Default;
		}

		public override void OnMouseLeave() {
			base.OnMouseLeave();
			if (_chartDrawing.ChartDataSource == null) return;
			if (_focusedIndicatorElement != null) {
				_focusedIndicatorElement.Focused = false;
				_focusedIndicatorElement = null;
				_container.Cursor = Cursors.Default;
				_container.Invalidate();
			}
			// Indicator focus is cleared on any leave. The tooltip and tracking line are hidden
			// only when the pointer is really outside the client area, because a leave can be
			// raised while the pointer is still within it, for example over a child control.
			if (!_container.ClientRectangle.Contains(_container.PointToClient(Control.MousePosition))) {
				if (_indicatorEditor.Visible) _indicatorEditor.HideIndicatorToolTip();
				_chartDrawing.OnMouseMoveForTrackingLine(-1, -1);
			}
		}

		/// <summary>
		/// Order: sticky toggle first, then Ctrl+Shift reloads the data; any other double click
		/// focuses the code box if it is visible.
		/// </summary>
		public override void OnDoubleClick() {
			base.OnDoubleClick();
			if (_chartDrawing.ChartDataSource == null) return;
			if (MouseActionForSticky(_container.PointToClient(Control.MousePosition), true)) return;
			if (Control.ModifierKeys == (Keys.Shift | Keys.Control)) _sessionBase.ReloadData();
			else {
				if (_codeInputBox.Visible) _codeInputBox.Focus();
			}
		}

		/// <summary>
		/// A single click toggles a leaf only when it lands on the leaf's icon. A double click
		/// toggles only an expanded (TitleAndBody) leaf, collapsing it. ManualResize follows
		/// because the leaf's size changes.
		/// </summary>
		private bool MouseActionForSticky(Point location, bool with_doubleclick) {
			RuntimeStickyLeaf leaf;
			CHARTPOSITION chartpos = _chartDrawing.GetChartPositionFromXPos(location.X);
			if (!chartpos.IsEmpty) {
				int index = chartpos.ToDataIndexSoft();
				if (index != -1 && _sessionBase.ChartDocument.StickyHitTest(location, index, out leaf) && leaf.Sticky.TextStyle == StickyTextStyle.TitleAndBody) {
					if ((!with_doubleclick && leaf.IconBound.Contains(location)) || (with_doubleclick && leaf.TextStyle == StickyLeafTextStyle.TitleAndBody)) {
						ToggleStickyTextStyle(leaf);
						ManualResize();
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// If the body text is Complete, it is shown. If the body text is NotStarted, it is
		/// requested, and a later hover shows it. Otherwise nothing happens. The timer always
		/// stops, so each hover tries only once.
		/// </summary>
		private void OnNewsBodyTimer(object sender, EventArgs args) {
			if (_container != null && _lastHoveredStickyLeaf != null && _lastHoveredStickyLeaf.TextStyle == StickyLeafTextStyle.TitleOnly) {
				if (_lastHoveredStickyLeaf.TextProvider.Status == VelnonexDocumentStatus.Complete) {
					AdjustNewsBodyToolTip(_lastHoveredStickyLeaf);
				} else if (_lastHoveredStickyLeaf.TextProvider.Status == VelnonexDocumentStatus.NotStarted) {
					_lastHoveredStickyLeaf.Sticky.GetBodyTextFor(_sessionBase.ChartDocument, _lastHoveredStickyLeaf);
				}
			}
			_newsBodyTimer.Stop();
		}
		private void AdjustNewsBodyToolTip(RuntimeStickyLeaf leaf) {
			if (leaf == null) {
				if (_newsBodyToolTip.Active) _newsBodyToolTip.Hide(_container);
			} else {
				Rectangle bound = leaf.Bound;
				// The tooltip is placed 2 pixels below the leaf's bounds, aligned to its left
				// edge.
				_newsBodyToolTip.Show(leaf.BodyText, _chartDrawingSettings.stickyFont.F, _container, bound.X, bound.Bottom + 2);
			}
		}


		#endregion

		/// <summary>
		/// The controls are added even when the document failed, so the code box stays usable for
		/// choosing another stock.
		/// </summary>
		protected void SubscribeCompleteOrError() {
			VelnonexDocumentStatus stat = _sessionBase.ChartDocument.DocumentStatus;
			if (_container != null) {
				_container.Controls.Add(_scrollBar.AsControl);
				_container.Controls.Add(_codeInputBox);
			}

			if (stat == VelnonexDocumentStatus.Complete) {
				// ManualResize below does nothing but disable the scroll bar unless the data
				// source is already set.
				_chartDrawing.SetChartDataSource(_sessionBase.ChartDocument); //イベントに対して先にセットしておく必要がある

				ManualResize();

				// Range and position are set again after ManualResize so that a fresh binding
				// always opens on the newest candles.
				_scrollBar.SetRange(_chartDrawing.GetMaxCandleCount(), _sessionBase.ChartDocument.SectionInfo.GetDisplayLength());
				_scrollBar.SetValueToMaximum();
				_chartDrawing.DisplayPosition = _sessionBase.ChartDocument.SectionInfo.GetChartPosition(_scrollBar.ScrollEndPosition);

				string text = CodeDropDownDataProvider.DefaultFormat(_sessionBase.CurrentStock.Profile);
				_codeInputBox.SetTextExternal(text);
				// LastCorrectText is set with the same text.
				_codeInputBox.LastCorrectText = text;

				if (_container != null)
					_chartDrawing.DataUpdateDirect();
				if (_subscribeCompleteEvent != null) _subscribeCompleteEvent();
				_subscribeCompleteEvent = null;
			} else {
				_codeInputBox.SetTextExternal("");
				_codeInputBox.LastCorrectText = "";
			}

			if (_container != null)
				_container.Invalidate();
		}

		#region キーイベント
		//MouseWheelとかはViewContentでいいや

		public override void OnKeyDown(KeyEventArgs args) {
			base.OnKeyDown(args);
			if (_sessionBase.ChartDocument.DocumentStatus != VelnonexDocumentStatus.Complete) return;
			Keys c = args.KeyCode;
			// Digits 1–9 start typing a code; for example, D3 gives 3, so "3" is put in the code
			// box.
			if (Keys.D1 <= c && c <= Keys.D9) GotoCodeBox((int)c - (int)Keys.D1 + 1);
			if (Keys.NumPad1 <= c && c <= Keys.NumPad9) GotoCodeBox((int)c - (int)Keys.NumPad1 + 1);
			// Left and Right scroll 3 candles; PageUp and PageDown scroll one screen.
			if (c == Keys.Left) ScrollChart(false, false);
			else if (c == Keys.Right) ScrollChart(false, true);
			else if (c == Keys.PageUp) ScrollChart(true, false);
			else if (c == Keys.PageDown) ScrollChart(true, true);
			else if (c == Keys.Home && !_scrollBar.ScrollAllVisible) _scrollBar.SetScrollPositionWithEvent(0);
			else if (c == Keys.End && !_scrollBar.ScrollAllVisible) _scrollBar.SetValueToMaximumWithEvent();
			else if (c == Keys.F2 || c == Keys.Escape) {
				if (_codeInputBox.EnabledEx) _codeInputBox.Focus();
			} else if (c == Keys.Up || c == Keys.Down) { //UP:前のタブ,DOWN:次のタブ
				if (VelnonexRoot.FixedPreferences.Chart.UpDownKeyAction == UpDownKeyAction.TabSwitch)
					SwitchTab(_sessionBase, c == Keys.Down);
				else
					SwitchStock(c == Keys.Down);
			}
		}

		private void GotoCodeBox(int firstletter) {
			// Builds the digit character from '0'; for example, '0' + 3 gives '3'.
			_codeInputBox.SetTextExternal(new string((char)((int)'0' + firstletter), 1));
			_codeInputBox.SetFocusWithoutSelection();
		}

		public override void OnMouseWheel(MouseEventArgs args) {
			// Wheel down (negative delta) selects the next stock. When the wheel scrolls the chart
			// instead, wheel up moves toward later candles.
			if (VelnonexRoot.FixedPreferences.Chart.MouseWheelOnChart == MouseWheelAction.SwitchStock)
				SwitchStock(args.Delta < 0);
			else
				ScrollChart(false, args.Delta > 0);
			base.OnMouseWheel(args);
		}

		/// <summary>
		/// Does nothing when all candles already fit. The step is 3 candles, or one screenful for a
		/// large step, and the result is clamped. For example, position 1 stepped left by 3 gives
		/// 0, and 180 stepped right by 60 with a maximum of 200 gives 200.
		/// </summary>
		private void ScrollChart(bool large, bool incr) {
			if (_container != null && !_scrollBar.ScrollAllVisible) {
				int incr_width = large ? _chartDrawing.GetMaxCandleCount() : 3;
				if (!incr) incr_width = -incr_width;
				int pos = _scrollBar.ScrollPosition + incr_width;
				if (pos < 0) pos = 0;
				else if (pos > _scrollBar.ScrollMaximum) pos = _scrollBar.ScrollMaximum;
				_scrollBar.SetScrollPositionWithEvent(pos);
			}
		}

		/// <summary>
		/// Steps through the global stock collection. A null result at either end leaves the stock
		/// unchanged.
		/// </summary>
		private void SwitchStock(bool incr) {
			if (_sessionBase.ChartDocument.DocumentStatus == VelnonexDocumentStatus.Complete) {
				AbstractStockProfile s = incr ? VelnonexRoot.GlobalStockCollection.GetNextStock(_sessionBase.CurrentStock.Profile) : VelnonexRoot.GlobalStockCollection.GetPrevStock(_sessionBase.CurrentStock.Profile);
				if (s != null) _sessionBase.SetCurrentStockCommand(s.Primary);
			}
		}
		#endregion

		protected void PaintFreeLines(Graphics g, Rectangle clip) {
			_sessionBase.ChartDocument.FreeLineSet.Draw(g, clip, _sessionBase.ChartDocument, _chartDrawing);
		}

		/// <summary>
		/// Moves up to 10 candles back from the matching candle, stopping early when MovePrev fails
		/// at the start, so a few earlier bars are shown. The position is then clamped to the
		/// maximum and, since SetScrollPosition is used here, the scroll handler is called
		/// directly.
		/// </summary>
		public void SetScrollPositionByDateTime(int date_or_time) {
			if (_scrollBar.ScrollAllVisible) return;
			CHARTPOSITION pos;
			if (_sessionBase.ChartDocument.GetChartPositionAt(date_or_time, out pos)) {
				//数本分戻ってみる
				for (int i = 0; i < 10; i++)
					if (!_sessionBase.ChartDocument.SectionInfo.MovePrev(ref pos)) break;
				int p = pos.IsEmpty ? 0 : pos.ToDisplayIndex();
				p = Math.Min(p, _scrollBar.ScrollMaximum);
				_scrollBar.SetScrollPosition(p);
				OnScrollBarValueUIChanged(_scrollBar, null);
			}
		}

		/// <summary>
		/// Expanding a leaf starts the body fetch if it has not started yet. Collapsing only
		/// changes the style.
		/// </summary>
		private void ToggleStickyTextStyle(RuntimeStickyLeaf leaf) {
			if (leaf.TextStyle == StickyLeafTextStyle.TitleOnly) {
				if (leaf.TextProvider.Status == VelnonexDocumentStatus.NotStarted) {
					leaf.Sticky.GetBodyTextFor(_sessionBase.ChartDocument, leaf);
				}
				leaf.TextStyle = StickyLeafTextStyle.TitleAndBody;
			} else {
				leaf.TextStyle = StickyLeafTextStyle.TitleOnly;
			}
		}

		/// <summary>
		/// onpaint時点で描画対象のドキュメントがcompleteかどうかの判定を行う。
		/// 完全終了の時だけfalseを返して、通常の描画を行わせる
		/// </summary>
		protected bool PaintIncompleteCases(PaintEventArgs args) {
			// True tells the caller to skip normal painting: when detached, when Complete but not
			// yet bound, while Loading, and for every other status.
			if (_container == null) return true;
			VelnonexDocumentStatus stat = _sessionBase.ChartDocument.DocumentStatus;
			switch (stat) {				//ドキュメントのステータスに合わせた描画を行う
				case VelnonexDocumentStatus.Complete:
					return _chartDrawing.ChartDataSource == null;
				case VelnonexDocumentStatus.Loading:
					// Only repaints that touch a square of side twice the mark radius around the
					// center draw the mark; for example, radius 20 gives a 40×40 square.
					int radius = _waitingMark.Radius * 2;
					Rectangle clip = args.ClipRectangle;
					if (clip.IntersectsWith(DrawingUtil.CenterPointToRect(DrawingUtil.RectCenterPoint(_container.ClientRectangle), radius, radius))) {
						Graphics g = args.Graphics;
						using (HighQualityDrawingSupport hdmgr = new HighQualityDrawingSupport(g))
							_waitingMark.Draw(g, DrawingUtil.RectCenterPoint(_container.ClientRectangle), VelnonexPlugin.Instance.SansaPlatform.getRootTimer().getTick());
					}
					return true;
				default:
					// For other statuses, the document's status message is centered in the client
					// area.
					DrawStringUtil.MiddleCenter(args.Graphics, _sessionBase.ChartDocument.DocumentStatusMessage, _container.Font, VelnonexRoot.FixedPreferences.Chart.DefaultForeBrush, _container.ClientSize.Width / 2, _container.ClientSize.Height / 2);
					return true;//描画終わり
			}
		}

		/// <summary>
		/// ViewContentのコンテキストメニューなどからコードを指定したいときに使う。
		/// </summary>
		public class SetStockCommand : PoderosaCommandImpl {
			private ChartViewContentBase _view;

			public SetStockCommand(ChartViewContentBase view) {
				_view = view;
			}
			/// <summary>
			/// The first argument is adapted to AbstractStockProfile, and the session switches to
			/// that profile's Primary listing.
			/// </summary>
			public override CommandResult InternalExecute(ICommandTarget target, params IAdaptable[] args) {
				AbstractStockProfile profile = (AbstractStockProfile)args[0].GetAdapter(typeof(AbstractStockProfile));
				_view._sessionBase.SetCurrentStockCommand(profile.Primary);
				return CommandResult.Succeeded;
			}
		}

	}
}
