using System;
using System.Drawing;
using System.Windows.Forms;

namespace Velnonex.Forms {
  /// <summary>
  /// Details list view whose header and rows are drawn by its client. DrawItemBody gets the left
  /// x of every column of the row.
  /// </summary>
  public class VelnonexListView : ListView {
    public interface IVelnonexListViewClient {
      void DrawColumnHeader(Graphics g, Rectangle r, ColumnHeader header);
      void DrawItemBackground(Graphics g, Rectangle r, ListViewItem item);
      void DrawItemBody(Graphics g, Rectangle r, int[] lefts, ListViewItem item);
      void OnMouseMoveInListView(MouseEventArgs e);
      void OnMouseEnterToListView(EventArgs e);
    }

    private IVelnonexListViewClient _client;

    public VelnonexListView(IVelnonexListViewClient client) {
      _client = client;
      View = View.Details;
      FullRowSelect = true;
      OwnerDraw = true;
      SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
    }

    protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e) {
      _client.DrawColumnHeader(e.Graphics, e.Bounds, e.Header);
    }
    protected override void OnDrawItem(DrawListViewItemEventArgs e) {
      _client.DrawItemBackground(e.Graphics, e.Bounds, e.Item);
      int[] lefts = new int[Columns.Count];
      int x = e.Bounds.Left;
      for (int i = 0; i < lefts.Length; i++) {
        lefts[i] = x;
        x += Columns[i].Width;
      }
      _client.DrawItemBody(e.Graphics, e.Bounds, lefts, e.Item);
    }
    protected override void OnMouseMove(MouseEventArgs e) {
      base.OnMouseMove(e);
      _client.OnMouseMoveInListView(e);
    }
    protected override void OnMouseEnter(EventArgs e) {
      base.OnMouseEnter(e);
      _client.OnMouseEnterToListView(e);
    }
  }
}
