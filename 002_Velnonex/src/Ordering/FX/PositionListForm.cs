/*
 * Two list windows, one for FX positions and one for FX orders, share a base form that holds a
 * list control, a refresh button, a display-style combo and a sort combo. The base constructor
 * calls the abstract CreateContentControls before building the layout, so each subclass must set
 * _list and both label/combo pairs there. OnLoad registers a listener on the provider's data
 * element and requests a refresh, and the listener's OnUpdate reads the current value. SetContent
 * then filters or merges that value, sorts it with the comparison picked by the sort combo, and
 * hands it to the list control. Closing only hides the window unless the application is exiting.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Poderosa.Forms;

using Velnonex.Data;
using Velnonex.Forms;

namespace Velnonex.Ordering.FX {
	public abstract class OrderAndPositionListFormBase : Form {

		protected VelnonexListControl _list;
		private Brarevan.LocationOperation.RectOp _rectOp;
		private Label _widthTooShortLabel;
		private Button _refreshButton;
		protected Label _displayStyleLabel;
		protected ComboBox _displayStyleBox;
		protected Label _sortLabel;
		protected ComboBox _sortBox;
		/// <summary>
		/// Milliseconds (Ticks / 10000) at the last received response. It starts at 0, so the first
		/// refresh is never throttled.
		/// </summary>
		private long _lastRefreshTime;

		public OrderAndPositionListFormBase() {
			//形式の設定
			this.Icon = VelnonexRoot.CommonIcons.AppIcon16; 
			this.ShowInTaskbar = false;
			FormBorderStyle = FormBorderStyle.Sizable;
			StartPosition = FormStartPosition.Manual;
			
			//大きさの設定。呼出側で調整してください
			this.MaximumSize = new Size(10000, 10000);

			//内容部分の作成
			_widthTooShortLabel = FormUtil.CreateLabel("サイズが十分大きくないため一部項目の表示が省略されています");
			_widthTooShortLabel.Visible = false;
			_widthTooShortLabel.ForeColor = Color.Red;
			_refreshButton = FormUtil.CreateImageAndTextButton(VelnonexRoot.CommonIcons.SmallCommandButtons.GetBitmap(0), "更新(&R)", new EventHandler(OnRefreshButtonClick));

			// Must run before the builder below, which reads _list, _displayStyleLabel,
			// _displayStyleBox, _sortLabel and _sortBox as set by the subclass.
			CreateContentControls();//この中でListControlの作成を要求している

			//レイアウト調整。さっき呼んだ仮想メソッドの結果を期待する
			_rectOp = new Brarevan.LocationOperation.RectangleOperatorBuilder((int)Brarevan.LocationOperation.SplitDir.Left)
				.SplitTop(48)
				.SplitFixed(Brarevan.LocationOperation.SplitDir.Right, 96)
				.PlaceControl(ContentAlignment.MiddleLeft, _refreshButton, 88, 28)
				.CloseBranch()

				.SplitFixed(Brarevan.LocationOperation.SplitDir.Right, 156)
				.SplitFixed(Brarevan.LocationOperation.SplitDir.Top, 24)
				.PlaceControl(ContentAlignment.MiddleLeft, _displayStyleLabel, 85, 19)
				.RightControl(_displayStyleBox, 65, 19)
				.CloseBranch()
				.PlaceControl(ContentAlignment.MiddleLeft, _sortLabel, 85, 19)
				.RightControl(_sortBox, 65, 19)
				.CloseBranch()
				.SplitFixed(Brarevan.LocationOperation.SplitDir.Top, 24)
				.ProbeControl(_widthTooShortLabel)
				.CloseBranch()
				.CloseBranch()
				
				.ProbeControl(_list)
				.Finish();

			//コントロールの配置
			SuspendLayout();
			Controls.AddRange(new Control[] { _list, _widthTooShortLabel, _refreshButton, _displayStyleBox, _displayStyleLabel, _sortLabel, _sortBox });
			// The extra 48 matches the SplitTop(48) strip above the list, so the list keeps the
			// size the subclass gave it.
			ClientSize = new Size(_list.Width, _list.Height + 48);
			ResumeLayout();
		}

		public VelnonexListControl MainListControl {
			get {
				return _list;
			}
		}

		protected abstract void CreateContentControls();

		protected override void OnResize(EventArgs e) {
			base.OnResize(e);

			// Recomputes the control bounds from the new client area before the warning label's
			// visibility is updated from the list's omitted-item flag.
			_rectOp.Rect(ClientRectangle);
			AdjustWidthInfo();
			_list.Invalidate();
		}
		public void AdjustWidthInfo() {
			_widthTooShortLabel.Visible = _list.OmittedItemExists;
		}

		private void OnOK(object sender, EventArgs args) {//keydown経由の場合
			Visible = false;
			DialogResult = DialogResult.None;
		}


		/// <summary>
		/// Unless the application is exiting, closing is cancelled and the form only hides, so the
		/// same instance and its listener stay in place for reuse.
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e) {
			base.OnFormClosing(e);
			if(!Velnonex.Environment.VelnonexPlugin.Instance.PoderosaApplication.IsExitingApplication) {
				e.Cancel = true;
				InternalHide();
			}
		}

		private void InternalHide() {
			Hide();
			// After hiding, focus goes back to the active main window if there is one.
			IPoderosaMainWindow window = Velnonex.Environment.VelnonexPlugin.Instance.ActivePoderosaWindow;
			if (window != null) {
				(window as IPoderosaForm).AsForm().Activate();
			}
		}

		protected override bool ProcessDialogKey(Keys keyData) {
			// Keys values map to list actions: top-row 1-9 and NumPad1-NumPad9 both give indices
			// 0-8, and A-Z give 9-34. For example, C (0x43) gives 0x43 - 0x41 + 9 = 11. Modifier
			// flags are OR'd into keyData, so Shift+A and the like fall outside these ranges and
			// reach base.
			if(0x31 <= (int)keyData && (int)keyData <= 0x39) { //1-9
				_list.DoActionByNumericIndex((int)keyData - 0x31);
				return true;
			}
			if(0x61 <= (int)keyData && (int)keyData <= 0x69) { //テンキーの1-9
				_list.DoActionByNumericIndex((int)keyData - 0x61);
				return true;
			}

			if(0x41 <= (int)keyData && (int)keyData <= 0x5A) { //A-Z
				_list.DoActionByNumericIndex((int)keyData - 0x41 + 9);
				return true;
			}

			// F5 and Escape act here but are still passed on to base.ProcessDialogKey.
			if(keyData == Keys.F5) {
				OnRefreshButtonClick(_refreshButton, null);
			}
			else if(keyData == Keys.Escape) {
				InternalHide();
			}
			return base.ProcessDialogKey(keyData);
		}

		protected abstract void RefreshInternalData();

		private void OnRefreshButtonClick(object sender, EventArgs args) {
			//***** 制約：1秒間は同じボタンを押せない*********
			long current = DateTime.Now.Ticks / 10000;//ミリ秒値
			// A click within 1000 ms of the last received response is ignored. For example, a
			// response at 50000 ms blocks clicks until 51000.
			if (current < _lastRefreshTime + 1000)
				return;

			// The button stays disabled until the subclass calls OnReceivedResponse after new data
			// is set.
			_refreshButton.Enabled = false;
			RefreshInternalData();
			_list.ResetContent(); //ボタンを見えないようにしておこう
		}

		/// <summary>
		/// Subclasses call this after the list content was set; it records the time the throttle
		/// compares against and re-enables refresh.
		/// </summary>
		protected void OnReceivedResponse() {
			_lastRefreshTime = DateTime.Now.Ticks / 10000;
			_refreshButton.Enabled = true;
		}

		protected abstract void AttachNotifier();
		protected abstract void DetachNotifier();
	}

	public class PositionListForm : OrderAndPositionListFormBase {
		private PositionListDrawingSettings _drawingSettings;
		private PositionListDisplayStyle _style;
		private DataThreadToMainThread _updateHandler;
		/// <summary>
		/// Indexed by _sortBox.SelectedIndex, so its order must match the combo items: code, type,
		/// profit.
		/// </summary>
		private Comparison<TradePositionItem>[] _comparisons;
		
		public PositionListForm() {
			Text = "ポジション一覧";
			_updateHandler = new DataThreadToMainThread(OnUpdate);
			this.MinimumSize = new Size(600, 64);
		}

		protected override void CreateContentControls() {
			_drawingSettings = VelnonexRoot.FixedPreferences.Ordering.PositionListDrawingSettings;

			_displayStyleLabel = FormUtil.CreateLabel("建玉別表示(&C)");
			_displayStyleBox = FormUtil.CreateComboBox(new string[] { "個別", "一括" });
			_displayStyleBox.SelectedIndexChanged += new EventHandler(OnStyleChange);
			// The display combo's selection is not set here; _style starts as Detailed directly.
			_style = PositionListDisplayStyle.Detailed;

			_sortLabel = FormUtil.CreateLabel("順序(&O)");
			_sortBox = FormUtil.CreateComboBox(new string[] { "通貨順", "種別順", "損益順" });
			// Assigned before SelectedIndexChanged is hooked, so the stored option, kept within
			// 0..Count-1, does not fire OnStyleChange before _list exists.
			_sortBox.SelectedIndex = Poderosa.RuntimeUtil.AdjustIntRange((VelnonexRoot.FixedPreferences.Ordering.PositionListSortOption),0,_sortBox.Items.Count-1);
			_sortBox.SelectedIndexChanged += new EventHandler(OnStyleChange);

			_comparisons = new Comparison<TradePositionItem>[] { new Comparison<TradePositionItem>(CodeComparison), new Comparison<TradePositionItem>(TypeComparison), new Comparison<TradePositionItem>(ProfitComparison) };

			PositionListControl ctl = new PositionListControl(this);
			ctl.ItemFormatter = VelnonexRoot.OrderDataProvider.OrderItemFormatter;
			ctl.Settings = _drawingSettings;
			ctl.ClientSize = new Size(720, 300);
			_list = ctl;
		}

		public OrderDataElement<TradePositionList> Document {
			get {
				return VelnonexRoot.OrderDataProvider.FXPosition;
			}
		}

		protected override void RefreshInternalData() {
			VelnonexRoot.OrderDataProvider.FXPosition.Refresh();
		}

		public PositionListDisplayStyle DisplayStyle {
			get {
				return _style;
			}
		}
		protected override void OnLoad(EventArgs e) {
			// The listener is registered before the refresh request so that the update it produces
			// reaches OnUpdate.
			base.OnLoad(e);
			AttachNotifier();
			RefreshInternalData();
		}
		protected override void AttachNotifier() {
			VelnonexRoot.OrderDataProvider.FXPosition.AddListener(_updateHandler);
		}
		protected override void DetachNotifier() {
			VelnonexRoot.OrderDataProvider.FXPosition.RemoveListener(_updateHandler);
		}

		private void OnUpdate() {
			RefreshBody(VelnonexRoot.OrderDataProvider.FXPosition);
		}

		private void RefreshBody(OrderDataElement<TradePositionList> elem) {
			try {
				SetContent(elem.Value);
				OnReceivedResponse();
			}
			catch(Exception ex) {
				BUtil.ShowWarningMessageBox(ex.Message);
			}
		}

		/// <summary>
		/// A null list goes to the control unchanged. Otherwise it is optionally merged and then
		/// sorted in place with the selected comparison.
		/// </summary>
		private void SetContent(TradePositionList result) {
			if(result != null) {
				if (_style == PositionListDisplayStyle.CombineSameStock) {
					result = CombineSameStock(result);
				}
				result.Sort(_comparisons[_sortBox.SelectedIndex]);
			}
			((PositionListControl)_list).SetContent(result);
			_list.ResetContent();
		}

		/// <summary>
		/// Items that match on Stock, DealType, LongShort and OrderKouza become one entry by
		/// appending each later item's LastTradeItem.Clone() to the first. A CancelOnly item never
		/// merges into an existing entry and gets its own. When an Unavailable item is merged in,
		/// the combined entry's restriction is set to None.
		/// </summary>
		private static TradePositionList CombineSameStock(TradePositionList src) {
			TradePositionList combined = new TradePositionList();
			foreach (TradePositionItem item in src) {
				TradePositionItem existing = combined.FindByPositionType(item.Stock, item.DealType, item.LongShort, item.OrderKouza);
				
				if (existing == null || item.OrderRestriction == OrderRestriction.CancelOnly) {
					//新規要素を作る
					combined.AddItem(item.Clone());
				} else {
					//統合する
					existing.AddPositionElement(item.LastTradeItem.Clone());
					if (item.OrderRestriction == OrderRestriction.Unavailable) {
						existing.OrderRestriction = OrderRestriction.None;
					}
				}
			}
			return combined;
			
		}

		private void  OnStyleChange(object sender, EventArgs args) {
			// The casts and indexing assume the enum values and _comparisons line up with each
			// combo's item order. The sort choice is saved to preferences on every change, and the
			// current value is redisplayed without a new request.
			_style = (PositionListDisplayStyle)this._displayStyleBox.SelectedIndex;
			VelnonexRoot.FixedPreferences.Ordering.PositionListSortOption = this._sortBox.SelectedIndex;
			SetContent(VelnonexRoot.OrderDataProvider.FXPosition.Value);
		}

		/// <summary>
		/// Ties fall through to profit and then to the first position's UniqueID.
		/// </summary>
		private static int CodeComparison(TradePositionItem i1, TradePositionItem i2){
			int result = CodeComparisonPrimitive(i1,i2);
			if(result != 0) return result;
			result = ProfitComparisonPrimitive(i1,i2);
			if(result != 0) return result;
			return FinalComparisonPrimitive(i1,i2);
		}
		private static int ProfitComparison(TradePositionItem i1, TradePositionItem i2){
			int result = ProfitComparisonPrimitive(i1,i2);
			if(result != 0) return result;
			result = CodeComparisonPrimitive(i1,i2);
			if(result != 0) return result;
			return FinalComparisonPrimitive(i1,i2);
		}
		private static int TypeComparison(TradePositionItem i1, TradePositionItem i2){
			// LongShort enum order decides first; code, profit and UniqueID break ties.
			int result = i1.LongShort.CompareTo(i2.LongShort);
			if(result != 0) return result;
			result = CodeComparisonPrimitive(i1,i2);
			if(result != 0) return result;
			result = ProfitComparisonPrimitive(i1,i2);
			if(result != 0) return result;
			return FinalComparisonPrimitive(i1,i2);
		}
		private static int CodeComparisonPrimitive(TradePositionItem i1, TradePositionItem i2){
			return i1.Stock.Profile.Code.CompareTo(i2.Stock.Profile.Code);
		}
		private static int ProfitComparisonPrimitive(TradePositionItem i1, TradePositionItem i2){
			// Arguments are swapped so that higher TotalProfit sorts first.
			return i2.TotalProfit.CompareTo(i1.TotalProfit);
		}
		/// <summary>
		/// Last tie-breaker: the UniqueID of each item's first position. Equal IDs compare as 0.
		/// </summary>
		private static int FinalComparisonPrimitive(TradePositionItem i1, TradePositionItem i2){
			//IDで比べるべし
			string id1 = i1.GetPositionAt(0).UniqueID;
			string id2 = i2.GetPositionAt(0).UniqueID;
			if(id1 == id2) return 0; //はずはないけど
			return id1.CompareTo(id2);
		}
	}


	public class OrderListForm : OrderAndPositionListFormBase {
		private TradeOrderListDrawingSettings _drawingSettings;
		private DataThreadToMainThread _updateHandler;
		private OrderListDisplayStyle _style;
		private Comparison<TradeOrderItem>[] _comparisons;

		public OrderListForm() {
			Text = "注文照会";
			_updateHandler = new DataThreadToMainThread(OnUpdate);
			MinimumSize = new Size(600, 64);
		}

		protected override void CreateContentControls() {
			_drawingSettings = VelnonexRoot.FixedPreferences.Ordering.OrderListDrawingSettings;

			_displayStyleLabel = FormUtil.CreateLabel("表示(&C)");
			_displayStyleBox = FormUtil.CreateComboBox(new string[] { "すべて", "未約定のみ" });
			_displayStyleBox.SelectedIndexChanged += new EventHandler(OnStyleChange);
			_style = OrderListDisplayStyle.All;

			_sortLabel = FormUtil.CreateLabel("順序(&O)");
			_sortBox = FormUtil.CreateComboBox(new string[] { "発注順", "通貨順", "状態順", "取引順" });
			_sortBox.SelectedIndex = Poderosa.RuntimeUtil.AdjustIntRange((VelnonexRoot.FixedPreferences.Ordering.OrderListSortOption), 0, _sortBox.Items.Count - 1);
			_sortBox.SelectedIndexChanged += new EventHandler(OnStyleChange);

			// Order must match _sortBox items: order time, code, status, trade type.
			_comparisons = new Comparison<TradeOrderItem>[] { 
				new Comparison<TradeOrderItem>(OrderTimeComparison),
				new Comparison<TradeOrderItem>(CodeComparison),
				new Comparison<TradeOrderItem>(StatusComparison),
				new Comparison<TradeOrderItem>(TradeComparison)
			};

			OrderListControl ctl = new OrderListControl(this);
			ctl.ItemFormatter = VelnonexRoot.OrderDataProvider.OrderItemFormatter;
			ctl.Settings = _drawingSettings;
			ctl.ClientSize = new Size(720, 300);
			_list = ctl;
		}

		public OrderDataElement<TradeOrderList> Document {
			get {
				return VelnonexRoot.OrderDataProvider.FXOrder;
			}
		}

		protected override void RefreshInternalData() {
			VelnonexRoot.OrderDataProvider.FXOrder.Refresh();
		}

		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);
			AttachNotifier();
			RefreshInternalData();
		}
		protected override void AttachNotifier() {
			VelnonexRoot.OrderDataProvider.FXOrder.AddListener(_updateHandler);
		}
		protected override void DetachNotifier() {
			VelnonexRoot.OrderDataProvider.FXOrder.RemoveListener(_updateHandler);
		}
		private void OnUpdate() {
			RefreshBody(VelnonexRoot.OrderDataProvider.FXOrder);
		}

		private void RefreshBody(OrderDataElement<TradeOrderList> elem) {
			try {
				SetContent(elem.Value);
				OnReceivedResponse();
			}
			catch(Exception ex) {
				Poderosa.RuntimeUtil.ReportException(ex);
			}
		}

		/// <summary>
		/// Builds a new list of Clone() results that pass the filter and sorts that list, so the
		/// provider's list keeps its order. A null value goes to the control as null.
		/// </summary>
		private void SetContent(TradeOrderList result) {
			if (result != null) {
				TradeOrderList filtered = new TradeOrderList();
				foreach (TradeOrderItem item in result) {
					if (CheckFilterCondition(item))
						filtered.AddItem(item.Clone());
				}
				filtered.Sort(_comparisons[_sortBox.SelectedIndex]);
				result = filtered;
			}
			((OrderListControl)_list).SetContent(result);
			_list.ResetContent();
		}

		/// <summary>
		/// With the second display style, items that OrderingUtil.IsFinalStatus reports as final
		/// are hidden.
		/// </summary>
		private bool CheckFilterCondition(TradeOrderItem item) {
			if (_style == OrderListDisplayStyle.All)
				return true;
			else
				return !OrderingUtil.IsFinalStatus(item.OrderStatus, item.TransactionStatus);
		}

		private void OnStyleChange(object sender, EventArgs args) {
			_style = (OrderListDisplayStyle)this._displayStyleBox.SelectedIndex;
			VelnonexRoot.FixedPreferences.Ordering.OrderListSortOption = this._sortBox.SelectedIndex;
			SetContent(VelnonexRoot.OrderDataProvider.FXOrder.Value);
		}

		/// <summary>
		/// Newest first: later dates sort ahead, then later times within a day. A date of 0 counts
		/// as the current date, so a 0-dated item sorts ahead of one dated yesterday.
		/// </summary>
		private static int OrderTimeComparison(TradeOrderItem i1, TradeOrderItem i2) {
			int date1 = i1.OrderDateAsInt;
			int date2 = i2.OrderDateAsInt;
			if(date1 == 0) date1 = VelnonexRoot.DataSourceHost.ExternalEnvironment.CurrentDate;
			if(date2 == 0) date2 = VelnonexRoot.DataSourceHost.ExternalEnvironment.CurrentDate;
			int c = date2.CompareTo(date1);
			if(c != 0) return c;
			return i2.OrderTime.AsInt().CompareTo(i1.OrderTime.AsInt());
		}
		private static int CodeComparison(TradeOrderItem i1, TradeOrderItem i2) {
			int c = i1.Stock.Profile.Code.CompareTo(i2.Stock.Profile.Code);
			if(c != 0) return c;
			return OrderTimeComparison(i1, i2); //おそいが
		}
		private static int StatusComparison(TradeOrderItem i1, TradeOrderItem i2) {
			int c = i1.OrderStatus.CompareTo(i2.OrderStatus);
			if(c != 0) return c;
			return OrderTimeComparison(i1, i2); //おそいが
		}
		private static int TradeComparison(TradeOrderItem i1, TradeOrderItem i2) {
			int c = TradeTypeValueForComp(i1).CompareTo(TradeTypeValueForComp(i2));
			if (c != 0) return c;
			return OrderTimeComparison(i1, i2);
		}
		/// <summary>
		/// Ranks new long 0, new short 1, close short 2, close long 3, so new orders come before
		/// closing ones.
		/// </summary>
		private static int TradeTypeValueForComp(TradeOrderItem item) {
			bool nc = (item.NewOrClose == OrderNewClose.Close);
			bool ls = (item.LongShort == LongShort.Long);
			if (!nc)
				return ls? 0 : 1;
			else
				return ls? 3 : 2;
		}
	}
}
