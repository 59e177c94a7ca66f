using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Velnonex.Forms {
  public static class ListViewUtil {
    /// <summary>
    /// Asks for a file name and writes the rows that filter accepts as CSV (with the column
    /// headers first when header is true). Nothing is written if the user cancels.
    /// </summary>
    public static void SaveListViewContentToFile(string title, ListView lv, bool header, Predicate<ListViewItem> filter) {
      using (SaveFileDialog dlg = new SaveFileDialog()) {
        dlg.Title = title;
        dlg.Filter = "CSV (*.csv)|*.csv|All files (*.*)|*.*";
        if (dlg.ShowDialog(lv.FindForm()) != DialogResult.OK) return;
        using (StreamWriter w = new StreamWriter(dlg.FileName, false, Encoding.Default)) {
          string[] cells = new string[lv.Columns.Count];
          if (header) {
            for (int i = 0; i < cells.Length; i++) cells[i] = Quote(lv.Columns[i].Text);
            w.WriteLine(string.Join(",", cells));
          }
          foreach (ListViewItem item in lv.Items) {
            if (!filter(item)) continue;
            for (int i = 0; i < cells.Length; i++) cells[i] = i < item.SubItems.Count ? Quote(item.SubItems[i].Text) : "";
            w.WriteLine(string.Join(",", cells));
          }
        }
      }
    }
    private static string Quote(string s) {
      return s.IndexOfAny(new char[] { ',', '"', '\n' }) < 0 ? s : "\"" + s.Replace("\"", "\"\"") + "\"";
    }
  }
}
