/*
 * Shared helpers for the LCD dash tests. They load the template from the Template folder next to
 * the test binaries and supply the channel list a caller would pass in. They also find components
 * and assets by name and call components' non-public drawing methods by reflection. Pump and Show
 * run a form on the test thread under a Windows Forms synchronization context, and Context stands
 * in for the property grid when a test calls a type converter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ValviDor.Windows.Forms.LCDDash;

namespace ValviDorWindowsFormsLCDDash.Tests
{
	// The example's template (copied beside the tests), the channels its caller hands in, and
	// the plumbing to pump window messages and reach the components' protected drawing hooks.
	static class Dash
	{
		public static readonly string Dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Template");
		public static readonly string Images = Path.Combine(Dir, "Images");
		public static readonly string Xml = Path.Combine(Dir, "Dash.xml");

		public static List<Channel> Channels()
		{
			// Eight channels: Speed and Battery carry scale factors, RPM and EngineSpeed use units
			// that differ only in case, and Lap has no range.
			return new List<Channel>
			{
				new Channel { Name = "RPM", Units = "rpm", UnitRange = new Range(0, 8000) },
				new Channel { Name = "EngineSpeed", Units = "RPM", UnitRange = new Range(0, 10000) },
				new Channel { Name = "Speed", Units = "mph", Factor = 0.1, UnitRange = new Range(0, 200) },
				new Channel { Name = "GroundSpeed", Units = "km/h", UnitRange = new Range(0, 300) },
				new Channel { Name = "Fuel", Units = "%", UnitRange = new Range(0, 100) },
				new Channel { Name = "Battery", Units = "V", Factor = 0.01, UnitRange = new Range(8, 16) },
				new Channel { Name = "OilTemp", Units = "C", UnitRange = new Range(0, 150) },
				new Channel { Name = "Lap", Units = "LPT" },
			};
		}

		public static Template Read(bool bind = true, string file = null)
		{
			var template = new Template();
			template.ReadTemplate(Images, file ?? Xml);
			// Pass bind as false to read the template without setting any channel list.
			if (bind)
				template.SetChannelList(Channels());
			return template;
		}

		public static T Get<T>(this Template template, string name) where T : DisplayComponent
		{
			// Matches on component name; the cast throws if the named component is of another
			// type.
			return (T)template.Components.Find(c => c.Name == name);
		}

		public static Asset Asset(this DisplayComponent component, string property)
		{
			return component.Assets.Find(a => a.PropertyName == property);
		}

		public static string Label(this DisplayComponent component, Asset asset)
		{
			return (string)Hook(component, "GetLabelText", asset);
		}

		public static object Hook(DisplayComponent component, string name, object arg)
		{
			// The overload is chosen by the argument's runtime type, so a float selects the
			// numeric overload and an Asset selects the asset one.
			MethodInfo method = component.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { arg.GetType() }, null);
			return method.Invoke(component, new[] { arg });
		}

		public static void Pump(Func<bool> done, int ms = 10000)
		{
			var watch = Stopwatch.StartNew();
			// Returns quietly at the timeout, so callers must assert the state they were waiting
			// for.
			while (!done() && watch.ElapsedMilliseconds < ms)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		public static Form Show(Control control, Size size)
		{
			// Installs the Windows Forms synchronization context, so work the components post back
			// runs on this thread during DoEvents.
			SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
			var form = new Form { ClientSize = size };
			control.Dock = DockStyle.Fill;
			form.Controls.Add(control);
			form.Show();
			Application.DoEvents();
			return form;
		}

		public static bool Near(Color c, int r, int g, int b, int tolerance = 40)
		{
			// Each of R, G and B must be within the tolerance, which is 40 by default.
			return Math.Abs(c.R - r) <= tolerance && Math.Abs(c.G - g) <= tolerance && Math.Abs(c.B - b) <= tolerance;
		}
	}

	// What the property grid hands a converter: the edited instance and property.
	class Context : ITypeDescriptorContext
	{
		public Context(object instance, string property)
		{
			Instance = instance;
			// Null if the instance has no property with that name.
			PropertyDescriptor = TypeDescriptor.GetProperties(instance)[property];
		}

		public IContainer Container { get { return null; } }
		public object Instance { get; private set; }
		public PropertyDescriptor PropertyDescriptor { get; private set; }
		public void OnComponentChanged() { }
		public bool OnComponentChanging() { return true; }
		public object GetService(Type serviceType) { return null; }
	}
}
