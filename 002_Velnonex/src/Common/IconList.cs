using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace Velnonex.Common {
  /// <summary>
  /// Icons of one size cut from a grid image, column by index and row by state. The image is
  /// the embedded resource "resourceName.imageName.png" of this assembly; a missing image or a
  /// cut outside it gives a blank icon.
  /// </summary>
  public class IconList {
    private Image _source;
    private Size _iconSize;
    private Dictionary<int, Image> _cache = new Dictionary<int, Image>();

    public IconList(string resourceName, string imageName, int width, int height) {
      _iconSize = new Size(width, height);
      Stream s = typeof(IconList).Assembly.GetManifestResourceStream(resourceName + "." + imageName + ".png");
      if (s != null) _source = Image.FromStream(s);
    }

    public Size IconSize {
      get { return _iconSize; }
    }

    public Image GetBitmap(int index) {
      return GetBitmap(0, index);
    }
    public Image GetBitmap(int row, int column) {
      int key = (row << 16) | column;
      Image img;
      if (!_cache.TryGetValue(key, out img)) {
        Bitmap b = new Bitmap(_iconSize.Width, _iconSize.Height);
        if (_source != null) {
          using (Graphics g = Graphics.FromImage(b)) {
            Rectangle dest = new Rectangle(Point.Empty, _iconSize);
            g.DrawImage(_source, dest, column * _iconSize.Width, row * _iconSize.Height, _iconSize.Width, _iconSize.Height, GraphicsUnit.Pixel);
          }
        }
        img = b;
        _cache.Add(key, img);
      }
      return img;
    }
  }
}
