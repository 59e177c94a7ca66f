using System;
using System.Collections.Generic;
using System.Drawing;

using Velnonex.Data;
using Velnonex.Forms;

namespace Velnonex.Ordering.Sec {
	/// <summary>
	/// The position list of the securities editions: the stock and the derivative positions in one
	/// list. Document is the stock positions, whose loading the list shows.
	/// </summary>
	public class PositionListForm : FX.OrderAndPositionListFormBase {
		private PositionListDisplayStyle _style;
		private DataThreadToMainThread _updateHandler;
		private Comparison<TradePositionItem>[] _comparisons;

		public PositionListForm() {
			Text = "ポジション照会";
			_updateHandler = new DataThreadToMainThread(OnUpdate);
			this.MinimumSize = new Size(600, 64);
		}

		protected override void CreateContentControls() {
			_displayStyleLabel = FormUtil.CreateLabel("建玉別表示(&C)");
			_displayStyleBox = FormUtil.CreateComboBox(new string[] { "個別", "一括" });
			_displayStyleBox.SelectedIndexChanged += new EventHandler(OnStyleChange);
			_style = PositionListDisplayStyle.Detailed;

			_sortLabel = FormUtil.CreateLabel("順序(&O)");
			_sortBox = FormUtil.CreateComboBox(new string[] { "銘柄順", "種別順", "損益順" });
			_sortBox.SelectedIndex = Poderosa.RuntimeUtil.AdjustIntRange(VelnonexRoot.FixedPreferences.Ordering.PositionListSortOption, 0, _sortBox.Items.Count - 1);
			_sortBox.SelectedIndexChanged += new EventHandler(OnStyleChange);

			// Order must match the sort combo items.
			_comparisons = new Comparison<TradePositionItem>[] { CodeComparison, TypeComparison, ProfitComparison };

			PositionListControl ctl = new PositionListControl(this);
			ctl.ItemFormatter = VelnonexRoot.OrderDataProvider.OrderItemFormatter;
			ctl.Settings = VelnonexRoot.FixedPreferences.Ordering.PositionListDrawingSettings;
			ctl.ClientSize = new Size(720, 300);
			_list = ctl;
		}

		public OrderDataElement<TradePositionList> Document {
			get { return VelnonexRoot.OrderDataProvider.StockPosition; }
		}
		public PositionListDisplayStyle DisplayStyle {
			get { return _style; }
		}

		protected override void RefreshInternalData() {
			VelnonexRoot.OrderDataProvider.StockPosition.Refresh();
			VelnonexRoot.OrderDataProvider.DerivativePosition.Refresh();
		}
		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);
			AttachNotifier();
			RefreshInternalData();
		}
		protected override void AttachNotifier() {
			VelnonexRoot.OrderDataProvider.StockPosition.AddListener(_updateHandler);
			VelnonexRoot.OrderDataProvider.DerivativePosition.AddListener(_updateHandler);
		}
		protected override void DetachNotifier() {
			VelnonexRoot.OrderDataProvider.StockPosition.RemoveListener(_updateHandler);
			VelnonexRoot.OrderDataProvider.DerivativePosition.RemoveListener(_updateHandler);
		}

		private void OnUpdate() {
			try {
				SetContent();
				OnReceivedResponse();
			}
			catch(Exception ex) {
				BUtil.ShowWarningMessageBox(ex.Message);
			}
		}

		/// <summary>
		/// Copies of both lists' positions, combined by stock if asked, sorted.
		/// </summary>
		private void SetContent() {
			TradePositionList stock = VelnonexRoot.OrderDataProvider.StockPosition.Value;
			TradePositionList derivative = VelnonexRoot.OrderDataProvider.DerivativePosition.Value;
			TradePositionList result = null;
			if(stock != null || derivative != null) {
				result = new TradePositionList();
				foreach(TradePositionList l in new TradePositionList[] { stock, derivative }) {
					if(l == null)
						continue;
					foreach(TradePositionItem item in l) {
						TradePositionItem existing = _style == PositionListDisplayStyle.CombineSameStock ? result.FindByPositionType(item.Stock, item.DealType, item.LongShort, item.OrderKouza) : null;
						if(existing == null || item.OrderRestriction == OrderRestriction.CancelOnly)
							result.AddItem(item.Clone());
						else {
							foreach(TradePositionItem.Element e in item.ElementCollectionCopy())
								existing.AddPositionElement(e.Clone());
						}
					}
				}
				result.Sort(_comparisons[_sortBox.SelectedIndex]);
			}
			((PositionListControl)_list).SetContent(result);
			_list.ResetContent();
		}

		private void OnStyleChange(object sender, EventArgs args) {
			_style = (PositionListDisplayStyle)_displayStyleBox.SelectedIndex;
			VelnonexRoot.FixedPreferences.Ordering.PositionListSortOption = _sortBox.SelectedIndex;
			SetContent();
		}

		private static int CodeComparison(TradePositionItem i1, TradePositionItem i2) {
			int c = i1.Stock.Profile.Code.CompareTo(i2.Stock.Profile.Code);
			return c != 0 ? c : i1.DealType.CompareTo(i2.DealType);
		}
		private static int TypeComparison(TradePositionItem i1, TradePositionItem i2) {
			int c = i1.DealType.CompareTo(i2.DealType);
			return c != 0 ? c : i1.Stock.Profile.Code.CompareTo(i2.Stock.Profile.Code);
		}
		private static int ProfitComparison(TradePositionItem i1, TradePositionItem i2) {
			// The highest profit comes first.
			int c = i2.TotalProfit.CompareTo(i1.TotalProfit);
			return c != 0 ? c : i1.Stock.Profile.Code.CompareTo(i2.Stock.Profile.Code);
		}
	}
}
