/*
 * Shows a modal table of one stock's daily candles on each given target date: open, high, low,
 * close, the change from the previous candle's close, and close times volume. The constructor
 * loads the daily quote directly through the date-based provider rather than the screening cache,
 * fills one row per date in list order, and only then adds the list view to the form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Velnonex.Data;
using Velnonex.Forms;
using Velnonex.Values;

namespace Velnonex.Screening
{
    public class JaldelioScreeningResultDialog : Form
    {
        private ListView _view;
        private AbstractStockProfile _stock;
        private List<int> _targetDates;

        public JaldelioScreeningResultDialog(AbstractStockProfile stock, List<int> targetDates)
        {
            _stock = stock;
            _targetDates = targetDates;
            FormUtil.AdjustStyleForModalDialog(this);
            this.Text = string.Format("基準日ごとのデータ - {0} {1}", stock.Code, stock.Name);
            _view = new ListView();
            _view.FullRowSelect = true;
            _view.GridLines = true;
            _view.MultiSelect = false;
            _view.View = View.Details;
            _view.Dock = DockStyle.Fill;
            ColumnHeader ch;
            ch = new ColumnHeader();
            ch.Text = "日付";
            ColumnHeader ch2 = new ColumnHeader();
            ch2.Text = "始値";
            ColumnHeader ch3 = new ColumnHeader();
            ch3.Text = "高値";
            ColumnHeader ch4 = new ColumnHeader();
            ch4.Text = "安値";
            ColumnHeader ch5 = new ColumnHeader();
            ch5.Text = "終値";
            ColumnHeader ch6 = new ColumnHeader();
            ch6.Text = "前日比";
            ColumnHeader ch7 = new ColumnHeader();
            ch7.Text = "売買代金";
            _view.Columns.AddRange(new ColumnHeader[] { ch, ch2, ch3, ch4, ch5, ch6, ch7 });
            Quote q = VelnonexRoot.DateBasedQuoteProvider.DirectLoad(stock.Primary, Quote.QuoteUnit.Daily, SplitReflection.Split);
            for (int i = 0; i < targetDates.Count; i++)
            {
                int idx = q.FindExactly(targetDates[i]);
                Candle c = q.CandleAt(idx);
                ListViewItem item = new ListViewItem();
                item.Text = BDate.FormatYYMMDD(new BDate(c.Date));
                item.SubItems.Add(c.Open.ToString());
                item.SubItems.Add(c.High.ToString());
                item.SubItems.Add(c.Low.ToString());
                item.SubItems.Add(c.Close.ToString());
                // The change is close minus the previous candle's close, the same measure the
                // CloseAfterClose screening method counts.
                item.SubItems.Add(FormatDiff(c.Close - q.CandleAt(idx - 1).Close));
                // The day's trade amount, the same close times volume term that GetTradeAmount
                // sums over five days.
                item.SubItems.Add((c.Volume * c.Close).ToString());
                _view.Items.Add(item);
            }
            this.ClientSize = new Size(600, 600);
            Controls.Add(_view);
        }

        /// <summary>
        /// Only positive changes get a sign prefix: 15 becomes "+15", while 0 and -3 print as "0"
        /// and "-3".
        /// </summary>
        private string FormatDiff(int diff)
        {
            if (diff <= 0)
                return diff.ToString();
            return string.Format("+{0}", diff);
        }
    }
}
