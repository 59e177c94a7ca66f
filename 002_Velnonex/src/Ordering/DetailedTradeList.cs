/*
 * A borderless drop-down holding one list box that lists each trade of a TradeOrderItem as time,
 * adjusted price in yen and volume with the stock's unit. Popup refills the list, shows it at a
 * screen point and focuses the list, and the nested list box closes the drop-down on Enter,
 * Escape, Space or loss of focus.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Velnonex.Values;
using Velnonex.Data;

namespace Velnonex.Ordering {
	public class DetailedTradeList : ToolStripDropDown  {
	    PrivateListBox _listBox;
	    
		public DetailedTradeList() {
			// The list box keeps this drop-down so it can call Exit.
			_listBox = new PrivateListBox(this);
			ToolStripControlHost host = new ToolStripControlHost(_listBox);
			this.Items.Add(host);
			host.Padding = Padding.Empty;
			Padding = Padding.Empty;
		}
		
		/// <summary>
		/// Colors are set on both the drop-down and the list box, and true is returned in every
		/// case.
		/// </summary>
		public bool Popup(TradeOrderItem item, Point pt_screen) {
			BackColor = Color.Black;
			_listBox.BackColor = BackColor;
			ForeColor = Color.White;
			_listBox.ForeColor = ForeColor;

			InitListBox(item);
			this.Show(pt_screen);
			_listBox.Focus();
			return true;
		}
	    private void InitListBox(TradeOrderItem item) {
			this.SuspendLayout();

	    	_listBox.HorizontalExtent = 140;
	    	// Width is fixed at 140 and height capped at 200; IntegralHeight false lets the height
	    	// stop between rows.
	    	_listBox.MaximumSize = new Size(140, 200);
	    	_listBox.BeginUpdate();
	    	_listBox.Items.Clear();
			string unit = item.Stock.Profile.VolumeUnitString;
	    	foreach (TradeOrderItem.Element tde in item.Trades) {
	    		// N0 adds group separators and drops decimals.
	    		_listBox.Items.Add(string.Format("{0} {1:N0}円 {2:N0}{3}",
					BTime.FormatHHMM(tde.Time),
					item.AdjustPriceI(tde.Price),
					tde.Volume,
					unit));
	    	}
	    	_listBox.EndUpdate();

			this.ResumeLayout(true);
		}
		public void Exit() {
			Close();
		}

		// Nested classes
	    public class PrivateListBox : ListBox {
	    	DetailedTradeList _parent;
			public PrivateListBox(DetailedTradeList parent) {
				_parent = parent;
				IntegralHeight = false;
			}
			protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
				Keys code = keyData & Keys.KeyCode;
				switch (code) {
				case Keys.Enter:
				case Keys.Escape:
				case Keys.Space:
					_parent.Exit();
					// After closing, the key still goes to the base handler.
					return base.ProcessCmdKey(ref msg, keyData);
				}
				return base.ProcessCmdKey(ref msg, keyData);
			}
			protected override void OnLostFocus(EventArgs e) {
				base.OnLostFocus (e);
				_parent.Exit();
			}
		}
	}
}
