using System;
using System.Drawing;
using System.Windows.Forms;

using Velnonex.Data;
using Velnonex.Values;

namespace Velnonex.Chart {
    /// <summary>
    /// 歩み値の全件一覧。開いた時点の約定を新しいものから順に並べる
    /// </summary>
    public class AllTickListForm : Form {
        private ListView _list;

        public AllTickListForm(Stock stock, TimeAndSales ts) {
            Text = String.Format("{0} {1} - 歩み値", stock.Profile.Code, stock.Profile.Name);
            ClientSize = new Size(280, 400);

            _list = new ListView();
            _list.Dock = DockStyle.Fill;
            _list.View = View.Details;
            _list.FullRowSelect = true;
            _list.GridLines = true;
            _list.Columns.Add("時刻", 72, HorizontalAlignment.Left);
            _list.Columns.Add("約定値", 96, HorizontalAlignment.Right);
            _list.Columns.Add("出来高", 88, HorizontalAlignment.Right);

            _list.BeginUpdate();
            for (int i = ts.Count - 1; i >= 0; i--) {
                TickData t = ts.TickAt(i);
                BTime time = new BTime(t.Time);
                ListViewItem li = new ListViewItem(String.Format("{0:D2}:{1:D2}:{2:D2}", time.Hour, time.Minute, t.Time % 60));
                li.SubItems.Add(stock.Profile.FormatPrice(t.Price));
                li.SubItems.Add(t.Volume.ToString("N0"));
                _list.Items.Add(li);
            }
            _list.EndUpdate();

            Controls.Add(_list);
        }
    }
}
