using System;
using System.Drawing;

namespace Brarevan {
    public static class ColorUtil {
        /// <summary>
        /// h counts 60-degree sectors (0 red, 2 green, 4 blue) and wraps around, so -1 is magenta;
        /// s and v run from 0 to 1.
        /// </summary>
        public static Color FromHSV(float h, float s, float v) {
            h = h % 6;
            if (h < 0) h += 6;
            if (h >= 6) h = 0;
            s = Math.Max(0, Math.Min(1, s));
            v = Math.Max(0, Math.Min(1, v));
            int i = (int)Math.Floor(h);
            float f = h - i;
            float p = v * (1 - s), q = v * (1 - s * f), t = v * (1 - s * (1 - f));
            float r, g, b;
            switch (i) {
                case 0: r = v; g = t; b = p; break;
                case 1: r = q; g = v; b = p; break;
                case 2: r = p; g = v; b = t; break;
                case 3: r = p; g = q; b = v; break;
                case 4: r = t; g = p; b = v; break;
                default: r = v; g = p; b = q; break;
            }
            return Color.FromArgb((int)(r * 255 + 0.5f), (int)(g * 255 + 0.5f), (int)(b * 255 + 0.5f));
        }
    }
}
