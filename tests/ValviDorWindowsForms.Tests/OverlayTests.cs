/*
 * Drives a VideoOverlay through mouse messages and checks what it selects and paints. Each test
 * builds the same three-item overlay, aims at cells by grid coordinate, and judges highlighting by
 * counting bluish pixels in a snapshot, so the checks follow the painted result. Other tests
 * replace the text list, shrink the grid under a selection, and filter properties through the
 * designer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using ValviDor.Windows.Forms;
using ValviDor.Windows.Forms.Design;
using Xunit;

namespace ValviDorWindowsForms.Tests
{
    public class OverlayTests
    {
        // Grid at (10,10), 20x20 cells: "SPD" on row 0, "RPM" on row 1, "LAP" on row 5.
        static VideoOverlay Overlay()
        {
            var overlay = new VideoOverlay { Size = new Size(300, 300) };
            overlay.OverlayText = new List<VideoOverlay.IOverlayTextItem>
            {
                new VideoOverlay.OverlayTextItem(0, 4, "SPD"),
                new VideoOverlay.OverlayTextItem(1, 1, "RPM"),
                new VideoOverlay.OverlayTextItem(5, 2, "LAP"),
            };
            return overlay;
        }

        static Point Cell(VideoOverlay overlay, int row, int col)
        {
            // Adding 5 pixels to the cell's top-left point makes the message land inside the 20×20
            // cell rather than on its border.
            return overlay.Grid.PointFromCoordinate(new VideoOverlay.Coordinate((ushort)row, (ushort)col)) + new Size(5, 5);
        }

        static void Drag(VideoOverlay overlay, Point from, Point to)
        {
            // A press, one move with the button flag still set (0x200 is WM_MOUSEMOVE), then a
            // release at the end point, so each drag is a single step.
            Host.Mouse(overlay, 0x201, from, true);
            Host.Mouse(overlay, 0x200, to, true);
            Host.Mouse(overlay, 0x202, to, false);
        }

        static int Highlighted(VideoOverlay overlay, int row, int col)
        {
            Point at = overlay.Grid.PointFromCoordinate(new VideoOverlay.Coordinate((ushort)row, (ushort)col));
            using (var bmp = Host.Snap(overlay))
                return Host.Count(bmp, new Rectangle(at + new Size(2, 2), new Size(3, 3)), c => c.B > c.R + 40);
        }

        [Fact]
        public void VideoOverlaySelectsOnlyInsideTheGrid()
        {
            var overlay = Overlay();
            using (Host.Show(overlay))
            {
                // y 4 lies above the grid's top at 10, while x falls within SPD's columns 4 to 6,
                // so only the vertical check can reject this click.
                Host.Click(overlay, new Point(Cell(overlay, 0, 5).X, 4));      // above the grid, level with "SPD"
                Assert.Null(overlay.SelectedItem);
                Host.Click(overlay, Cell(overlay, 0, 5));
                Assert.Equal("SPD", overlay.SelectedItem.Text);
            }
        }

        [Fact]
        public void VideoOverlayDrawsANewBoxAfterPressingOutsideTheGroup()
        {
            var overlay = Overlay();
            using (Host.Show(overlay))
            {
                Drag(overlay, Cell(overlay, 2, 8), Cell(overlay, 0, 0));        // groups "RPM"
                Assert.Equal(Cursors.SizeAll, overlay.Cursor);
                // Pressing at row 7, column 7 lies outside the first group, so this drag starts a
                // new box over rows 4–7 and columns 0–7, which takes in LAP at (5,2).
                Drag(overlay, Cell(overlay, 7, 7), Cell(overlay, 4, 0));        // a new box round "LAP"
                Assert.Equal(Cursors.SizeAll, overlay.Cursor);
                Assert.True(Highlighted(overlay, 5, 2) > 0);
                Assert.Equal(0, Highlighted(overlay, 1, 1));
            }
        }

        [Fact]
        public void VideoOverlayNewListDropsTheOldSelectionAndGroup()
        {
            var overlay = Overlay();
            using (Host.Show(overlay))
            {
                Host.Click(overlay, Cell(overlay, 5, 3));
                Assert.Equal("LAP", overlay.SelectedItem.Text);
                // Replacing the list clears the selection even though no new item sits where LAP
                // was.
                overlay.OverlayText = new List<VideoOverlay.IOverlayTextItem> { new VideoOverlay.OverlayTextItem(8, 1, "GEAR") };
                Assert.Null(overlay.SelectedItem);

                Drag(overlay, Cell(overlay, 9, 6), Cell(overlay, 7, 0));        // groups "GEAR"
                overlay.OverlayText = new List<VideoOverlay.IOverlayTextItem> { new VideoOverlay.OverlayTextItem(2, 2, "FUEL") };
                // The old group's cell at (8,1) is no longer painted as selected.
                Assert.Equal(0, Highlighted(overlay, 8, 1));
                Drag(overlay, Cell(overlay, 3, 7), Cell(overlay, 1, 0));        // and a box still selects
                Assert.True(Highlighted(overlay, 2, 2) > 0);
            }
        }

        [Fact]
        public void VideoOverlayKeepsSelectionPaintableWhenTheGridShrinks()
        {
            var overlay = Overlay();
            var errors = new List<Exception>();
            ThreadExceptionEventHandler caught = (s, e) => errors.Add(e.Exception);
            // Paint errors inside the message loop go to Application.ThreadException instead of
            // reaching the test, so they are collected here; the handler comes off in finally
            // because the event is static.
            Application.ThreadException += caught;
            try
            {
                using (Host.Show(overlay))
                {
                    Host.Click(overlay, Cell(overlay, 5, 3));
                    Assert.Equal("LAP", overlay.SelectedItem.Text);
                    // LAP is on row 5, which no longer exists once the grid has 4 rows; the
                    // snapshot forces a paint with that selection still in place.
                    overlay.Grid.Rows = 4;
                    using (Host.Snap(overlay)) { }
                    Application.DoEvents();
                    Assert.Empty(errors);
                    // The caret is pulled back to row 3, the last of rows 0 to 3.
                    Assert.Equal(3, overlay.Caret.Row);
                }
            }
            finally
            {
                Application.ThreadException -= caught;
            }
        }

        [Fact]
        public void VideoOverlayDesignerKeepsAllowEditOffAndHidesFontWorking()
        {
            var overlay = new VideoOverlay();
            PropertyDescriptor allowEdit = TypeDescriptor.GetProperties(overlay)["AllowEdit"];
            // Nothing is serialized while AllowEdit is untouched, but an explicit false is, so the
            // designer writes it out.
            Assert.False(allowEdit.ShouldSerializeValue(overlay));
            overlay.AllowEdit = false;
            Assert.True(allowEdit.ShouldSerializeValue(overlay));

            var properties = new Hashtable();
            foreach (PropertyDescriptor p in TypeDescriptor.GetProperties(overlay))
                properties[p.Name] = p;
            new Designer().Filter(properties);
            var foreColor = (PropertyDescriptor)properties["ForeColor"];
            // After filtering, ForeColor is hidden from the grid, yet its descriptor still reads
            // and writes the control's value.
            Assert.False(foreColor.IsBrowsable);
            foreColor.SetValue(overlay, Color.Red);
            Assert.Equal(Color.Red, overlay.ForeColor);
            Assert.Equal(Color.Red, foreColor.GetValue(overlay));
            Assert.Equal(overlay.Font, ((PropertyDescriptor)properties["Font"]).GetValue(overlay));
        }

        class Designer : VideoOverlayDesigner
        {
            /// <summary>
            /// Exposes the protected PreFilterProperties, so the test can run it on a plain table
            /// of descriptors.
            /// </summary>
            public void Filter(IDictionary properties) { PreFilterProperties(properties); }
        }
    }
}
