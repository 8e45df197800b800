using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ValviDor.Windows.Forms
{
    /// <summary>
    /// The Win32 declarations used by the controls, and a helper that builds a cursor from a bitmap.
    /// </summary>
    internal static class Win32
    {
        #region Declarations

        internal const int WS_CHILD = 0x40000000;
        internal const int WS_VISIBLE = 0x10000000;
        internal const int WM_NOTIFY = 0x4E;
        /// <summary>UDN_FIRST (-721) - 1: sent by an up-down control before its position changes.</summary>
        internal const int UDN_DELTAPOS = -722;

        [StructLayout(LayoutKind.Sequential)]
        internal struct NMHDR
        {
            public IntPtr hwndFrom;
            public IntPtr idFrom;
            public int code;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct NMUPDOWN
        {
            public NMHDR hdr;
            public int iPos;
            public int iDelta;
        }

        /// <summary>A gradient vertex: position and 16-bit colour channels.</summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct TRIVERTEX
        {
            public int x;
            public int y;
            public ushort Red;
            public ushort Green;
            public ushort Blue;
            public ushort Alpha;

            public TRIVERTEX(int x, int y, Color c)
            {
                this.x = x;
                this.y = y;
                Red = (ushort)(c.R << 8);
                Green = (ushort)(c.G << 8);
                Blue = (ushort)(c.B << 8);
                Alpha = (ushort)(c.A << 8);
            }
        }

        /// <summary>A gradient rectangle given by the indexes of its two vertices.</summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct GRADIENT_RECT
        {
            public uint UpperLeft;
            public uint LowerRight;

            public GRADIENT_RECT(uint upperLeft, uint lowerRight)
            {
                UpperLeft = upperLeft;
                LowerRight = lowerRight;
            }
        }

        #endregion

        #region Functions

        [DllImport("user32.dll")]
        internal static extern bool MoveWindow(IntPtr hWnd, int x, int y, int nWidth, int nHeight, bool bRepaint);

        [DllImport("msimg32.dll")]
        internal static extern bool GradientFill(IntPtr hdc, TRIVERTEX[] pVertex, uint dwNumVertex, GRADIENT_RECT[] pMesh, uint dwNumMesh, uint dwMode);

        /// <summary>Converts hue, luminance and saturation (0..240) to a COLORREF (0x00BBGGRR).</summary>
        [DllImport("shlwapi.dll")]
        internal static extern uint ColorHLSToRGB(ushort wHue, ushort wLuminance, ushort wSaturation);

        /// <summary>
        /// Builds a cursor from the bitmap with the given hot spot. The bitmap is written as a 32-bit
        /// cursor file (transparent pixels masked out) and loaded from the stream, which Windows and
        /// Mono both read.
        /// </summary>
        internal static Cursor CreateCursor(Bitmap bitmap, int xHotSpot, int yHotSpot)
        {
            int w = bitmap.Width, h = bitmap.Height, maskStride = (w + 31) / 32 * 4;
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            // CURSORDIR with one entry, then the BITMAPINFOHEADER (height counts colour and mask)
            writer.Write((ushort)0); writer.Write((ushort)2); writer.Write((ushort)1);
            writer.Write((byte)w); writer.Write((byte)h); writer.Write((ushort)0);
            writer.Write((ushort)xHotSpot); writer.Write((ushort)yHotSpot);
            writer.Write(40 + (w * 4 + maskStride) * h); writer.Write(22);
            writer.Write(40); writer.Write(w); writer.Write(h * 2); writer.Write((ushort)1); writer.Write((ushort)32);
            writer.Write(0); writer.Write(w * h * 4); writer.Write(0L); writer.Write(0L);
            byte[] mask = new byte[maskStride * h];
            // rows run bottom-up
            for (int y = h - 1; y >= 0; y--)
                for (int x = 0; x < w; x++)
                {
                    Color c = bitmap.GetPixel(x, y);
                    writer.Write(c.B); writer.Write(c.G); writer.Write(c.R); writer.Write(c.A);
                    if (c.A == 0)
                        mask[(h - 1 - y) * maskStride + x / 8] |= (byte)(0x80 >> (x % 8));
                }
            writer.Write(mask);
            stream.Position = 0;
            return new Cursor(stream);
        }

        #endregion
    }
}
