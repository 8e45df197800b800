/*
 * Checks Windows Forms controls by showing them through Host, taking bitmaps with Host.Snap and
 * sampling or counting pixel colours. Host.Click, Key and Mouse send input to the controls under
 * test. Other tests check property-change repaints, colour naming and conversion, distinct colour
 * arrays and the size helpers. The overlay tests share one setup, Overlay, and measure drawing
 * with White.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ValviDor.Drawing;
using ValviDor.Windows.Forms;
using Xunit;

namespace ValviDorWindowsForms.Tests
{
    public class DisplayTests
    {
        /// <summary>
        /// Needs green to beat both red and blue by more than 20, so pale or blended pixels do not
        /// count.
        /// </summary>
        static bool Greenish(Color c) { return c.G > c.R + 20 && c.G > c.B + 20; }

        [Fact]
        public void ProgressColumnDrawsBarsToThePercentage()
        {
            var grid = new DataGridView { Size = new Size(400, 200), AllowUserToAddRows = false, RowHeadersVisible = false };
            grid.Columns.Add(new DataGridViewProgressBarColumn { Width = 200 });
            // The values run 0, 50, 100 and 250. The last is above 100 and is still expected to
            // draw a full bar.
            foreach (ushort value in new ushort[] { 0, 50, 100, 250 })
                grid.Rows.Add((object)value);
            using (Host.Show(grid))
            {
                // Without clearing, the selected cell's highlight would change the colours
                // sampled.
                grid.ClearSelection();
                using (var bmp = Host.Snap(grid))
                {
                    // Samples a pixel at the given fraction of the cell width, less two pixels,
                    // three pixels above the cell's bottom. With width 200 and 0.95 that is Left +
                    // 188.
                    Func<int, double, bool> filledAt = (row, fraction) =>
                    {
                        Rectangle cell = grid.GetCellDisplayRectangle(0, row, false);
                        return Greenish(bmp.GetPixel(cell.Left + (int)((cell.Width - 2) * fraction), cell.Bottom - 3));
                    };
                    // Row 0 (0%) has no fill even at 5%. Row 1 (50%) is filled at 5% but not at
                    // 95%.
                    Assert.False(filledAt(0, 0.05));
                    Assert.True(filledAt(1, 0.05));
                    Assert.False(filledAt(1, 0.95));
                    Assert.True(filledAt(2, 0.95));
                    Assert.True(filledAt(3, 0.95));
                }
            }
        }

        // The example's kind of monitored object: public fields, one hidden, values formatted by the object.
        class Engine : IMonitorObject
        {
            public string Speed = "88";
            public Color Lamp = Color.Red;
            public ProgressBar Fuel = new ProgressBar { Minimum = 50, Maximum = 100, Value = 50 };
            public string Secret = "x";
            public bool Valid { get; set; }
            /// <summary>
            /// Only Speed is reformatted, which gives "88 km/h" in the field cache.
            /// </summary>
            public void FormatString(string name, uint flags, ref object value)
            {
                if (name == "Speed")
                    value = value + " km/h";
            }
            /// <summary>
            /// Hiding Secret leaves Fuel, Lamp and Speed in the cache. The Valid property is not
            /// listed either.
            /// </summary>
            public bool IsHidden(string name) { return name == "Secret"; }
        }

        [Fact]
        public void DataMonitorListsFieldsAndKeepsItsSize()
        {
            var monitor = new DataMonitor { Text = "Engine", Size = new Size(330, 200) };
            var sizes = new List<DataMonitorSize>();
            // Records which size the size button asks for on each click.
            monitor.SizeButtonClick += (s, e) => sizes.Add(e.Size);
            using (Host.Show(monitor))
            {
                var engine = new Engine();
                monitor.DataObject = engine;
                // Resizing after DataObject is set must keep the size given, checked after pending
                // messages are processed.
                monitor.Size = new Size(340, 210);
                Application.DoEvents();
                Assert.Equal(new Size(340, 210), monitor.Size);
                Dictionary<string, object> fields = monitor.CopyFieldCache();
                Assert.Equal(new[] { "Fuel", "Lamp", "Speed" }, fields.Keys.OrderBy(k => k));
                Assert.Equal("88 km/h", fields["Speed"]);

                // Fuel stands at its Minimum: no bar; at its Maximum: a full one.
                Func<int> green = () => { using (var bmp = Host.Snap(monitor)) return Host.Count(bmp, new Rectangle(Point.Empty, monitor.Size), c => c.G > 200 && c.R < 100 && c.B < 100); };
                // The green count covers the whole control. At Minimum 50 the fuel bar draws
                // nothing.
                Assert.Equal(0, green());
                engine.Fuel.Value = 100;
                // Assigning the same object again makes the monitor redraw with the new Fuel
                // value.
                monitor.DataObject = engine;
                Assert.True(green() > 100);

                // Two clicks at the same spot near the bottom-right corner give Maximize and then
                // Normal.
                Host.Click(monitor, new Point(monitor.ClientSize.Width - 24, monitor.ClientSize.Height - 8));
                Host.Click(monitor, new Point(monitor.ClientSize.Width - 24, monitor.ClientSize.Height - 8));
                Assert.Equal("Maximize Normal", string.Join(" ", sizes));
            }
        }

        class Gauges : IMonitorObject
        {
            public string A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P;
            public bool Valid { get; set; }
            public void FormatString(string name, uint flags, ref object value) { }
            public bool IsHidden(string name) { return false; }
        }

        // Sixteen fields in a data area 7 pixels high: every row is under a pixel high.
        [Fact]
        public void DataMonitorClickWithMoreFieldsThanPixels()
        {
            var monitor = new DataMonitor { Size = new Size(200, 10) };
            using (Host.Show(monitor))
            {
                monitor.DataObject = new Gauges();
                Application.DoEvents();
                // Every row is under a pixel high, so the click must leave nothing selected (index
                // -1) rather than pick a row.
                Host.Click(monitor, new Point(50, 5));
                Assert.Equal(-1, monitor.SelectedIndex);
            }
        }

        // An overlay item type of the caller's own.
        class Label : VideoOverlay.IOverlayTextItem
        {
            public VideoOverlay.Coordinate Coordinate { get; set; }
            public string Text { get; set; }
            public bool Contains(VideoOverlay.Coordinate c)
            {
                // A label covers its own row, from its column for as many columns as its text has
                // characters.
                return c.Row == Coordinate.Row && c.Column >= Coordinate.Column && c.Column < Coordinate.Column + Text.Length;
            }
        }

        static VideoOverlay Overlay()
        {
            var overlay = new VideoOverlay { Size = new Size(300, 300) };
            // Mixes the library's OverlayTextItem with the caller's own Label type, and both must
            // be drawn.
            overlay.OverlayText = new List<VideoOverlay.IOverlayTextItem>
            {
                new VideoOverlay.OverlayTextItem(1, 1, "RPM"),
                new Label { Coordinate = new VideoOverlay.Coordinate(5, 2), Text = "LAP" },
            };
            return overlay;
        }

        /// <summary>
        /// Counts near-white pixels over a strip that is one cell high and the given number of
        /// cells wide, starting at row and column.
        /// </summary>
        static int White(VideoOverlay overlay, int row, int col, int cells)
        {
            Size cell = overlay.Grid.Cell;
            Point at = overlay.Grid.PointFromCoordinate(new VideoOverlay.Coordinate((ushort)row, (ushort)col));
            using (var bmp = Host.Snap(overlay))
                return Host.Count(bmp, new Rectangle(at, new Size(cell.Width * cells, cell.Height)), c => c.R > 240 && c.G > 240 && c.B > 240);
        }

        [Fact]
        public void VideoOverlayDrawsTextItemsOnTheGrid()
        {
            var overlay = Overlay();
            using (Host.Show(overlay))
            {
                Assert.True(White(overlay, 1, 1, 3) > 20);
                Assert.True(White(overlay, 5, 2, 3) > 20);
                // Row 3 holds no text, so nothing white is drawn there.
                Assert.Equal(0, White(overlay, 3, 1, 3));

                // The caret follows the keys; a smaller grid pulls it back inside.
                for (int i = 0; i < 9; i++)
                {
                    // Nine Down and Right presses move the caret to row 9. Setting Rows to 6 then
                    // pulls it back to row 5, the last row, and LAP there is still drawn.
                    Host.Key(overlay, Keys.Down);
                    Host.Key(overlay, Keys.Right);
                }
                Assert.Equal(9, overlay.Caret.Row);
                overlay.Grid.Rows = 6;
                Assert.Equal(5, overlay.Caret.Row);
                Assert.True(White(overlay, 5, 2, 3) > 20);

                // A new GridSettings keeps the Alpha and DeciBars it was given, and Rows falls
                // back to 10.
                overlay.Grid = new VideoOverlay.GridSettings { Alpha = 90, DeciBars = false };
                Assert.Equal(90, overlay.Grid.Alpha);
                Assert.False(overlay.Grid.DeciBars);
                Assert.Equal(10, overlay.Grid.Rows);
            }
        }

        [Fact]
        public void VideoOverlayBoxSelectsInEveryDirection()
        {
            var overlay = Overlay();
            using (Host.Show(overlay))
            {
                // Drag from below-right of "RPM" up to above-left of it.
                Point from = overlay.Grid.PointFromCoordinate(new VideoOverlay.Coordinate(3, 6));
                // The drag runs up and to the left, from cell (3, 6) to just inside cell (0, 0).
                Point to = overlay.Grid.PointFromCoordinate(new VideoOverlay.Coordinate(0, 0)) + new Size(2, 2);
                // 0x201, 0x200 and 0x202 are the Win32 left-button-down, mouse-move and
                // left-button-up messages. The test expects the SizeAll cursor after the release.
                Host.Mouse(overlay, 0x201, from, true);
                Host.Mouse(overlay, 0x200, to, true);
                Host.Mouse(overlay, 0x202, to, false);
                Assert.Equal(Cursors.SizeAll, overlay.Cursor);
            }
        }

        [Fact]
        public void BorderPictureBoxRepaintsWhenChanged()
        {
            var box = new BorderPictureBox { Size = new Size(80, 60), BackColor = Color.Black };
            int invalidated = 0;
            box.Invalidated += (s, e) => invalidated++;
            using (Host.Show(box))
            {
                // Resets the counter after Show's own repaints, so each property set must
                // invalidate exactly once.
                invalidated = 0;
                box.BorderColor = Color.Red;
                box.ShowBorder = true;
                Assert.Equal(2, invalidated);
                using (var bmp = Host.Snap(box))
                    Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(1, 30).ToArgb());
            }
        }

        [Fact]
        public void GradientFillSpansTheRectangle()
        {
            using (var bmp = new Bitmap(100, 50))
            {
                using (var g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.White);
                    Assert.True(GradientFill.Fill(g, new Rectangle(0, 0, 100, 20), Color.Red, Color.Blue, GradientFill.FillDirection.LeftToRight));
                    Assert.True(GradientFill.Fill(g, new Rectangle(10, 30, 10, 20), Color.Black, Color.Lime, GradientFill.FillDirection.TopToBottom));
                    // Drawing again after both fills shows that Fill leaves the Graphics usable.
                    g.FillRectangle(Brushes.Gray, 0, 20, 1, 1);          // the Graphics is usable again
                }
                Color left = bmp.GetPixel(0, 10), mid = bmp.GetPixel(50, 10), right = bmp.GetPixel(99, 10);
                // Left to right goes from red to blue. At x = 50 red is about half strength,
                // between 110 and 145.
                Assert.True(left.R > 240 && left.B < 15 && right.B > 240 && right.R < 15);
                Assert.InRange(mid.R, 110, 145);
                // The second fill goes from black at its top row to lime at its bottom row. The
                // pixel at (25, 40) lies outside it and stays white.
                Assert.True(bmp.GetPixel(15, 30).G < 30 && bmp.GetPixel(15, 49).G > 200);
                Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(25, 40).ToArgb());
            }
        }

        [Fact]
        public void DistinctColorsAreDistinctAndBounded()
        {
            // Zero colours gives an empty array and 96 gives 96 distinct colours. 97 throws, so 96
            // is the most allowed.
            Assert.Empty(Colors.CreateDistinctColorArray(0));
            Color[] colors = Colors.CreateDistinctColorArray(96);
            Assert.Equal(96, colors.Select(c => c.ToArgb()).Distinct().Count());
            Assert.Equal(Color.FromArgb(255, 85, 85).ToArgb(), colors[0].ToArgb());
            Assert.Equal(Color.FromArgb(255, 170, 85).ToArgb(), colors[1].ToArgb());
            Assert.Throws<ArgumentOutOfRangeException>(() => Colors.CreateDistinctColorArray(97));
        }

        [Fact]
        public void AmberIsNamedBothWays()
        {
            Assert.Equal("Amber", ColorEx.Name(ColorEx.Amber));
            // A colour without a name is shown as 0x followed by its ARGB value in hex.
            Assert.Equal("0xFF010203", ColorEx.Name(Color.FromArgb(1, 2, 3)));
            Assert.Equal(ColorEx.Amber, new ColorConverterEx().ConvertFrom("Amber"));
            Assert.Equal(Color.Red, ColorEx.FromName("Red"));

            // Designer text is in invariant form, whatever the machine's list separator.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // de-DE uses ';' as its list separator, yet the invariant call must still parse
                // the comma form.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal(Color.FromArgb(255, 128, 0), new ColorConverterEx().ConvertFromInvariantString("255, 128, 0"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void HelperSizesFitTheContent()
        {
            var grid = new DataGridView { RowHeadersWidth = 40, ColumnHeadersHeight = 25, AllowUserToAddRows = false };
            grid.Columns.Add("a", "A");
            grid.Columns.Add("b", "B");
            grid.Columns[0].Width = 50;
            grid.Columns[1].Width = 70;
            grid.Rows.Add(2);
            var tree = new TreeView { Top = 200 };
            tree.Nodes.Add("root").Nodes.Add("a rather longer child node");
            tree.ExpandAll();
            using (Host.Show(grid, tree))
            {
                // The width is the row header plus both columns: 40 + 50 + 70 = 160. The height is
                // the column header plus two rows.
                Assert.Equal(new Size(160, 25 + grid.Rows[0].Height * 2), Helper.DataGridViewIdealSize(grid));
                // The width must reach the right edge of the longest node, plus room for a
                // vertical scroll bar.
                Assert.True(Helper.TreeViewIdealWidth(tree) >= tree.Nodes[0].Nodes[0].Bounds.Right + SystemInformation.VerticalScrollBarWidth);
            }
        }
    }
}
