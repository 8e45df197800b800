/*
 * These xUnit tests read an example dash template through the Dash helper and check what the
 * library builds from it. They cover component classes, options, assets, ranges, rendered pixels,
 * the bezel file, saved settings and the two host controls. Each test starts from a fresh
 * Template, read either from the shared example XML or from a temporary copy or small XML file
 * that the test deletes. Work that finishes on another thread is observed through events or
 * control state, and Dash.Pump waits on that condition before the asserts run. Pixel checks
 * compare colours with Dash.Near.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using ValviDor.Windows.Forms.LCDDash;
using Xunit;

namespace ValviDorWindowsFormsLCDDash.Tests
{
	// One test per job the template library does for its host.
	public class TemplateJobTests
	{
		[Fact]
		public void ReadTemplate_BuildsEveryComponentClassWithItsOptionsAssetsAndSelector()
		{
			Template t = Dash.Read(bind: false);

			Assert.Equal("Example Dash", t.Name);
			Assert.Equal(new Size(800, 480), t.ScreenSize);
			Assert.Equal("Examples", t.Category);
			// Assert.Equal compares the sequences element by element, so the Components must come
			// back in exactly this order, one entry per class.
			Assert.Equal(new[] { typeof(Display), typeof(Gauge), typeof(DigitalGauge), typeof(BarGauge), typeof(SpecificBarGauge),
				typeof(SpecificDigitalGauge), typeof(LapTimeDisplay), typeof(DisplayComponent), typeof(GraphPlot), typeof(GraphTrace),
				typeof(GraphCanvas), typeof(Plot) }, t.Components.Select(c => c.GetType()));
			Assert.Equal(new[] { "backdrop_dark.png" }, t.StaticImages);

			// Tacho sits at (20,40) with size 240x240, so its centre is (140,160), the pivot point
			// the Draw test relies on.
			Gauge tacho = t.Get<Gauge>("Tacho");
			Assert.Equal(new Point(20, 40), tacho.Location);
			Assert.Equal(new Size(240, 240), tacho.ComponentSize);
			Assert.Equal(1, tacho.GaugeNumber);
			Assert.Equal("ArtworkColor", tacho.RangePropertyName);
			Assert.Equal("dial_8k_white.png", tacho.ArtworkColor);   // Default="White" of the first range
			Assert.Equal("needle_red.png", tacho.PointerColor);
			Assert.True(tacho.Selector.IsCircle);
			Assert.Equal(Color.Cyan, tacho.Selector.MaskColor);
			// Asset looks an asset up by its option name, while the pivot offset is read per
			// option value through OptionList, here the Red entry.
			Asset pointer = tacho.Asset("PointerColor");
			Assert.True(pointer.Pivot);
			Assert.Equal(new Point(4, 0), tacho.OptionList["PointerColor"].AssetList["Red"].PivotCenter);
			Asset reading = tacho.Asset("Reading");
			// One asset can carry several label roles at once: Reading shows the value and the
			// unit but not the channel.
			Assert.True(reading.IsValueLabel && reading.IsUnitLabel && !reading.IsChannelLabel);
			Assert.Equal(StringAlignment.Center, reading.Alignment);

			DigitalGauge speed = t.Get<DigitalGauge>("Speed");
			Assert.Equal("mph;km/h", speed.AllowableUnits);
			Assert.Equal("Navy", speed.BackgroundColor);             // colour option by its name
			Assert.Equal("Yellow", speed.TextColor);
			Assert.Equal("OilTemp", t.Get<SpecificDigitalGauge>("OilTemp").Channel);
			Assert.Equal(BarType.HRect, t.Get<BarGauge>("Fuel").BarType);

			GraphPlot graph = t.Get<GraphPlot>("Graph");
			GraphTrace trace = t.Get<GraphTrace>("Trace");
			// The graph and its trace point at each other. The trace is in the graph's Gauges
			// under its name, its Container is the graph, and the LineColor asset's GaugeName
			// resolves back to the same instance.
			Assert.Same(trace, graph.Gauges["Trace"]);
			Assert.Same(graph, trace.Container);
			Assert.Same(trace, graph.GetGauge(graph.Asset("LineColor").GaugeName));
			Assert.True(graph.Visible);

			Plot plot = t.Get<Plot>("Plot");
			Assert.Equal(new Size(12, 12), plot.CursorSize);
			Assert.Equal("Speed", plot.ChannelX);
			Assert.Equal(10, plot.Rate);
			// GetFile joins a bare image name with the images folder the template was read with.
			Assert.Equal(Path.Combine(Dash.Images, "logo.png"), plot.GetFile("logo.png"));

			// a read on its own thread that fails says so
			AsyncCompletedEventArgs loaded = null;
			// A fresh Template reading a file that does not exist must report the failure through
			// TemplateLoaded, with Error carrying an ArgumentException.
			var missing = new Template();
			missing.TemplateLoaded += (s, e) => loaded = (AsyncCompletedEventArgs)e;
			missing.ReadTemplateAsync(Dash.Images, Path.Combine(Dash.Dir, "none.xml"));
			// If the event never fires, loaded stays null and the type check below fails.
			Dash.Pump(() => loaded != null, 2000);
			Assert.IsType<ArgumentException>(loaded?.Error);
		}

		[Fact]
		public void Draw_RendersTheGaugesAtTheirValues()
		{
			Template t = Dash.Read();
			Gauge tacho = t.Get<Gauge>("Tacho");
			tacho.Channel = "RPM";
			tacho.Value = 4000;                      // half of 0..8000 -> 45 + 135 degrees: needle up
			t.Get<DigitalGauge>("Speed").Channel = "Speed";
			// Selecting the tacho makes the drawing include the cyan selector circle checked
			// below.
			tacho.Selected = true;

			bool completed = false;
			t.TemplateDrawCompleted += (s, e) => completed = true;
			// RenderedImage is read only after TemplateDrawCompleted has set completed.
			t.DrawAsync();
			Dash.Pump(() => completed);
			Assert.True(completed);
			Bitmap b = t.RenderedImage;

			Assert.Equal(new Size(800, 480), b.Size);
			Assert.True(Dash.Near(b.GetPixel(10, 300), 28, 30, 36, 4));   // backdrop
			Assert.True(Dash.Near(b.GetPixel(140, 100), 220, 40, 40));     // red needle above the pivot (140,160)
			Assert.False(Dash.Near(b.GetPixel(98, 202), 220, 40, 40));     // not where value 0 would point
			Assert.True(Dash.Near(b.GetPixel(140, 49), 235, 235, 235));    // white 0..8000 dial ring
			Assert.True(Dash.Near(b.GetPixel(305, 115), 0, 0, 128, 4));    // Speed background "Navy"
			// Counts yellow pixels in the Speed box (x 300..499, y 64..119) with a tolerance of
			// 60, since text is drawn as scattered pixels rather than a filled area.
			int yellow = 0;
			for (int x = 300; x < 500; x++)
				for (int y = 64; y < 120; y++)
					if (Dash.Near(b.GetPixel(x, y), 255, 255, 0, 60)) yellow++;
			Assert.True(yellow > 100);                                      // its "0.0 mph" in Yellow
			// The tacho's top edge is at y 40, so the circle is looked for in rows 37..44 on the
			// centre column x 140.
			Assert.Contains(Enumerable.Range(37, 8), y => Dash.Near(b.GetPixel(140, y), 0, 255, 255, 60));  // cyan selector circle
			// Surface is the tacho's hit area: it contains the centre (140,160) but not (400,80),
			// which lies in the Speed gauge.
			Assert.True(tacho.Surface.IsVisible(140, 160));
			Assert.False(tacho.Surface.IsVisible(400, 80));

			// Fuel's bar (x 300..499, "0,100:0,200") ends 2 pixels per percent from its left edge.
			BarGauge fuel = t.Get<BarGauge>("Fuel");
			// Draw is the synchronous counterpart of DrawAsync, and each pass redraws with the new
			// value.
			foreach (int value in new[] { 45, 62 })
			{
				fuel.Value = value;
				b = t.Draw();
				// The last green pixel on row 190, plus one, gives the bar's end: 300 + 45 * 2 =
				// 390 for value 45, and 424 for 62.
				Assert.Equal(300 + value * 2, 1 + Enumerable.Range(300, 200).Last(x => Dash.Near(b.GetPixel(x, 190), 40, 200, 60, 4)));
			}

			// a gauge with no range options writes its text in white
			string xml = Path.Combine(Path.GetTempPath(), "lcddash-" + Guid.NewGuid().ToString("N") + ".xml");
			// This minimal template has one Gauge with one Label asset and no options at all.
			File.WriteAllText(xml, "<Template Name='T' ScreenSize='100, 40'><Component Class='Gauge' Name='G'>" +
				"<Asset Name='Label' Location='0, 0' Size='100, 40' Text='HHHH' FontHeight='30'/></Component></Template>");
			b = Dash.Read(false, xml).Draw();
			File.Delete(xml);
			// Any white pixel on the middle row, y 20, shows the HHHH text was drawn in white.
			Assert.Contains(Enumerable.Range(0, 100), x => Dash.Near(b.GetPixel(x, 20), 255, 255, 255));
		}

		[Fact]
		public void CreateBezelImage_WritesOnlyTheBackgroundBesideAnUpperCaseTemplate()
		{
			string dir = Path.Combine(Path.GetTempPath(), "lcddash-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			// The upper-case name checks that the bezel keeps the base name and gets a png
			// extension: DASH.XML leads to DASH.png.
			string xml = Path.Combine(dir, "DASH.XML");
			File.Copy(Dash.Xml, xml);

			Template t = Dash.Read(file: xml);
			t.CreateBezelImage();

			// The template file must still be XML afterwards, so the bezel was written beside it,
			// not over it.
			Assert.StartsWith("<?xml", File.ReadAllText(xml));
			using (var bezel = new Bitmap(Path.Combine(dir, "DASH.png")))
			{
				Assert.True(Dash.Near(bezel.GetPixel(305, 115), 28, 30, 36, 4));   // no Speed background
				Assert.True(Dash.Near(bezel.GetPixel(22, 426), 255, 191, 0, 4));   // the logo is a background asset
			}
			Directory.Delete(dir, true);
		}

		[Fact]
		public void SetChannelList_OffersChannelsAndTheChannelPicksTheRange()
		{
			Template t = Dash.Read();
			Gauge tacho = t.Get<Gauge>("Tacho");
			// The channel list offered to the gauge keeps this order.
			Assert.Equal(new[] { "RPM", "EngineSpeed", "Speed" }, tacho.ChannelList.Select(c => c.Name));

			tacho.ArtworkColor = "dial_8k_red.png";
			tacho.Channel = "EngineSpeed";           // 0..10000 is covered by 0..12000 only
			// GaugeRange joins the range property, the unit and the bounds with '|'. The red
			// colour chosen above is kept while the dial switches to the 12k artwork.
			Assert.Equal("ArtworkColor|rpm|0,12000", tacho.GaugeRange);
			Assert.Equal("dial_12k_red.png", tacho.ArtworkColor);
			Assert.Equal(new Range(0, 12000), tacho.Marker);

			// After switching to Speed with its range 0..200, the out-of-range value 20000 reads
			// back as 0.
			tacho.Value = 20000;
			tacho.Channel = "Speed";
			Assert.Equal("ArtworkColor|mph|0,200", tacho.GaugeRange);
			Assert.Equal("dial_200_red.png", tacho.ArtworkColor);
			Assert.Equal(0, tacho.Value);
			// An unknown channel name is ignored, and the previous channel stays.
			tacho.Channel = "Nothing";
			Assert.Equal("Speed", tacho.Channel);

			SpecificBarGauge battery = t.Get<SpecificBarGauge>("Battery");
			// Battery starts at the lower bound of its 8..16 range, so Value is 8.
			Assert.Equal("BarColor|V|8,16", battery.GaugeRange);
			Assert.Equal(8, battery.Value);

			GraphCanvas canvas = t.Get<GraphCanvas>("Canvas");
			canvas.Channel = "RPM";
			Assert.Equal("RPM", canvas.Channel);
			Assert.Equal("LAPT", t.Get<LapTimeDisplay>("Lap").Channel);
		}

		[Fact]
		public void SaveAndLoadConfiguration_RestoresTheUserSettings()
		{
			Template t = Dash.Read();
			Gauge tacho = t.Get<Gauge>("Tacho");
			tacho.Channel = "EngineSpeed";
			tacho.ArtworkColor = "dial_12k_red.png";
			tacho.RMarker = new RangeMarker { Visible = true, Range = new Range(9000, 12000), Color = Color.Orange };
			tacho.Label = "Engine";
			t.Get<DigitalGauge>("Speed").Channel = "GroundSpeed";
			t.Get<DigitalGauge>("Speed").TextColor = "Lime";
			GraphCanvas canvas = t.Get<GraphCanvas>("Canvas");
			canvas.Units = "mph";                    // limits 0..200 of the Speed channel
			canvas.MaxVal = 150;
			canvas.MinVal = 10;
			t.Get<GraphPlot>("Graph").Channel = "RPM";
			t.Get<Plot>("Plot").Rate = 25;

			// The settings round-trip through a memory stream into a second template read from the
			// same XML.
			var stream = new MemoryStream();
			t.SaveConfiguration(stream);
			stream.Position = 0;
			Template u = Dash.Read();
			// This load returns true. The same stream loaded into a template named Other returns
			// false.
			Assert.True(u.LoadConfiguration(stream));

			Gauge tacho2 = u.Get<Gauge>("Tacho");
			Assert.Equal("EngineSpeed", tacho2.Channel);
			Assert.Equal("ArtworkColor|rpm|0,12000", tacho2.GaugeRange);
			Assert.Equal("dial_12k_red.png", tacho2.ArtworkColor);
			Assert.True(tacho2.RMarker.Visible);
			Assert.Equal(new Range(9000, 12000), tacho2.RMarker.Range);
			Assert.Equal(Color.Orange, tacho2.RMarker.Color);
			Assert.Equal("Engine", tacho2.Label);
			Assert.Equal("GroundSpeed", u.Get<DigitalGauge>("Speed").Channel);
			Assert.Equal("Lime", u.Get<DigitalGauge>("Speed").TextColor);
			Assert.Equal("mph", u.Get<GraphCanvas>("Canvas").Units);
			Assert.Equal(150, u.Get<GraphCanvas>("Canvas").MaxVal);
			Assert.Equal(10, u.Get<GraphCanvas>("Canvas").MinVal);
			Assert.Equal("RPM", u.Get<GraphPlot>("Graph").Channel);
			Assert.Equal(25, u.Get<Plot>("Plot").Rate);

			stream.Position = 0;
			Assert.False(new Template { Name = "Other" }.LoadConfiguration(stream));

			// settings that hold a type of their own are refused, not built
			stream = new MemoryStream();
			// Writing a serialized Version ahead of the configuration puts a foreign type at the
			// front of the stream, and LoadConfiguration must throw SerializationException rather
			// than build it.
			new BinaryFormatter().Serialize(stream, new Version(1, 0));
			t.SaveConfiguration(stream);
			stream.Position = 0;
			Assert.Throws<SerializationException>(() => Dash.Read().LoadConfiguration(stream));
		}

		[Fact]
		public void TemplateSelector_ListsEachTemplateOnceAndSelectsIt()
		{
			// Two templates in the folder: each is read and drawn on its own thread.
			string dir = Path.Combine(Path.GetTempPath(), "lcddash-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			File.Copy(Dash.Xml, Path.Combine(dir, "Dash.xml"));
			File.WriteAllText(Path.Combine(dir, "Dash2.xml"), File.ReadAllText(Dash.Xml).Replace("\"Example Dash\"", "\"Example Dash 2\""));
			var selector = new TemplateSelector();
			using (Form form = Dash.Show(selector, new Size(886, 488)))
			{
				ListView list = selector.Controls.OfType<ListView>().Single();
				TextBox count = selector.Controls.OfType<TextBox>().Single();
				// Loading the same folder twice checks that no template is listed twice, so the
				// count stays 2.
				selector.LoadTemplates(Dash.Images, dir);
				Dash.Pump(() => list.Items.Count > 1);
				selector.LoadTemplates(Dash.Images, dir);
				Dash.Pump(() => list.Items.Count > 1);
				// A condition that never holds keeps pumping for the full 500, giving any late
				// duplicate time to arrive before counting.
				Dash.Pump(() => false, 500);

				Assert.Equal(2, list.Items.Count);
				Assert.Equal("2", count.Text);
				// Items are grouped by the template's Category.
				Assert.Equal("Examples", list.Items[0].Group.Name);
				list.Items[0].Selected = true;
				// uxCreate becomes enabled once the selected template is ready, and its
				// RenderedImage is set by then.
				Dash.Pump(() => selector.uxCreate.Enabled, 2000);
				Assert.Equal("Example Dash", selector.SelectedTemplate.Name);
				Assert.NotNull(selector.SelectedTemplate.RenderedImage);
				Assert.True(selector.uxCreate.Enabled);
				// A folder that does not exist fails at once with ArgumentException.
				Assert.Throws<ArgumentException>(() => selector.LoadTemplates(Dash.Images, Path.Combine(Dash.Dir, "none")));
			}
			Directory.Delete(dir, true);
		}

		[Fact]
		public void LCDDesigner_ListsTheComponentsAndSelectsTheClickedOne()
		{
			Template t = Dash.Read();
			// Lap is hidden, and it is missing from the names listed below.
			t.Get<LapTimeDisplay>("Lap").Hidden = true;
			var designer = new LCDDesigner();
			using (Form form = Dash.Show(designer, new Size(1110, 542)))
			{
				designer.EditTemplate(t);
				ComboBox combo = designer.Controls.OfType<ComboBox>().Single();
				PictureBox picture = designer.Controls.OfType<PictureBox>().Single();
				PropertyGrid grid = designer.Controls.OfType<PropertyGrid>().Single();
				Dash.Pump(() => picture.Image != null);

				// Names are listed alphabetically, and the first one, Battery, starts selected
				// both in the grid and on the template.
				Assert.Equal(new[] { "Battery", "Canvas", "Dash", "Fuel", "Graph", "Logo", "OilTemp", "Plot", "Speed", "Tacho", "Trace" },
					combo.Items.Cast<DisplayComponent>().Select(c => c.Name));
				Assert.Same(t.Get<SpecificBarGauge>("Battery"), grid.SelectedObject);
				Assert.True(t.Get<SpecificBarGauge>("Battery").Selected);

				// A 400x480 box zooms the 800x480 picture to 400x240, 120 pixels down: (200,160)
				// is the Speed gauge at (400,80); stretched it would be the Fuel gauge at (400,160).
				picture.Dock = DockStyle.None;
				picture.Size = new Size(400, 480);
				Application.DoEvents();
				SendClick(picture, new Point(200, 160));
				Dash.Pump(() => grid.SelectedObject == t.Get<DigitalGauge>("Speed"), 2000);
				Assert.Same(t.Get<DigitalGauge>("Speed"), combo.SelectedItem);
				Assert.True(t.Get<DigitalGauge>("Speed").Selected);
				Assert.False(t.Get<SpecificBarGauge>("Battery").Selected);

				// Clicking OK copies the description box back to the template.
				designer.Controls.OfType<TextBox>().Single().Text = "Edited";
				designer.uxOK.PerformClick();
				Assert.Equal("Edited", t.Description);
			}
		}

		/// <summary>
		/// Sends a left click straight to the control's protected WndProc through reflection, so no
		/// real mouse input is needed. lParam packs y in the high word and x in the low word, so
		/// (200,160) becomes 160 &lt;&lt; 16 | 200, and wParam 1 marks the left button as held on
		/// the down message.
		/// </summary>
		static void SendClick(Control c, Point pt)
		{
			var wndProc = typeof(Control).GetMethod("WndProc", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			foreach (int msg in new[] { 0x201, 0x202 })                     // WM_LBUTTONDOWN, WM_LBUTTONUP
				wndProc.Invoke(c, new object[] { Message.Create(c.Handle, msg, (IntPtr)(msg == 0x201 ? 1 : 0), (IntPtr)((pt.Y << 16) | pt.X)) });
		}
	}
}
