/*
 * Lets the user move currencies between an unselected list and an ordered selected list. When
 * reference tags are supplied, it also lets the user pick up to three reference currencies, each
 * with a display color. The constructor builds and lays out the controls, then fills both lists
 * and the reference combo boxes from the global currency collection in one pass, so combo indices
 * line up with _allStockTags. The button handlers only move StockTag objects between the lists or
 * reorder them. OnOK turns the final list order and the combo choices into SelectedStocks and
 * ReferenceStockTags, which the caller reads after the dialog returns OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using Velnonex.Data;
using Velnonex.Forms;

namespace Velnonex.Chart {
	/**
	 * チャートに表示する通貨を選択するダイアログ
	 */
	public class CurrencySetEditor : VelnonexDefaultForm {
		/// <summary>
		/// Wraps a stock so that the list boxes show its profile name through ToString.
		/// </summary>
		private class StockTag {
			public Stock _stock;
			public StockTag(Stock stock) {
				_stock = stock;
			}
			public override string ToString() {
				return _stock.Profile.Name;
			}
		}
		/// <summary>
		/// A reference currency paired with its chart color, used both as dialog input and as the
		/// dialog result.
		/// </summary>
		public class ReferenceStockTag {
			public Stock _stock;
			public Color _color;
			public ReferenceStockTag(Stock stock, Color color) {
				_stock = stock;
				_color = color;
			}
			public override string ToString() {
				return _stock.Profile.Name;
			}
		}


		private Button _okButton;
		private Button _cancelButton;
		private Button _upButton;
		private Button _downButton;
		private Button _selectButton;
		private Button _deselectButton;

		private ListBox _deselectList;
		private ListBox _selectedList;

		private Label _relativeChartStockLabel;
		private ComboBox[] _relativeChartStockBoxes;
		private Poderosa.UI.ColorButton[] _relativeChartColorBoxes;

		//結果
		private List<Stock> _selectedStocks;
		/// <summary>
		/// Holds the caller's list until OK passes its checks, then is replaced by a list built
		/// from the combo boxes; it stays null in plain selection mode.
		/// </summary>
		private List<ReferenceStockTag> _referenceStockTags;
		public List<Stock> SelectedStocks {
			get {
				return _selectedStocks;
			}
		}
		public List<ReferenceStockTag> ReferenceStockTags {
			get {
				return _referenceStockTags;
			}
		}

		/// <summary>
		/// Every currency tag in collection order; combo entry n (n ≥ 1) refers to _allStockTags[n
		/// - 1].
		/// </summary>
		private List<StockTag> _allStockTags;

		/// <summary>
		/// selected_stocks must not be null because Contains and foreach are called on it; a null
		/// reference_stocks leaves out all reference-currency controls.
		/// </summary>
		public CurrencySetEditor(List<Stock> selected_stocks, List<ReferenceStockTag> reference_stocks) {
			FormUtil.AdjustStyleForModalDialog(this);

			_allStockTags = new List<StockTag>();
			_referenceStockTags = reference_stocks;
			bool isCurrencyEditor = reference_stocks != null; //通貨の選択の場合
			//Button
			_okButton = FormUtil.CreateOKButton();
			_cancelButton = FormUtil.CreateCancelButton();
			_upButton = new Button();
			_downButton = new Button();
			_selectButton = new Button();
			_deselectButton = new Button();
			//ListBox
			_selectedList = new ListBox();
			_deselectList = new ListBox();
			//Label
			if (isCurrencyEditor) {
				_relativeChartStockLabel = FormUtil.CreateLabel("価格を相対化して表示する通貨(&R)");
				// Three reference slots; each combo box drives the color button beside it, which
				// starts disabled until a currency is chosen.
				_relativeChartStockBoxes = new ComboBox[3];
				_relativeChartColorBoxes = new Poderosa.UI.ColorButton[3];
				EventHandler ev = new EventHandler(OnRelativeChartStockSelected);
				for (int i = 0; i < _relativeChartStockBoxes.Length; i++) {
					_relativeChartStockBoxes[i] = FormUtil.CreateComboBox();
					_relativeChartStockBoxes[i].SelectedIndexChanged += ev;
					_relativeChartColorBoxes[i] = new Poderosa.UI.ColorButton();
					_relativeChartColorBoxes[i].Enabled = false;
				}
			}

			_okButton.Click += new EventHandler(OnOK);
			_upButton.Text = "▲";
			_downButton.Text = "▼";
			_upButton.Click += new EventHandler(OnUpDownButton);
			_downButton.Click += new EventHandler(OnUpDownButton);
			_selectButton.Text = "選択(&S)→";
			_deselectButton.Text = "←解除(&D)";
			_selectedList.SelectionMode = SelectionMode.MultiExtended;
			_deselectList.SelectionMode = SelectionMode.MultiExtended;
			_selectButton.Click += new EventHandler(OnSelectButton);
			_deselectButton.Click += new EventHandler(OnDeselectButton);

			// Worked layout: the left list spans x 8 to 168, the select buttons run from 176 to
			// 248, the right list spans 256 to 416 and the arrow buttons sit at 424 to 443, which
			// gives a client width of 451.
			_deselectList.Bounds = new Rectangle(8, 8, 160, 180);
			_selectButton.Bounds = new Rectangle(_deselectList.Right + 8, _deselectList.Top + 24, 72, 19);
			_deselectButton.Bounds = new Rectangle(_selectButton.Left, _selectButton.Top + 24, 72, 19);
			_selectedList.Bounds = new Rectangle(_selectButton.Right + 8, _deselectList.Top, _deselectList.Width, _deselectList.Height);
			_upButton.Bounds = new Rectangle(_selectedList.Right + 8, _selectedList.Top, 19, 19);
			_downButton.Bounds = new Rectangle(_upButton.Left, _upButton.Top + 24, 19, 19);

			// Without reference controls the OK/Cancel row sits at 196 (list bottom 188 plus 8);
			// with them the label starts at 196 and three 24-pixel rows push the buttons down to
			// 268.
			int buttonTop;
			if (isCurrencyEditor) {
				_relativeChartStockLabel.Bounds = new Rectangle(_deselectList.Left, _deselectList.Bottom + 8, 200, 19);
				for (int i = 0; i < _relativeChartStockBoxes.Length; i++) {
					_relativeChartStockBoxes[i].Bounds = new Rectangle(_relativeChartStockLabel.Right + 8, _relativeChartStockLabel.Top + i * 24, 80, 19);
					_relativeChartColorBoxes[i].Bounds = new Rectangle(_relativeChartStockBoxes[i].Right + 8, _relativeChartStockLabel.Top + i * 24, 64, 19);
				}

				buttonTop = _relativeChartStockLabel.Top + 24 * _relativeChartStockBoxes.Length;
			}
			else {
				buttonTop = _selectedList.Bottom + 8;
			}
			// Cancel is right-aligned to the arrow column (443 - 72 = 371) and OK sits 80 pixels
			// to its left, at 291.
			_cancelButton.Location = new Point(_downButton.Right - 72, buttonTop);
			_okButton.Location = new Point(_cancelButton.Left - 80, _cancelButton.Top);

			ClientSize = new Size(_upButton.Right + 8, _okButton.Bottom + 8);

			Controls.AddRange(new Control[]{
				_cancelButton, _okButton, _deselectList, _selectButton, _deselectButton, _selectedList, _upButton, _downButton
			});
			if (isCurrencyEditor) {
				Controls.Add(_relativeChartStockLabel);
				Controls.AddRange(_relativeChartStockBoxes);
				Controls.AddRange(_relativeChartColorBoxes);
			}
			Text = "通貨ペアの選択";

			CancelButton = _cancelButton;
			AcceptButton = _okButton;

			if (isCurrencyEditor) {
				for (int i = 0; i < _relativeChartStockBoxes.Length; i++) {
					// Entry 0 of every combo box is the placeholder, so currency entries start at
					// index 1.
					_relativeChartStockBoxes[i].Items.Add("未選択");
					_relativeChartStockBoxes[i].SelectedIndex = 0;
				}
			}
			int index = 0;
			// index counts currencies in the same order _allStockTags is filled, which keeps combo
			// entry index + 1 pointing at the same tag.
			foreach (BasicStockProfile prof in VelnonexRoot.GlobalStockCollection.Currencies) {
				StockTag tag = new StockTag(prof.Primary);
				_allStockTags.Add(tag);
				// Currencies that are already selected are kept out of the left list and are added
				// to the right list below, in the caller's order.
				if (!selected_stocks.Contains(prof.Primary)) _deselectList.Items.Add(tag);
				if (isCurrencyEditor) {
					for (int i = 0; i < _relativeChartStockBoxes.Length; i++) {
						_relativeChartStockBoxes[i].Items.Add(prof.Name);
						// Slot i is preselected only if the caller supplied at least i + 1
						// reference tags and the i-th one matches this currency; for example, a
						// match on the third currency (index 2) selects combo entry 3 and restores
						// its color.
						if (i < _referenceStockTags.Count && _referenceStockTags[i]._stock == tag._stock) {
							_relativeChartStockBoxes[i].SelectedIndex = index + 1;
							_relativeChartColorBoxes[i].Enabled = true;
							_relativeChartColorBoxes[i].SelectedColor = _referenceStockTags[i]._color;
						}
					}
				}
				index++;
			}

			// The selected list keeps the order of selected_stocks rather than the collection
			// order.
			foreach (Stock stock in selected_stocks) {
				StockTag tag = _allStockTags.Find(delegate(StockTag t) {
					return t._stock == stock;
				});
				_selectedList.Items.Add(tag);
			}
		}
		/// <summary>
		/// The selection is copied to an array first because removing items from _deselectList
		/// changes its live SelectedItems collection while the loop runs.
		/// </summary>
		private void OnSelectButton(object sender, EventArgs args) {
			ListBox.SelectedObjectCollection sel = _deselectList.SelectedItems;
			if (sel.Count == 0) {
				return;
			}
			foreach (StockTag tag in ToStockTagArray(sel)) {
				_selectedList.Items.Add(tag);
				_deselectList.Items.Remove(tag);
			}
		}

		/// <summary>
		/// Mirror of OnSelectButton; returned items are appended to the end of the left list, not
		/// put back at their former position.
		/// </summary>
		private void OnDeselectButton(object sender, EventArgs args) {
			ListBox.SelectedObjectCollection sel = _selectedList.SelectedItems;
			if (sel.Count == 0) {
				return;
			}
			foreach (StockTag tag in ToStockTagArray(sel)) {
				_deselectList.Items.Add(tag);
				_selectedList.Items.Remove(tag);
			}
		}
		/// <summary>
		/// Moves only the first selected item by one step. For example, the item at 2 with Up goes
		/// to 1, while the item at 0 with Up gives -1 and nothing happens.
		/// </summary>
		private void OnUpDownButton(object sender, EventArgs args) {
			ListBox.SelectedIndexCollection idx = _selectedList.SelectedIndices;
			if (idx.Count == 0) {
				return;
			}
			int curridx = idx[0];
			int nextidx = sender == (object)_upButton ? curridx - 1 : curridx + 1;
			if (nextidx < 0 || nextidx >= _selectedList.Items.Count) {
				return;
			}
			StockTag tag = (StockTag)_selectedList.Items[curridx];
			_selectedList.BeginUpdate();
			_selectedList.Items.RemoveAt(curridx);
			_selectedList.Items.Insert(nextidx, tag);
			// Marks the moved item at its new position so that repeated clicks keep moving the
			// same item.
			_selectedList.SelectedIndex = nextidx;
			_selectedList.EndUpdate();
		}

		/// <summary>
		/// Enables a slot's color button only when a currency, not the placeholder at entry 0, is
		/// chosen, and sets the color to white if none has been set yet.
		/// </summary>
		private void OnRelativeChartStockSelected(object sender, EventArgs args) {
			for (int i = 0; i < _relativeChartStockBoxes.Length; i++) {
				if (_relativeChartStockBoxes[i] == sender) {
					_relativeChartColorBoxes[i].Enabled = _relativeChartStockBoxes[i].SelectedIndex != 0;
					if (_relativeChartColorBoxes[i].SelectedColor == Color.Empty)
						_relativeChartColorBoxes[i].SelectedColor = Color.White;
					return;
				}
			}
		}
		private void OnOK(object sender, EventArgs args) {
			// Reset to None first so that each early return after a warning leaves the modal
			// dialog open; assigning OK at the end closes it.
			DialogResult = DialogResult.None;
			if (_selectedList.Items.Count == 0) {
				BUtil.ShowWarningMessageBox(this, "１つ以上を選択してください");
				return;
			}
			_selectedStocks = new List<Stock>();

			StringBuilder message = new StringBuilder();
			// The result keeps the right list's current order, including moves made with the arrow
			// buttons.
			foreach (StockTag tag in _selectedList.Items) {
				if (message.Length > 0) message.Append(',');
				_selectedStocks.Add(tag._stock);
				message.Append(tag._stock.Profile.Code);
			}

			// Runs only in reference mode; slots left on the placeholder add nothing, so the
			// result holds zero to three tags in slot order.
			if (_referenceStockTags != null) {
				_referenceStockTags = new List<ReferenceStockTag>();
				for (int i = 0; i < _relativeChartStockBoxes.Length; i++) {
					if (_relativeChartStockBoxes[i].SelectedIndex != 0) {
						Color c = _relativeChartColorBoxes[i].SelectedColor;
						if (c == Color.Empty) {
							BUtil.ShowWarningMessageBox(this, "比較対象通貨の表示色を設定してください");
							return;
						}
						// The combo index minus one maps back to _allStockTags, so combo entry 3
						// yields the third currency.
						_referenceStockTags.Add(new ReferenceStockTag(_allStockTags[_relativeChartStockBoxes[i].SelectedIndex - 1]._stock, c));
					}
				}
			}

			DialogResult = DialogResult.OK;
		}
		/// <summary>
		/// Snapshot of a live selection collection, so callers can change the list while looping
		/// over the result.
		/// </summary>
		private static StockTag[] ToStockTagArray(ListBox.SelectedObjectCollection oc) {
			StockTag[] r = new StockTag[oc.Count];
			for (int i = 0; i < r.Length; i++)
				r[i] = (StockTag)oc[i];
			return r;
		}


	} //class
}
