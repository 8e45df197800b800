/*
 * Builds a dash from Template/Dash.xml and runs it through the library's drawing, settings and
 * designer windows. Load reads the template, with images from Template/Images, and attaches a
 * fixed channel list. Main then looks components up by name through Find, sets their channels,
 * values and range markers, prints each one and writes out/Dash.png. It saves the settings to
 * out/Dash.settings, applies them to a freshly loaded template and prints what that template
 * holds. Finally a selector window opens and, once shown, opens the designer on the reloaded
 * template. An optional seconds argument closes both windows on timers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using ValviDor.Windows.Forms.LCDDash;

namespace ValviDorWindowsFormsLCDDash.Example
{
	/// <summary>
	/// Reads Template/Dash.xml, binds a channel list, draws the dash to out/Dash.png, saves and
	/// reloads its settings, then opens the TemplateSelector and the LCDDesigner on the template.
	/// With a number as argument the windows close themselves after that many seconds.
	/// </summary>
	static class Program
	{
		/// <summary>
		/// These paths hang off the executable's folder rather than the working directory, so the
		/// example finds Template however it is started.
		/// </summary>
		static readonly string TemplateDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Template");
		static readonly string ImageDir = Path.Combine(TemplateDir, "Images");
		static readonly string TemplateFile = Path.Combine(TemplateDir, "Dash.xml");

		/// <summary>
		/// Each call builds a new list, so the first template and the reloaded one never share
		/// Channel objects.
		/// </summary>
		static List<Channel> Channels()
		{
			return new List<Channel>
			{
				new Channel { Name = "RPM", Units = "rpm", Factor = 1, UnitRange = new Range(0, 8000) },
				new Channel { Name = "Speed", Units = "mph", Factor = 0.1, UnitRange = new Range(0, 200) },
				new Channel { Name = "Fuel", Units = "%", Factor = 1, UnitRange = new Range(0, 100) },
				new Channel { Name = "Battery", Units = "V", Factor = 0.01, UnitRange = new Range(8, 16) },
				new Channel { Name = "OilTemp", Units = "C", Factor = 1, UnitRange = new Range(0, 150) },
			};
		}

		/// <summary>
		/// List.Find gives the first component with that Name, or null when none has it. A null
		/// passes the cast and fails only at the first member access, while a component of another
		/// type makes the cast throw InvalidCastException.
		/// </summary>
		static T Find<T>(Template template, string name) where T : DisplayComponent
		{
			return (T)template.Components.Find(c => c.Name == name);
		}

		/// <summary>
		/// Main calls this twice, so the reloaded template starts from the XML and channel list
		/// again rather than from the objects changed in Main.
		/// </summary>
		static Template Load()
		{
			Template template = new Template();
			template.ReadTemplate(ImageDir, TemplateFile);
			template.SetChannelList(Channels());
			return template;
		}

		/// <summary>
		/// Windows Forms needs the UI thread in a single-threaded apartment for Application.Run and
		/// its OLE-based features.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			// CreateDirectory does nothing when the folder already exists, and it must run before
			// Save and SaveConfiguration write into it.
			string outDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "out");
			Directory.CreateDirectory(outDir);

			Template template = Load();
			Console.WriteLine("Read '{0}': {1} components", template.Name, template.Components.Count);

			Gauge tacho = Find<Gauge>(template, "Tacho");
			tacho.Channel = "RPM";
			tacho.ArtworkColor = "dial_8k_red.png";
			tacho.Value = 5200;
			tacho.RMarker.Visible = true;
			tacho.RMarker.Range = new Range(6500, 8000);
			DigitalGauge speed = Find<DigitalGauge>(template, "Speed");
			speed.Channel = "Speed";
			speed.Value = 87.5f;
			BarGauge fuel = Find<BarGauge>(template, "Fuel");
			fuel.Channel = "Fuel";
			fuel.Value = 62;
			fuel.RMarker.Visible = true;
			fuel.RMarker.Range = new Range(0, 15);
			Find<SpecificBarGauge>(template, "Battery").Value = 13.8f;
			Find<SpecificDigitalGauge>(template, "OilTemp").Value = 96;
			Find<GraphPlot>(template, "Graph").Channel = "RPM";
			Find<GraphCanvas>(template, "Canvas").Units = "rpm";
			foreach (DisplayComponent component in template.Components)
			{
				// A component that is not an IGauge gives null through the as cast and ?., and the
				// format writes that as an empty column.
				Console.WriteLine("  {0,-22} {1,-8} {2}", component.GetType().Name, component.Name, (component as IGauge)?.Channel);
			}

			string png = Path.Combine(outDir, "Dash.png");
			template.Draw().Save(png, ImageFormat.Png);
			Console.WriteLine("Drew {0}", png);

			string settings = Path.Combine(outDir, "Dash.settings");
			template.SaveConfiguration(settings);
			// Because the reloaded template comes fresh from the XML, the values printed below
			// come from the XML plus what LoadConfiguration applies, not from the objects changed
			// above.
			Template reloaded = Load();
			reloaded.LoadConfiguration(settings);
			Gauge tacho2 = Find<Gauge>(reloaded, "Tacho");
			Console.WriteLine("Saved and reloaded {0}: Tacho channel {1}, range {2}, artwork {3}; Speed text colour {4}",
				settings, tacho2.Channel, tacho2.GaugeRange, tacho2.ArtworkColor, Find<DigitalGauge>(reloaded, "Speed").TextColor);

			// int.Parse throws FormatException on a non-numeric argument; zero or a negative
			// number starts no timers.
			int seconds = args.Length > 0 ? int.Parse(args[0]) : 0;
			Application.EnableVisualStyles();
			Form selectorForm = new Form { Text = "Template Selector", ClientSize = new Size(886, 488) };
			TemplateSelector selector = new TemplateSelector { Dock = DockStyle.Fill };
			selectorForm.Controls.Add(selector);
			selector.uxClose.Click += (s, e) => selectorForm.Close();
			// A designer opened through Create gets 0 seconds and so never closes itself.
			selector.uxCreate.Click += (s, e) => ShowDesigner(selector.SelectedTemplate, 0);
			// The templates load and the designer opens only once the selector is on screen; the
			// designer is shown modelessly, so both windows stay up.
			selectorForm.Shown += (s, e) =>
			{
				selector.LoadTemplates(ImageDir, TemplateDir);
				ShowDesigner(reloaded, seconds);
			};
			if (seconds > 0)
			{
				// This is a Windows Forms timer, so it ticks on the UI thread. With 3 seconds it
				// fires at 3500 ms, and the extra 500 ms lets the designer's timer, which starts
				// later on Shown, fire and print first.
				Timer timer = new Timer { Interval = seconds * 1000 + 500 };
				timer.Tick += (s, e) => selectorForm.Close();
				timer.Start();
			}
			// Run returns when selectorForm closes, whether by Close, the timer or the user.
			Application.Run(selectorForm);
		}

		/// <summary>
		/// Opens the designer on a template; with seconds given it closes after that time.
		/// </summary>
		static void ShowDesigner(Template template, int seconds)
		{
			Form form = new Form { Text = "LCD Screen Designer", ClientSize = new Size(1110, 542) };
			LCDDesigner designer = new LCDDesigner { Dock = DockStyle.Fill };
			form.Controls.Add(designer);
			designer.uxOK.Click += (s, e) => form.Close();
			designer.uxCancel.Click += (s, e) => form.Close();
			designer.EditTemplate(template);
			// Show returns at once, so ShowDesigner returns while the window stays open.
			form.Show();
			if (seconds > 0)
			{
				Timer timer = new Timer { Interval = seconds * 1000 };
				timer.Tick += (s, e) =>
				{
					// Stopping first keeps the timer from ticking again every interval after the
					// form has closed.
					timer.Stop();
					// When no component is selected, Find gives null and ?.Name prints an empty
					// name.
					Console.WriteLine("Designer on '{0}', {1} selected", template.Name, template.Components.Find(c => c.Selected)?.Name);
					form.Close();
				};
				timer.Start();
			}
		}
	}
}
