// Stand-in for AutoCAD (Autodesk.AutoCAD.Colors): index colours and the index colour palette.
// Not the real product; see README.
using System;

namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod { ByLayer = 192, ByBlock = 193, ByColor = 194, ByAci = 195, None = 200 }

    /// <summary>An AutoCAD colour index: 0 is ByBlock, 256 ByLayer, 1..255 the palette.</summary>
    public sealed class Color
    {
        /// <summary>
        /// Holds only an index, so true colours (ByColor) and colour-book colours can't be made
        /// here, unlike AutoCAD's Color.
        /// </summary>
        Color(short index) { ColorIndex = index; }
        public short ColorIndex { get; }
        public ColorMethod ColorMethod { get { return ColorIndex == 256 ? ColorMethod.ByLayer : ColorIndex == 0 ? ColorMethod.ByBlock : ColorMethod.ByAci; } }
        public static Color FromColorIndex(ColorMethod method, short colorIndex)
        {
            if (method == ColorMethod.ByLayer) colorIndex = 256;
            if (method == ColorMethod.ByBlock) colorIndex = 0;
            if (colorIndex < 0 || colorIndex > 256) throw new ArgumentOutOfRangeException(nameof(colorIndex));
            return new Color(colorIndex);
        }
        public static bool operator ==(Color a, Color b) { return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && !ReferenceEquals(b, null) && a.ColorIndex == b.ColorIndex); }
        public static bool operator !=(Color a, Color b) { return !(a == b); }
        public override bool Equals(object o) { return o is Color && (Color)o == this; }
        public override int GetHashCode() { return ColorIndex; }
        public override string ToString() { return ColorIndex == 256 ? "BYLAYER" : ColorIndex == 0 ? "BYBLOCK" : ColorIndex.ToString(); }
    }

    public struct EntityColor
    {
        /// <summary>The RGB value (0xRRGGBB) of a palette index.</summary>
        public static int LookUpRgb(byte colorIndex)
        {
            int i = colorIndex;
            int[] basic = { 0x000000, 0xFF0000, 0xFFFF00, 0x00FF00, 0x00FFFF, 0x0000FF, 0xFF00FF, 0xFFFFFF, 0x808080, 0xC0C0C0 };
            if (i < 10) return basic[i];
            if (i >= 250) { int g = new[] { 51, 91, 132, 173, 214, 255 }[i - 250]; return g << 16 | g << 8 | g; }
            // 24 hues in steps of 15 degrees, each in five shades, full and half saturated.
            double hue = (i / 10 - 1) * 15.0, v = new[] { 255, 204, 153, 127, 76 }[(i % 10) / 2], s = i % 2 == 0 ? 1 : 0.5;
            double c = v * s, x = c * (1 - Math.Abs(hue / 60 % 2 - 1)), m = v - c, r, gr, b;
            if (hue < 60) { r = c; gr = x; b = 0; }
            else if (hue < 120) { r = x; gr = c; b = 0; }
            else if (hue < 180) { r = 0; gr = c; b = x; }
            else if (hue < 240) { r = 0; gr = x; b = c; }
            else if (hue < 300) { r = x; gr = 0; b = c; }
            else { r = c; gr = 0; b = x; }
            return (int)(r + m) << 16 | (int)(gr + m) << 8 | (int)(b + m);
        }

        /// <summary>The palette index (1..255) nearest to an RGB colour.</summary>
        public static byte LookUpAci(byte red, byte green, byte blue)
        {
            byte best = 1;
            double bestD = double.MaxValue;
            for (int i = 1; i < 256; i++)
            {
                int rgb = LookUpRgb((byte)i);
                double dr = (rgb >> 16 & 255) - red, dg = (rgb >> 8 & 255) - green, db = (rgb & 255) - blue;
                double d = dr * dr + dg * dg + db * db;
                if (d < bestD) { bestD = d; best = (byte)i; }
            }
            return best;
        }
    }
}
