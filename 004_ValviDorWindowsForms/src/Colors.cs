using System;
using System.Drawing;

namespace ValviDor.Windows.Forms
{
    #region class Colors

    public static class Colors
    {
        /// <summary>
        /// A COLORREF holds red in the low byte, then green, then blue.
        /// </summary>
        public static byte GetRValue(uint colorref)
        {
            return Convert.ToByte(colorref & 0xff);
        }

        public static byte GetGValue(uint colorref)
        {
            return Convert.ToByte((colorref >> 8) & 0xff);
        }

        public static byte GetBValue(uint colorref)
        {
            return Convert.ToByte((colorref >> 16) & 0xff);
        }

          /// <summary>
          /// Hue runs in steps of 20 (12 hues) and luminance from 160 to 230 in steps of 10 (8
          /// levels), giving at most 96 colors at full saturation. A negative length throws when the
          /// array is created.
          /// </summary>
          public static Color[] CreateDistinctColorArray(int length)
        {
            if (length > 96)
                throw new ArgumentOutOfRangeException();

            Color[] colors = new Color[length];
            if (length == 0)
                return colors;

            int i = 0;
            for (int l = 160; l < 240; l += 10)
            {
                for (int h = 0; h < 240; h += 20)
                {
                    uint rgb = Win32.ColorHLSToRGB((ushort)h, (ushort)l, 240);
                    colors[i++] = Color.FromArgb(Colors.GetRValue(rgb), Colors.GetGValue(rgb), Colors.GetBValue(rgb));

                    if (i == length)
                        return colors;
                }
            }

            return colors;
        }
    }
    
    #endregion
}
