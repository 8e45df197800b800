/*
 * Checks the rules the LCD dash components follow against the shipped template: how option lists
 * are keyed and offered, how values map to pointer angles, and how label text is formatted. It
 * also covers which channels each gauge accepts and when the property grid marks properties
 * read-only. Most checks go through type converters or TypeDescriptor as the grid would, and
 * protected methods are reached through Dash.Hook.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using ValviDor.Windows.Forms.LCDDash;
using Xunit;

namespace ValviDorWindowsFormsLCDDash.Tests
{
	// The rules the jobs rest on: option lists and ranges, angles, label text, channel filtering
	// and the property grid's read-only callback.
	public class RuleTests
	{
		[Fact]
		public void OptionLists_AreKeyedByPropertyUnitsAndRangeAndOfferTheirChoices()
		{
			Template t = Dash.Read();
			Gauge tacho = t.Get<Gauge>("Tacho");
			// Keys take the form property|units|low,high, with one key for each range list.
			Assert.Equal(new[] { "ArtworkColor|rpm|0,8000", "ArtworkColor|rpm|0,12000", "ArtworkColor|mph|0,200" }, tacho.GetPropertyOptions("ArtworkColor"));
			Assert.Empty(tacho.GetPropertyOptions("Artwork"));
			AssetOptions range = tacho.OptionList["ArtworkColor|rpm|0,12000"];
			Assert.Equal("rpm", range.Units);
			Assert.Equal(2, range.ID);
			Assert.Equal(new Range(0, 12000), range.AbsoluteRange.ValueRange);
			Assert.True(range.AssetList["Red"].IsImage && !range.AssetList["Red"].IsColor);
			Assert.False(range.AssetList["Red"].Flags.HasFlag(AssetOptionFlags.Pivot));     // it has no pivot point
			AssetOption lime = t.Get<DigitalGauge>("Speed").OptionList["TextColor"].AssetList["Lime"];
			Assert.True(lime.IsColor && !lime.IsImage);
			Assert.Equal(Color.Lime, lime.Color);

			// the grid offers the ranges for the channel's units in numeric order, and shows files by key
			tacho.Channel = "RPM";
			// Once the RPM channel is set, only the rpm ranges remain, with 8000 before 12000.
			Assert.Equal(new[] { "ArtworkColor|rpm|0,8000", "ArtworkColor|rpm|0,12000" },
				new Context(tacho, "GaugeRange").PropertyDescriptor.Converter.GetStandardValues(new Context(tacho, "GaugeRange")).Cast<string>());
			var artwork = new Context(tacho, "ArtworkColor");
			TypeConverter files = artwork.PropertyDescriptor.Converter;
			Assert.Equal(new[] { "dial_8k_white.png", "dial_8k_red.png" }, files.GetStandardValues(artwork).Cast<string>());
			// The grid shows a file by its option name and maps the name back to the file.
			Assert.Equal("White", files.ConvertTo(artwork, CultureInfo.InvariantCulture, "dial_8k_white.png", typeof(string)));
			Assert.Equal("dial_8k_red.png", files.ConvertFrom(artwork, CultureInfo.InvariantCulture, "Red"));
			var background = new Context(t.Get<DigitalGauge>("Speed"), "BackgroundColor");
			Assert.Equal(new[] { "Black", "Navy" }, background.PropertyDescriptor.Converter.GetStandardValues(background).Cast<string>());

			TypeConverter ranges = TypeDescriptor.GetConverter(typeof(Range));
			// en-GB uses a point for decimals, so "-1.5, 2" parses, while a single number is
			// rejected.
			Assert.Equal(new Range(-1.5f, 2), ranges.ConvertFrom(null, CultureInfo.GetCultureInfo("en-GB"), "-1.5, 2"));
			Assert.Throws<FormatException>(() => ranges.ConvertFrom(null, CultureInfo.InvariantCulture, "5"));
		}

		[Fact]
		public void RotationAngles_FollowEachRangeAreHeldAtTheEndsAndTurnCounterClockwise()
		{
			string xml = Path.Combine(Path.GetTempPath(), "lcddash-" + Guid.NewGuid().ToString("N") + ".xml");
			// The bar list joins two segments, 0–100 over 0°–90° and 100–200 over 90°–270°,
			// turning counterclockwise; it is looked up under its overall range, 0,200.
			File.WriteAllText(xml, "<Template Name='T' ScreenSize='200, 200'><Component Class='Gauge' Name='G'>" +
				"<OptionList Name='ArtworkColor|bar|0,100:0,90!100,200:90,270' CounterClock='True'><Option Name='W' Image='dial_8k_white.png'/></OptionList>" +
				"<OptionList Name='ArtworkColor|psi|0,50:45,315'><Option Name='W' Image='dial_200_white.png'/></OptionList></Component></Template>");
			Gauge g = Dash.Read(false, xml).Get<Gauge>("G");
			File.Delete(xml);

			AssetOptions o = g.OptionList["ArtworkColor|bar|0,200"];
			// 50 is halfway through the first segment, 45°, negated for counterclockwise; 150 is
			// halfway through the second, 180°; -10 and 500 are held at 0° and 270°.
			Assert.Equal(-45f, o.GetRotationAngle(50));
			Assert.Equal(-180f, o.GetRotationAngle(150));
			Assert.Equal(0f, o.GetRotationAngle(-10));
			Assert.Equal(-270f, o.GetRotationAngle(500));

			Template t = Dash.Read();
			Gauge tacho = t.Get<Gauge>("Tacho");
			tacho.Channel = "RPM";
			tacho.Value = 2000;
			tacho.LowMarker.Value = 8000;
			// Consistent with 0–8000 spread over 45°–315°: 45 + 2000/8000 × 270 = 112.5, and 8000
			// gives 315.
			Assert.Equal(112.5f, Dash.Hook(tacho, "GetRotationAngle", tacho.Asset("PointerColor")));
			Assert.Equal(315f, Dash.Hook(tacho, "GetRotationAngle", 8000f));
			tacho.ArtworkColor = "dial_12k_white.png";               // the artwork decides the range used
			// With the 12k artwork the same value gives 45 + 2000/12000 × 270 = 90, so the angle
			// follows the artwork's range.
			Assert.Equal(90f, Dash.Hook(tacho, "GetRotationAngle", tacho.Asset("PointerColor")));
		}

		[Fact]
		public void LabelText_ShowsChannelValueAndUnitsInEachGaugesFormat()
		{
			Template t = Dash.Read();
			Gauge tacho = t.Get<Gauge>("Tacho");
			tacho.Channel = "RPM";
			tacho.Value = 1234.5f;
			Assert.Equal("RPM", tacho.Label(tacho.Asset("Label")));
			// The tacho writes its reading in three-digit exponent form, so 1234.5 becomes
			// 1.23E+03.
			Assert.Equal("1.23E+03 rpm", tacho.Label(tacho.Asset("Reading")));
			tacho.Label = "Engine";
			Assert.Equal("Engine", tacho.Label(tacho.Asset("Label")));

			DigitalGauge speed = t.Get<DigitalGauge>("Speed");
			speed.Channel = "Speed";
			speed.Value = 87.46f;
			// 87.46 rounds to 87.5.
			Assert.Equal("87.5 mph", speed.Label(speed.Asset("Reading")));   // factor 0.1: one decimal
			Assert.Equal("Speed", speed.Label(speed.Asset("Title")));
			SpecificDigitalGauge oil = t.Get<SpecificDigitalGauge>("OilTemp");
			oil.Value = 96.4f;
			// 96.4 is shown with no decimals.
			Assert.Equal("96 °C", oil.Label(oil.Asset("Reading")));
			SpecificBarGauge battery = t.Get<SpecificBarGauge>("Battery");
			battery.Value = 13.8f;
			Assert.Equal("Battery 13.8 V", battery.Label(battery.Asset("Reading")));

			GraphCanvas canvas = t.Get<GraphCanvas>("Canvas");
			canvas.Units = "rpm";
			// The maximum is taken from the range of the channel with rpm units, 0–8000, and shown
			// as 8E+03.
			Assert.Equal("8E+03", canvas.Label(canvas.Asset("Max")));
			Assert.Equal("0", canvas.Label(canvas.Asset("Min")));
			LapTimeDisplay lap = t.Get<LapTimeDisplay>("Lap");
			Assert.Equal("1:23.45", lap.Label(lap.Asset("Time")));
		}

		[Fact]
		public void ChannelFiltering_KeepsOnlyTheUnitsAGaugeCanShow()
		{
			Template t = Dash.Read();
			DigitalGauge speed = t.Get<DigitalGauge>("Speed");
			// Only the mph and km/h channels fit the speed gauge; assigning RPM is refused and
			// leaves Channel empty.
			Assert.Equal(new[] { "Speed", "GroundSpeed" }, speed.ChannelList.Select(c => c.Name));
			speed.Channel = "RPM";
			Assert.True(string.IsNullOrEmpty(speed.Channel));
			var channel = new Context(speed, "Channel");
			Assert.Equal(new[] { "Speed", "GroundSpeed" }, channel.PropertyDescriptor.Converter.GetStandardValues(channel).Cast<string>());
			Assert.Equal(new[] { "Battery" }, t.Get<SpecificBarGauge>("Battery").ChannelList.Select(c => c.Name));
			// The graph plot accepts all eight channels.
			Assert.Equal(8, t.Get<GraphPlot>("Graph").ChannelList.Count);

			GraphCanvas canvas = t.Get<GraphCanvas>("Canvas");
			var units = new Context(canvas, "Units");
			// Units are listed in channel order without duplicates; rpm and RPM count as
			// different, and Lap's LPT is not offered.
			Assert.Equal(new[] { "rpm", "RPM", "mph", "km/h", "%", "V", "C" }, units.PropertyDescriptor.Converter.GetStandardValues(units).Cast<string>());
			canvas.Units = "C";
			// Choosing C takes the 0–150 range of the C channel for the maximum; setting the same
			// units again keeps the user-set 120.
			Assert.Equal(150f, canvas.MaxVal);
			canvas.MaxVal = 120;
			canvas.Units = "C";
			Assert.Equal(120f, canvas.MaxVal);
		}

		[Fact]
		public void ReadOnlyCallback_LetsEachGaugeLockItsRangeUntilAChannelIsSet()
		{
			// Disposing the designer straight away still leaves the callback registered for the
			// rest of the test.
			new LCDDesigner().Dispose();              // registers the callback for Gauge and its subclasses
			Template t = Dash.Read();
			Gauge tacho = t.Get<Gauge>("Tacho");
			PropertyDescriptorCollection props = TypeDescriptor.GetProperties(tacho);
			Assert.True(props["GaugeRange"].IsReadOnly);
			Assert.True(props["ArtworkColor"].IsReadOnly);
			Assert.False(props["PointerColor"].IsReadOnly);
			tacho.Channel = "RPM";
			// Descriptors fetched before the channel was set now report writable, so IsReadOnly is
			// evaluated each time it is read.
			Assert.False(props["GaugeRange"].IsReadOnly);
			props["Label"].SetValue(tacho, "Engine");
			Assert.Equal("Engine", tacho.Label);

			// Fuel has no channel set, so its range stays locked.
			Assert.True(TypeDescriptor.GetProperties(t.Get<BarGauge>("Fuel"))["GaugeRange"].IsReadOnly);
			PropertyDescriptorCollection battery = TypeDescriptor.GetProperties(t.Get<SpecificBarGauge>("Battery"));
			Assert.True(battery["Channel"].IsReadOnly);               // its own ReadOnly attribute
			Assert.False(battery["GaugeRange"].IsReadOnly);
		}
	}
}
