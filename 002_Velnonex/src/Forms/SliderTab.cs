/*
 * Draws a horizontal strip of equal-width tabs and tracks which tab is hovered and which is
 * selected. Tab i covers x from i*ItemPitch to (i+1)*ItemPitch, and every mouse handler uses this
 * rule to turn e.X into an index. Mouse moves and leaves update the hover index. A left click on
 * another enabled tab changes the selection and raises SelectedIndexChanged. Each change
 * invalidates the control so that OnPaint redraws the tabs with a top mark for the selected or
 * hovered tab.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace Velnonex.Forms {
	//cslint: no-unused-variables
	public class SliderTab : UserControl {
		public class Item {
			public string text;
			public bool enabled;
			public Item(string t) {
				text = t;
				enabled = true;
			}
		}
		private List<Item> _items;
		private int _itemPitch;
		private int _selectedIndex;
		private int _hoverIndex;

		public event EventHandler SelectedIndexChanged;

		public SliderTab() {
			_selectedIndex = -1;
			_hoverIndex = -1;
			_items = new List<Item>();
			_itemPitch = 48;

			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
		}

		public void AddItem(string text) {
			_items.Add(new Item(text));
		}

		public Item GetItemAt(int index) {
			return (Item)_items[index];
		}

		public int SelectedIndex {
			get {
				return _selectedIndex;
			}
			// Unlike a click, setting this neither raises SelectedIndexChanged nor repaints.
			set {
				_selectedIndex = value;
			}
		}

		public int ItemPitch {
			get {
				return _itemPitch;
			}
			set {
				_itemPitch = value;
			}
		}

		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);

			// With pitch 48 and e.X 100, index is 2. A point past the last tab or over a disabled
			// tab becomes -1, which means no hover.
			int index = e.X / _itemPitch;
			if (index < 0 || index >= _items.Count || !_items[index].enabled)
				index = -1;
			// Repaints only when the hovered tab actually changes.
			if (index != _hoverIndex) {
				_hoverIndex = index;
				this.Invalidate();
			}
		}

		protected override void OnMouseDown(MouseEventArgs e) {
			base.OnMouseDown(e);

			if (e.Button == MouseButtons.Left) {
				int index = e.X / _itemPitch;
				// A click on the tab already selected, or on a disabled tab, does nothing. The
				// event fires before the repaint.
				if (index < _items.Count && _items[index].enabled && index != _selectedIndex) {
					_selectedIndex = index;
					if (SelectedIndexChanged != null)
						SelectedIndexChanged(this, new EventArgs());
					this.Invalidate();
				}
			}
		}

		protected override void OnMouseLeave(EventArgs e) {
			base.OnMouseLeave(e);

			if (_hoverIndex != -1) {
				_hoverIndex = -1;
				this.Invalidate();
			}
		}

		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint(e);

			for (int i = 0; i < _items.Count; i++) {
				Rectangle itemrect = new Rectangle(_itemPitch * i, 0, _itemPitch, this.Height);
				// Tabs outside the area being repainted are skipped.
				if (itemrect.IntersectsWith(e.ClipRectangle))
					DrawItem(e.Graphics, (Item)_items[i], i, itemrect);
			}
		}

		private void DrawItem(Graphics g, Item item, int index, Rectangle rc) {
			Brush bg;
			// The selected tab takes the control's BackColor. The others get a white-to-blue
			// vertical gradient.
			if (index == _selectedIndex)
				bg = new SolidBrush(BackColor);
			else
				bg = new LinearGradientBrush(rc, Color.White, Color.FromArgb(164, 176, 200), LinearGradientMode.Vertical);
			g.FillRectangle(bg, rc);
			bg.Dispose();

			g.DrawLine(Pens.LightGray, rc.Right - 2, rc.Y, rc.Right - 2, rc.Bottom);
			g.DrawLine(Pens.DarkGray, rc.Right - 1, rc.Y, rc.Right - 1, rc.Bottom);

			SizeF sz = g.MeasureString(item.text, this.Font);
			// The text is centred in the tab. With pitch 48 and a text width of 30, it starts 9
			// pixels in from the tab's left edge, 6 pixels from the top.
			g.DrawString(item.text, this.Font, item.enabled ? Brushes.Black : Brushes.DarkGray, rc.X + (int)((_itemPitch - sz.Width) / 2f), rc.Y + 6);

			// The selected mark takes precedence, so a selected tab never shows the hover colour.
			if (index == _selectedIndex)
				DrawItemHeaderMark(g, Pens.DodgerBlue, rc);
			else if (index == _hoverIndex)
				DrawItemHeaderMark(g, Pens.DarkBlue, rc);
		}
		/// <summary>
		/// Draws a two-pixel-thick line along the top edge. The upper row is inset one pixel at
		/// each end.
		/// </summary>
		private void DrawItemHeaderMark(Graphics g, Pen pen, Rectangle rc) {
			g.DrawLine(pen, rc.X + 1, rc.Y, rc.Right - 2, rc.Y);
			g.DrawLine(pen, rc.X, rc.Y + 1, rc.Right - 1, rc.Y + 1);
		}
	}

}
