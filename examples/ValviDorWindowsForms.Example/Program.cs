/*
 * Builds one form that shows the library's Windows Forms controls. It holds a File menu with a
 * recent-file list, a range-checked number box, a searchable list and a grid of progress bars. It
 * also has a DataMonitor over EngineData, a gradient panel with a colour palette, a character-grid
 * video overlay, and a surface whose controls carry selection frames. Recent-file clicks and frame
 * resizes both write to the single status label. The camera's selection frame is created only once
 * the form is shown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ValviDor.Windows.Forms;

namespace ValviDorWindowsForms.Example
{
    // The object the DataMonitor shows: its public fields, formatted by the object itself.
    class EngineData : IMonitorObject
    {
        /// <summary>
        /// The DataMonitor lists these public fields. FormatString adds units to the two strings,
        /// and the other fields give the monitor a colour, a progress bar and coloured text to
        /// show.
        /// </summary>
        public string Speed = "88";
        public string Oil = "4.2";
        public Color Warning = Color.Orange;
        public ProgressBar Fuel = new ProgressBar { Minimum = 0, Maximum = 60, Value = 42 };
        public ColorText Gear = new ColorText("3", Color.White, Color.DarkBlue, null, TextFormatFlags.HorizontalCenter);

        public bool Valid { get; set; } = true;

        /// <summary>
        /// value arrives holding the field's value and is replaced with text carrying units, so
        /// "88" becomes "88 km/h". Other fields are left as they are.
        /// </summary>
        public void FormatString(string name, uint flags, ref object value)
        {
            if (name == "Speed")
                value = value + " km/h";
            else if (name == "Oil")
                value = value + " bar";
        }

        /// <summary>
        /// No field is hidden.
        /// </summary>
        public bool IsHidden(string name) { return false; }
    }

    class MainForm : Form
    {
        public MainForm()
        {
            Text = "ValviDor controls";
            ClientSize = new Size(980, 600);
            new PersistWindowPlacement(this, false);

            // File menu with the recent file list
            var recent = new RecentFileListMenuItem();
            var open = new ToolStripMenuItem("&Open...", null, (s, e) =>
            {
                using (var dialog = new OpenFileDialog())
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        recent.AddRecentFile(dialog.FileName);
            });
            var file = new ToolStripMenuItem("&File");
            file.DropDownItems.AddRange(new ToolStripItem[] { open, new ToolStripSeparator(), recent, new ToolStripSeparator(),
                new ToolStripMenuItem("E&xit", null, (s, e) => Close()) });
            var status = new ToolStripStatusLabel("Ready");
            // Clicking a recent entry only reports its name in the status bar.
            recent.RecentFileListClick += (s, e) => status.Text = "Open " + e.FileName;
            var menu = new MenuStrip();
            menu.Items.Add(file);
            var statusStrip = new StatusStrip();
            statusStrip.Items.Add(status);

            // Number entry checked on leaving the box; one error provider for the form
            var errors = new ErrorProviderEx();
            var number = new NumericTextBox { Bounds = new Rectangle(110, 40, 120, 20), NumberType = NumericTextBoxType.Double, MinValue = 0, MaxValue = 1000, Text = "12.5" };
            // Range errors for 0 to 1000 are shown through this form-wide provider.
            number.errProvider = errors;
            var search = new ComboBoxSearch { Bounds = new Rectangle(110, 70, 120, 20), DropDownStyle = ComboBoxStyle.DropDownList };
            search.Items.AddRange(new object[] { "Alpine", "Brands Hatch", "Bathurst", "Monza", "Silverstone", "Spa" });
            // Starts on "Alpine" so the list has a selection.
            search.SelectedIndex = 0;

            // Progress bars in a grid
            var grid = new DataGridView { Bounds = new Rectangle(10, 110, 300, 130), AllowUserToAddRows = false, RowHeadersVisible = false };
            grid.Columns.Add("name", "Download");
            grid.Columns.Add(new DataGridViewProgressBarColumn { HeaderText = "Progress", Width = 150, ShowComplete = true });
            // Progress cells are given ushort values of 25, 60 and 100.
            grid.Rows.Add("engine.def", (ushort)25);
            grid.Rows.Add("gateway.def", (ushort)60);
            grid.Rows.Add("laps.log", (ushort)100);

            // Monitored object
            var monitor = new DataMonitor { Bounds = new Rectangle(330, 40, 300, 200), Text = "Engine", GridLines = true };
            monitor.DataObject = new EngineData();

            // Gradient-filled panel with the distinct colour palette along its foot
            var gradient = new Panel { Bounds = new Rectangle(650, 40, 310, 200) };
            gradient.Paint += (s, e) =>
            {
                // The gradient fills the top 160 pixels, and the palette row sits below it at y =
                // 165, 35 pixels high.
                GradientFill.Fill(e.Graphics, new Rectangle(0, 0, gradient.Width, 160), Color.Navy, Color.LightSkyBlue, GradientFill.FillDirection.TopToBottom);
                Color[] palette = Colors.CreateDistinctColorArray(12);
                // With the 310-pixel panel and 12 colours, each swatch is 310/12 = 25 wide at x =
                // i*310/12, so the last swatch starts at 284.
                for (int i = 0; i < palette.Length; i++)
                    using (var brush = new SolidBrush(palette[i]))
                        e.Graphics.FillRectangle(brush, i * gradient.Width / palette.Length, 165, gradient.Width / palette.Length, 35);
            };

            // Character grid over the video with text items
            var overlay = new VideoOverlay { Bounds = new Rectangle(10, 260, 320, 300), BackColor = Color.DimGray };
            overlay.Grid.Columns = 16;
            overlay.Grid.Rows = 12;
            overlay.Grid.Size = new Size(288, 264);
            overlay.OverlayText = new List<VideoOverlay.IOverlayTextItem>
            {
                new VideoOverlay.OverlayTextItem(1, 1, "SPEED"),
                new VideoOverlay.OverlayTextItem(1, 10, "RPM"),
                new VideoOverlay.OverlayTextItem(10, 2, "LAP 3"),
            };

            // Controls selected, moved and resized inside a surface
            var surface = new Panel { Bounds = new Rectangle(350, 260, 610, 300), BorderStyle = BorderStyle.FixedSingle, BackColor = Color.White };
            var camera = new BorderPictureBox { Bounds = new Rectangle(40, 40, 160, 120), BackColor = Color.SteelBlue, ShowBorder = true, ShowLabel = true, Label = "Camera 1" };
            var caption = new Label { Bounds = new Rectangle(300, 60, 140, 40), Text = "Drag to move", BackColor = Color.Khaki };
            surface.Controls.AddRange(new Control[] { camera, caption });
            var frames = new SelectionFrameManager(surface);
            frames.Add(camera, true);
            frames.Add(caption, false);
            // Resizing a frame reports the child's new bounds in the status bar.
            frames.FrameResized += (s, e) => status.Text = "Frame " + e.Child.Bounds;

            Controls.AddRange(new Control[] {
                new Label { Text = "Number:", Bounds = new Rectangle(10, 42, 90, 20) }, number,
                new Label { Text = "Track:", Bounds = new Rectangle(10, 72, 90, 20) }, search,
                grid, monitor, gradient, overlay, surface, statusStrip, menu });
            // Marks the strip as the form's main menu for keyboard handling.
            MainMenuStrip = menu;

            // Deferred to Shown so the surface's client rectangle is final before it becomes the
            // frames' clip area and the camera's frame is created.
            Shown += (s, e) =>
            {
                frames.ClipRectangle = surface.ClientRectangle;
                frames.CreateSelectionFrame(camera, false);
            };
        }
    }

    static class Program
    {
        /// <summary>
        /// Windows Forms dialogs such as OpenFileDialog need a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Called before any control is created so that controls use visual styles.
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
