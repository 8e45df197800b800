/*
 * Puts controls on a shown 640×420 form, then drives them by calling Control.WndProc directly with
 * hand-built messages, so typed characters, keys and clicks reach the control without the system
 * input queue. Snap and Count turn what the control paints into a bitmap and a pixel tally that
 * tests can assert on.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace ValviDorWindowsForms.Tests
{
    // Hosts controls in a shown Form and feeds them window messages as the user's keys and mouse would.
    static class Host
    {
        /// <summary>
        /// Looked up once; WndProc is protected, so reflection is the only way to call it from
        /// outside the control.
        /// </summary>
        static readonly MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);

        public static Form Show(params Control[] controls)
        {
            var form = new Form { ClientSize = new Size(640, 420) };
            form.Controls.AddRange(controls);
            form.Show();
            Application.DoEvents();
            return form;
        }

        public static void Send(Control c, int msg, int wParam, int lParam)
        {
            // Reading Handle creates the window if it has none yet, and the message goes straight
            // to this control rather than through the form.
            wndProc.Invoke(c, new object[] { Message.Create(c.Handle, msg, (IntPtr)wParam, (IntPtr)lParam) });
        }

        public static void Type(Control c, string text)
        {
            foreach (char ch in text)
                Send(c, 0x102, ch, 0);                                  // WM_CHAR
        }

        public static void Key(Control c, Keys key)
        {
            Send(c, 0x100, (int)key, 0);                                // WM_KEYDOWN
        }

        public static void Mouse(Control c, int msg, Point pt, bool leftDown)
        {
            // lParam packs the point as Windows does, with Y in the high word and X in the low
            // word, so (30, 12) becomes 0x000C001E; wParam 1 is the left-button flag.
            Send(c, msg, leftDown ? 1 : 0, (pt.Y << 16) | (pt.X & 0xffff));
        }

        public static void Click(Control c, Point pt)
        {
            Mouse(c, 0x201, pt, true);                                  // WM_LBUTTONDOWN
            Mouse(c, 0x202, pt, false);                                 // WM_LBUTTONUP
        }

        public static Bitmap Snap(Control c)
        {
            var bmp = new Bitmap(c.Width, c.Height);
            c.DrawToBitmap(bmp, new Rectangle(Point.Empty, c.Size));
            return bmp;
        }

        public static int Count(Bitmap bmp, Rectangle area, Func<Color, bool> match)
        {
            int n = 0;
            for (int y = area.Top; y < area.Bottom; y++)
                for (int x = area.Left; x < area.Right; x++)
                    if (match(bmp.GetPixel(x, y)))
                        n++;
            return n;
        }
    }
}
