/*
 * Tests the recent-file menu item, window placement persistence, and the selection frames that
 * move and resize controls on a design surface. The recent-file tests seed and read the per-user
 * registry key directly, so each one starts from a known list and checks what was persisted as
 * well as what the menu shows. The frame tests build the same two-label surface, then drive the
 * frames either through ResizeChild calls or through the real pointer via xdotool.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using ValviDor.Windows.Forms;
using Xunit;

namespace ValviDorWindowsForms.Tests
{
    public class MenuAndFrameTests
    {
        /// <summary>
        /// Subkey under Application.UserAppDataRegistry that holds the list as values File1, File2
        /// and so on, in list order.
        /// </summary>
        const string RecentKey = "Recent File List";

        static void StoreRecent(int count)
        {
            // The false flag lets the delete pass when the key is absent, so StoreRecent(0) leaves
            // an empty key.
            Application.UserAppDataRegistry.DeleteSubKeyTree(RecentKey, false);
            using (RegistryKey key = Application.UserAppDataRegistry.CreateSubKey(RecentKey))
                for (int i = 1; i <= count; i++)
                    key.SetValue("File" + i, "/f/" + i);
        }

        static string[] Stored()
        {
            using (RegistryKey key = Application.UserAppDataRegistry.OpenSubKey(RecentKey))
                return Enumerable.Range(1, key.ValueCount).Select(i => (string)key.GetValue("File" + i)).ToArray();
        }

        static string[] Shown(ToolStripMenuItem menu)
        {
            // The menu is opened and messages are pumped before the items are read; only items
            // whose names start with __Recent count, so Exit and the separator are ignored.
            menu.ShowDropDown();
            Application.DoEvents();
            string[] shown = menu.DropDownItems.Cast<ToolStripItem>().Where(i => i.Name.StartsWith("__Recent")).Select(i => i.Text).ToArray();
            menu.HideDropDown();
            return shown;
        }

        [Fact]
        public void RecentFilesShowInTheFileMenuNewestFirst()
        {
            StoreRecent(0);
            var recent = new RecentFileListMenuItem();
            var file = new ToolStripMenuItem("File");
            file.DropDownItems.AddRange(new ToolStripItem[] { recent, new ToolStripSeparator(), new ToolStripMenuItem("Exit") });
            var menu = new MenuStrip();
            menu.Items.Add(file);
            string clicked = null;
            recent.RecentFileListClick += (s, e) => clicked = e.FileName;
            using (Host.Show(menu))
            {
                recent.AddRecentFile("/data/a.dp");
                recent.AddRecentFile("/data/b.dp");
                // The same path in different case replaces the earlier entry instead of adding
                // one: a, b, A leaves A then b, keeping the newest spelling.
                recent.AddRecentFile("/DATA/A.dp");
                Assert.Equal(new[] { "&1 /DATA/A.dp", "&2 /data/b.dp" }, Shown(file));
                Assert.Equal(new[] { "/DATA/A.dp", "/data/b.dp" }, Stored());
                file.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "&2 /data/b.dp").PerformClick();
                Assert.Equal("/data/b.dp", clicked);

                // Moved to another menu, the list follows it and the old menu still opens.
                var edit = new ToolStripMenuItem("Edit");
                menu.Items.Add(edit);
                // Adding the item to Edit takes it out of File's drop-down; opening File
                // afterwards must still work.
                edit.DropDownItems.Add(recent);
                Shown(file);
                Assert.Equal(2, Shown(edit).Length);
            }
        }

        [Fact]
        public void RecentFileListKeepsStoredOrderAndItsLimit()
        {
            StoreRecent(12);
            var recent = new RecentFileListMenuItem();
            // With 12 entries stored and a limit of 12, adding /f/new puts it first and drops
            // /f/12, leaving /f/new, /f/1 … /f/11.
            recent.MaxListSize = 12;                         // as the designer sets it, after construction
            recent.AddRecentFile("/f/new");
            Assert.Equal(new[] { "/f/new" }.Concat(Enumerable.Range(1, 11).Select(i => "/f/" + i)), Stored());
            recent.MaxListSize = 3;
            // /f/5 is already sixth in the list, so it moves to the front and the list is cut to
            // the new limit of 3: /f/5, /f/new, /f/1.
            recent.AddRecentFile("/f/5");
            Assert.Equal(new[] { "/f/5", "/f/new", "/f/1" }, Stored());
        }

        [Fact]
        public void WindowPlacementIsRestoredOnTheNextStart()
        {
            Registry.CurrentUser.DeleteSubKeyTree("SOFTWARE\\" + Application.CompanyName + "\\" + Application.ProductName, false);
            var bounds = new Rectangle(120, 90, 420, 310);
            using (var form = new Form())
            {
                new PersistWindowPlacement(form, false);
                form.Show();
                // Bounds are set after Show, so the moved position is what the first form holds
                // when it closes.
                form.Bounds = bounds;
                Application.DoEvents();
                form.Close();
            }
            using (var form = new Form())
            {
                new PersistWindowPlacement(form, false);
                form.Show();
                Application.DoEvents();
                // One pixel of slack is allowed on each edge and on the size.
                Assert.InRange(form.Left, bounds.Left - 1, bounds.Left + 1);
                Assert.InRange(form.Top, bounds.Top - 1, bounds.Top + 1);
                Assert.InRange(form.Width, bounds.Width - 1, bounds.Width + 1);
                Assert.InRange(form.Height, bounds.Height - 1, bounds.Height + 1);
                form.Close();
            }
        }

        /// <summary>
        /// Builds a 400×300 panel with label a at (250,20) and label b at (20,120), both 80×40,
        /// each added to a new SelectionFrameManager for that panel.
        /// </summary>
        static (Panel, Label, Label, SelectionFrameManager) Surface()
        {
            var surface = new Panel { Size = new Size(400, 300) };
            var a = new Label { Bounds = new Rectangle(250, 20, 80, 40) };
            var b = new Label { Bounds = new Rectangle(20, 120, 80, 40) };
            surface.Controls.AddRange(new Control[] { a, b });
            var manager = new SelectionFrameManager(surface);
            manager.Add(a, false);
            manager.Add(b, false);
            return (surface, a, b, manager);
        }

        [Fact]
        public void SelectedControlsMoveTogetherAndStayInTheClip()
        {
            var (surface, a, b, manager) = Surface();
            using (Host.Show(surface))
            {
                manager.ClipRectangle = surface.ClientRectangle;
                SelectionFrame fa = manager.CreateSelectionFrame(a, false);
                SelectionFrame fb = manager.CreateSelectionFrame(b, true);
                Assert.Equal(2, manager.SelectionFrameCount);
                // An offset of (30,10) moves both controls: a from (250,20) to (280,30) and b from
                // (20,120) to (50,130).
                fa.ResizeChild(GrabFrame.DragMode.Move, new Size(30, 10), true, false);
                Assert.Equal(new Point(280, 30), manager.GetChildRectangle(a).Location);
                Assert.Equal(new Point(50, 130), manager.GetChildRectangle(b).Location);

                // A step taking one frame past the right edge is refused for the whole selection.
                fa.ResizeChild(GrabFrame.DragMode.Move, new Size(50, 0), true, false);
                Assert.Equal(new Point(280, 30), manager.GetChildRectangle(a).Location);
                Assert.Equal(new Point(50, 130), manager.GetChildRectangle(b).Location);
                fa.ResizeChild(GrabFrame.DragMode.None, Size.Empty, true, true);

                Host.Send(fb, 0x7, 0, 0);                   // WM_SETFOCUS: b's frame is the reference
                manager.Align(SelectionFrameManager.Alignment.Lefts);
                // Aligning dismisses the frames: the count drops to 0 and a sits directly on the
                // panel again.
                Assert.Equal(0, manager.SelectionFrameCount);
                Assert.Same(surface, a.Parent);
                Assert.Equal(a.Left, b.Left);
            }
        }

        // Drives the real pointer (xdotool under xvfb-run), then lets the form handle what follows.
        static void Pointer(string actions)
        {
            // Waits for xdotool to exit before pumping, so all of its injected input is already
            // queued.
            using (var xdotool = System.Diagnostics.Process.Start("xdotool", actions))
                xdotool.WaitForExit();
            // Thirty rounds of DoEvents with a 10 ms sleep give about 300 ms for the form to
            // handle that input.
            for (int i = 0; i < 30; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        [Fact]
        public void PointerClickSelectsInPlaceAndDragMovesByItsDistance()
        {
            var (surface, a, b, manager) = Surface();
            using (Host.Show(surface))
            {
                Point at = a.PointToScreen(new Point(40, 20));
                Pointer($"mousemove {at.X} {at.Y} mousedown 1");
                Pointer("mouseup 1");
                Assert.NotNull(manager[a]);
                // A press and release without movement selects a and leaves it where it was.
                Assert.Equal(new Point(250, 20), manager.GetChildRectangle(a).Location);

                at = b.PointToScreen(new Point(40, 20));
                Pointer($"mousemove {at.X} {at.Y} mousedown 1");
                Pointer($"mousemove {at.X + 10} {at.Y + 5}");
                // The result follows the total distance from the press, (30,20), taking b from
                // (20,120) to (50,140); it is not the sum of per-step moves.
                Pointer($"mousemove {at.X + 30} {at.Y + 20} mouseup 1");
                Assert.Equal(new Point(50, 140), manager.GetChildRectangle(b).Location);
            }
        }

        [Fact]
        public void AspectLockedCornerResizeKeepsTheRatio()
        {
            var surface = new Panel { Size = new Size(600, 400) };
            var picture = new PictureBox { Bounds = new Rectangle(20, 20, 160, 120) };
            surface.Controls.Add(picture);
            var manager = new SelectionFrameManager(surface);
            manager.Add(picture, true);
            using (Host.Show(surface))
            {
                SelectionFrame frame = manager.CreateSelectionFrame(picture, false);
                // The picture is 160×120, a 4:3 ratio; dragging the corner by (10,10) must give a
                // wider box whose height is width×3/4 in integer arithmetic.
                frame.ResizeChild(GrabFrame.DragMode.BottomRight, new Size(10, 10), false, false);
                Rectangle grown = manager.GetChildRectangle(picture);
                Assert.InRange(grown.Width, 161, 180);
                Assert.Equal(grown.Width * 3 / 4, grown.Height);
                // Dragging back by (-10,-10) must make it narrower than the grown width while
                // still keeping the ratio.
                frame.ResizeChild(GrabFrame.DragMode.BottomRight, new Size(-10, -10), false, false);
                Rectangle shrunk = manager.GetChildRectangle(picture);
                Assert.InRange(shrunk.Width, 140, grown.Width - 1);
                Assert.Equal(shrunk.Width * 3 / 4, shrunk.Height);
            }
        }

        class Frame : GrabFrame
        {
            /// <summary>
            /// Exposes the protected aspect-ratio step, so it can be called on a bare rectangle
            /// without any surface.
            /// </summary>
            public Rectangle Grow(Rectangle r, Size offset) { GetNewRectangleKeepAspectRatio(ref r, offset); return r; }
        }

        [Fact]
        public void AspectLockedResizeOfAWideFrameKeepsTheRatio()
        {
            var frame = new Frame { MaintainAspectRatio = true, AspectRatio = 4f / 3 };
            Rectangle grown = Rectangle.Empty;
            // Runs on a background thread that is joined with a 10 s limit, so a call that never
            // returns fails the test instead of hanging the run.
            var worker = new System.Threading.Thread(() => grown = frame.Grow(new Rectangle(0, 0, 1701, 1275), new Size(10, 10))) { IsBackground = true };
            worker.Start();
            Assert.True(worker.Join(10000));
            // 1704×1278 is exactly 4:3 (1704×3/4 = 1278), while the starting 1701×1275 is not
            // (1701×3/4 = 1275.75).
            Assert.Equal(new Size(1704, 1278), grown.Size);
        }

        [Fact]
        public void CornerResizePastTheClipFillsIt()
        {
            var (surface, a, b, manager) = Surface();
            using (Host.Show(surface))
            {
                manager.ClipRectangle = surface.ClientRectangle;
                SelectionFrame frame = manager.CreateSelectionFrame(b, false);
                // Dragging the bottom-left corner 500 pixels left overshoots the clip; the
                // expected rectangle spans x 7 to 393, seven pixels inside both edges of the
                // 400-wide clip, with top and height unchanged.
                frame.ResizeChild(GrabFrame.DragMode.BottomLeft, new Size(-500, 0), true, false);
                Assert.Equal(new Rectangle(7, 120, 386, 40), manager.GetChildRectangle(b));
                frame.ResizeChild(GrabFrame.DragMode.None, Size.Empty, true, true);

                frame = manager.CreateSelectionFrame(a, false);
                frame.ResizeChild(GrabFrame.DragMode.BottomRight, new Size(0, 400), true, false);
                // In the same way, a 400-pixel drag down spans y 7 to 293 on the 300-high clip,
                // keeping a's left edge and width.
                Assert.Equal(new Rectangle(250, 7, 80, 286), manager.GetChildRectangle(a));
            }
        }
    }
}
