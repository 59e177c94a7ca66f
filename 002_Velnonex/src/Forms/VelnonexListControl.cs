/*
 * Base for an owner-drawn list with fixed-height rows and a right-docked vertical scrollbar.
 * Subclasses supply the row count, the row height and a per-row draw method, and the base works
 * out which rows meet the paint clip after shifting by the scroll offset. While the document
 * status is not Complete, normal painting is replaced by an animated waiting mark during Loading,
 * or by nothing otherwise. Column helpers share a width budget among column descriptors, and the
 * set of visible columns can be toggled from a context menu or restored from a comma-separated
 * string of hidden indices.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using Velnonex.Common;
using Velnonex.Drawing;
using Velnonex.Environment;
using Brarevan.Collections;
using Poderosa;
using Poderosa.Commands;

namespace Velnonex.Forms {
	public abstract class VelnonexListControl : UserControl {
	    /// <summary>
	    /// Static, so one waiting mark is shared by every instance.
	    /// </summary>
	    protected static WaitingMark _waitingMark = new WaitingMark();
		
		protected VScrollBar _scrollbar;

		protected bool _omittedItemExists;

		/// <summary>
		/// Column descriptors. Each entry's array index is the number used in hidden-column
		/// strings, and the array must be assigned before the menu or the visibility helpers run.
		/// </summary>
		protected ItemPosition[] _itemPositions;

		public VelnonexListControl() : base() {
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			
			_scrollbar = new VScrollBar();
			_scrollbar.Dock = DockStyle.Right;
			_scrollbar.Enabled = false;
			// Scrolling only invalidates the control. OnPaint reads Value, so the new offset takes
			// effect at the next paint.
			_scrollbar.ValueChanged += delegate(object sender, EventArgs args) {
				Invalidate();
			};
			Controls.Add(_scrollbar);
		}
		public bool OmittedItemExists{
			get { return _omittedItemExists; } 
		}


		/// <summary>
		/// Subclass contract: rows are ItemHeight pixels tall and indexed from 0 to ItemCount-1.
		/// </summary>
		protected abstract int ItemCount { get; }
		protected abstract int ItemHeight { get; }
		protected abstract void DrawItem(int itemIndex, Graphics g, int y);
		
		protected abstract void ResetInternalState();
		protected abstract VelnonexDocumentStatus GetDocumentStatus();
		protected abstract void OnVisibleConfigChanged();
		public abstract void ReloadPreference();

		/// <summary>
		/// Returns true when the caller must skip normal row drawing. The mark is drawn only if the
		/// clip meets its centered square, which is 2*Radius wide, and the root timer tick drives
		/// the animation.
		/// </summary>
		protected bool PaintIncompleteCases(PaintEventArgs args) {
			switch(GetDocumentStatus()) {
				case VelnonexDocumentStatus.Complete:
					return false;
				case VelnonexDocumentStatus.Loading:
					int size = _waitingMark.Radius*2;
					if(args.ClipRectangle.IntersectsWith(DrawingUtil.CenterPointToRect(DrawingUtil.RectCenterPoint(ClientRectangle), size, size))) {
						Graphics g = args.Graphics;
						using(HighQualityDrawingSupport s = new HighQualityDrawingSupport(g)) {
							_waitingMark.Draw(g, DrawingUtil.RectCenterPoint(ClientRectangle), VelnonexPlugin.Instance.SansaPlatform.getRootTimer().getTick());
						}
					}
					return true;
				default:
					return true;
			}
		}


		/// <summary>
		/// The reachable scroll value is Maximum-LargeChange+1. Example: 10 rows of 20 px and a 150
		/// px viewport give whole 200, Maximum 70 and LargeChange 20, so the top offset can reach
		/// 51, just past 50, which shows the last row fully.
		/// </summary>
		protected void AdjustScrollBar() {
			if(_scrollbar.Enabled) {
				int prev = _scrollbar.Value;
			}
			int whole = ItemHeight*ItemCount;
			int disp = ClientSize.Height;
			// When the content fits, the bar is disabled and painting and hit-testing use offset
			// 0, whatever Value still holds.
			if(disp >= whole)
				_scrollbar.Enabled = false;
			else {
				_scrollbar.Enabled = true;
				_scrollbar.LargeChange = ItemHeight;
				_scrollbar.Maximum = whole - disp + ItemHeight;
			}
		}
		
		public void ResetContent() {
			// State is reset first so that AdjustScrollBar sizes the range from the fresh
			// ItemCount.
			ResetInternalState();
			AdjustScrollBar();
			Invalidate();
		}
		
		protected override void OnResize(EventArgs e) {
			base.OnResize(e);
			// A new viewport height changes the scroll range.
			AdjustScrollBar();
		}
		
        protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint(e);
			if(PaintIncompleteCases(e))
				return;
			try {
				// Converts the clip to content coordinates. Example: ItemHeight 20, Value 45, clip
				// 0 to 100 gives rows 2 to 8, with row 2 drawn at y = 40 - 45 = -5, partly above
				// the top edge.
				int vscrl = _scrollbar.Enabled? _scrollbar.Value : 0;
				int disp_top = e.ClipRectangle.Top + vscrl;
				int disp_bottom = e.ClipRectangle.Bottom + vscrl;
				
				int first_item = disp_top/ItemHeight;
				int last_item  = disp_bottom/ItemHeight + 1;
			
				int y = ItemHeight*first_item - vscrl;

				Graphics g = e.Graphics;

				for(int i=first_item; i<=last_item; i++) {
					// last_item can run past the data, so rows outside 0..ItemCount-1 are skipped
					// while y still advances.
					if(i>=0 && i<ItemCount)
						DrawItem(i, g, y);
					y += ItemHeight;
				}
			}
			catch(Exception ex) {
				// Exceptions are reported instead of escaping the paint handler.
				RuntimeUtil.ReportException(ex);
			}
		}

		protected override void OnMouseWheel(MouseEventArgs e) {
			base.OnMouseWheel(e);
			if(_scrollbar.Enabled) {
				// Delta is positive when the wheel rolls away from the user, so subtracting it
				// scrolls up. The clamp keeps Value inside 0..Maximum, because the setter rejects
				// values outside Minimum..Maximum.
				int d = _scrollbar.Value-e.Delta;
				if(d<0)
					d = 0;
				else if(d > _scrollbar.Maximum)
					d = _scrollbar.Maximum;
				_scrollbar.Value = d;
			}
		}
		//--------------------------------------------------------------------

		public int ContentWidth {
			// Subtracts the scrollbar width even when the bar is disabled, because it stays
			// docked.
			get { return ClientSize.Width - _scrollbar.Width; }
		}


		protected struct ItemAndPoint {
			public int itemIndex;
			public int x, y;
		}
		/// <summary>
		/// Maps a client point to a row and a row-relative y. Example: ItemHeight 20, Value 45, y
		/// 10 gives content y 55, row 2 and y 15 inside that row. Outside rows give itemIndex -1,
		/// with x and y left at 0.
		/// </summary>
		protected ItemAndPoint GetPointInItem(int x, int y) {
			ItemAndPoint ret = new ItemAndPoint();

			int vscrl = _scrollbar.Enabled? _scrollbar.Value: 0;
			int pointy = vscrl + y;
			int index = pointy/ItemHeight;
			if(index<0 || index>=ItemCount) { //range-out
				ret.itemIndex = -1;
			}
			else {
				ret.itemIndex = index;
				ret.x = x;
				ret.y = vscrl+y - index*ItemHeight; //y for item
			}
			return ret;
		}
               /// <summary>
               /// Column descriptor. Subclass layout fills x and width, and fixedVisible stops the
               /// user from hiding the column.
               /// </summary>
               protected class ItemPosition {
                       public int x;
                       public int width;
                       public int defaultWidth;
                       public string text;
                       public bool visible;
                       public bool fixedVisible;
               
                       public ItemPosition(string text_, int defaultWidth_, bool visible_, bool fixedVisible_) {
                               defaultWidth = defaultWidth_; visible = visible_;
                               text = text_;
                               fixedVisible = fixedVisible_;
                       }
           public int right { get{ return x + width; } }
           public int center { get{ return x + width/2; } }
       }
       /// <summary>
       /// Running width budget passed by ref through SetFixedPositionWidth calls.
       /// </summary>
       protected struct ItemPositionAlloc {
           public int remain;
           public bool omitted_flag;
       }

		/// <summary>
		/// Once a column does not fit, every later column also gets width 0. Example: remain 100
		/// and widths 60, 50, 30 give 60, then 0 (50 &gt; 40) with the flag set, then 0 for the 30
		/// as well. Hidden columns get 0 without setting the flag.
		/// </summary>
		protected void SetFixedPositionWidth(ItemPosition pos, ref ItemPositionAlloc alloc) {
			if(alloc.omitted_flag || !pos.visible) {
				pos.width = 0;
				return;
			}
			
			pos.width = 
			 (pos.defaultWidth <= alloc.remain)? pos.defaultWidth : 0;
			alloc.remain -= pos.width;
			alloc.omitted_flag |= pos.width==0;
		}
		/// <summary>
		/// Splits the leftover evenly between whichever of the two columns have positive width.
		/// Integer division drops the remainder, so 25 px over two columns adds 12 to each.
		/// </summary>
		protected void AdjustRemainingWidth2(ItemPosition pos1, ItemPosition pos2, int remain) {
			int nvis = 0;
			if(pos1.width>0)
				nvis ++;
			if(pos2.width>0)
				nvis ++;
			if(nvis>0) {
				remain /= nvis;
				if(pos1.width>0)
					pos1.width += remain;
				if(pos2.width>0)
					pos2.width += remain;
			}
		}
		//--------------------------------------------------------------------

		public virtual void DoActionByNumericIndex(int index) {
		}

		/// <summary>
		/// Prefers the owner of the parent form as the command target and falls back to the
		/// plugin's main window.
		/// </summary>
		protected ICommandTarget CastCommandTarget() {
			ICommandTarget t;
			t = ParentForm.Owner as ICommandTarget;
			if(t!=null)
				return t;
			return VelnonexPlugin.Instance.MainWindow as ICommandTarget;
		}
		//---------------------------------------------------------------------

		protected static void DrawDelimiter(Graphics g, Pen pen, int x, int top, int bottom) {
			g.DrawLine(pen, x, top, x, bottom);
		}

		protected static Rectangle MakeRect(ItemPosition pos, int top, int bottom, int margin) {
			// The rectangle spans the column, inset by margin on every side.
			return new Rectangle(pos.x+margin, top+margin, pos.width-margin*2, bottom-top-margin*2);
		}
		//------------------------------------------------------------------------
		
		protected struct IconPosition {
			public int iconIndex;
			public int offsetX;
			public string toolTipText;
			public IconPosition(int index, int offX, string tooltip) {
				iconIndex = index; offsetX = offX; toolTipText = tooltip;
			}
		}
		/// <summary>
		/// Icon offsets are relative to a center point. FindHoveringIndex expects x and y relative
		/// to the same center used by Draw and returns the first icon hit, or -1.
		/// </summary>
		protected class IconSetInfo {
			private IconList _iconList;
			private IconPosition[] _positions;
			
			internal IconSetInfo(IconList il, IconPosition[] positions) {
				_iconList = il; _positions = positions;
			}
			public void Draw(Graphics g, int centerX, int centerY) {
				int y = centerY - _iconList.IconSize.Height/2;
				for(int i=0; i<_positions.Length; i++)
					g.DrawImage(_iconList.GetBitmap(_positions[i].iconIndex), centerX + _positions[i].offsetX, y);
			}
			public int FindHoveringIndex(int x, int y) {
				Size sz = _iconList.IconSize;
				for(int i=0; i<_positions.Length; i++) {
					Rectangle r = new Rectangle(_positions[i].offsetX, -sz.Height/2, sz.Width, sz.Height);
					if(r.Contains(x, y)) {//hit
						return i;
					}
				}
				return -1;
			}
			public IconPosition GetAt(int index) {
				return _positions[index];
			}
		}

               /// <summary>
               /// One menu item per column: checked when visible, disabled when fixed. A click
               /// flips the descriptor found through Tag and then calls OnVisibleConfigChanged.
               /// </summary>
               protected void ShowVisibleConfigContextMenu() {
                       ContextMenuStrip csm = new ContextMenuStrip();
                       for(int i=0; i<_itemPositions.Length; i++) {
                               ItemPosition pos = _itemPositions[i];
                               ToolStripMenuItem item = new ToolStripMenuItem();
                               item.Text = pos.text;
                               item.Checked = pos.visible;
                               item.Enabled = !pos.fixedVisible;
                               item.Tag = pos;
                               item.Click += delegate(object sender, EventArgs args) {
                                       ToolStripMenuItem tsmi = (ToolStripMenuItem)sender;
                                       ItemPosition p = (ItemPosition)tsmi.Tag;
                                       p.visible = !p.visible;
                                       OnVisibleConfigChanged();
                               };
                               csm.Items.Add(item);
                       }
                       csm.Show(this, PointToClient(MousePosition));
               }
		
       protected void AdjustItemPositionVisibility(string value) {
           // Parses a comma-separated list of hidden indices. Unparsable entries become -1, which
           // matches no column, and unlisted non-fixed columns become visible.
           string[] args = value.Split(',');
           int[] hidden = new int[args.Length];
           for(int i=0; i<args.Length; i++)
				hidden[i] = ParseUtil.ParseInt(args[i], -1);
           for(int i=0; i<_itemPositions.Length; i++) {
               ItemPosition pos = _itemPositions[i];
               if(!pos.fixedVisible)
                   pos.visible = !ArrayUtil.Contains(hidden, i);
           }
       }


		//------------
		
       protected string FormatHiddenColumns() {
           // Inverse of AdjustItemPositionVisibility: hidden columns 1 and 3 give "1,3", and no
           // hidden columns give an empty string.
           StringBuilder b = new StringBuilder();
           for(int i=0; i<_itemPositions.Length; i++) {
               if(_itemPositions[i].visible == false) {
                   if (b.Length > 0) b.Append(',');
                   b.Append(i.ToString());
               }
           }
           return b.ToString();
       }
		/// <summary>
		/// Index 0 to 8 maps to '1' to '9', 9 to 34 maps to 'A' to 'Z' (index 10 gives 'B'), and
		/// anything else gives "-".
		/// </summary>
		protected static string FormatShortcutKey(int index) {
			char ch;
			if(index<9)
				ch = (char)((int)('1')+index);
			else if(index<9+26)
				ch = (char)((int)('A')+(index-9));
			else return "-";
			return new string(ch, 1);
		}
	}
}
