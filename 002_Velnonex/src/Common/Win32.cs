using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

namespace Velnonex.Common {
  /// <summary>
  /// The GDI region calls the chart uses, done with GDI+ so that they also run where there is no
  /// gdi32 (Mono). Regions and brushes are handed out as handles and must be given back to
  /// DeleteObject.
  /// </summary>
  public static class Win32 {
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT {
      public int x;
      public int y;
    }
    public const int ALTERNATE = 1;
    public const int WINDING = 2;

    public static IntPtr CreatePolygonRgn(POINT[] points, int count, int fillMode) {
      Point[] pts = new Point[count];
      for (int i = 0; i < count; i++) pts[i] = new Point(points[i].x, points[i].y);
      GraphicsPath path = new GraphicsPath(fillMode == WINDING ? FillMode.Winding : FillMode.Alternate);
      path.AddPolygon(pts);
      Region rgn = new Region(path);
      path.Dispose();
      return GCHandle.ToIntPtr(GCHandle.Alloc(rgn));
    }
    public static IntPtr CreateSolidBrush(uint colorref) {
      Color c = Color.FromArgb((int)(colorref & 0xFF), (int)((colorref >> 8) & 0xFF), (int)((colorref >> 16) & 0xFF));
      return GCHandle.ToIntPtr(GCHandle.Alloc(new SolidBrush(c)));
    }
    /// <summary>
    /// hdc comes from Graphics.GetHdc.
    /// </summary>
    public static bool FillRgn(IntPtr hdc, IntPtr rgn, IntPtr brush) {
      using (Graphics g = Graphics.FromHdc(hdc)) {
        g.FillRegion((Brush)GCHandle.FromIntPtr(brush).Target, (Region)GCHandle.FromIntPtr(rgn).Target);
      }
      return true;
    }
    public static bool DeleteObject(IntPtr obj) {
      GCHandle h = GCHandle.FromIntPtr(obj);
      ((IDisposable)h.Target).Dispose();
      h.Free();
      return true;
    }
    /// <summary>
    /// GDI COLORREF: 0x00BBGGRR.
    /// </summary>
    public static uint ToCOLORREF(Color c) {
      return (uint)(c.R | (c.G << 8) | (c.B << 16));
    }
  }
}
