using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace ValviDor.Windows.Forms.LCDDash
{
	/// <summary>
	/// One drawable part of a component read from a template: an image, a text label or a drawn
	/// shape, tied to a gauge property by GaugeName and PropertyName.
	/// </summary>
	public class Asset
	{
		[Flags]
		public enum AssetFlags
		{
			Alignment = 0x1,
			Text = 0x2,
			UnitLabel = 0x4,
			ChannelLabel = 0x8,
			ValueLabel = 0x10,
			MaxValLabel = 0x20,
			MinValLabel = 0x40
		}

		const AssetFlags Labels = AssetFlags.UnitLabel | AssetFlags.ChannelLabel | AssetFlags.ValueLabel | AssetFlags.MaxValLabel | AssetFlags.MinValLabel;

		public AssetFlags Flags;
		public string ImageFile { get; set; }
		public string GaugeName;
		public string PropertyName;
		public string Default;
		public string Text { get; set; }
		public bool Pivot { get; set; }

		public Point Location { get; set; }
		public Size Size { get; set; }
		public StringAlignment Alignment { get; set; }
		/// <summary>
		/// True when the asset is drawn by the gauge's DrawFunction rather than from an image.
		/// </summary>
		public bool Draw { get; set; }
		public Point PivotCenter { get; set; }
		public Color TextColor { get; set; }
		public float FontHeight { get; set; }
		public string FontName { get; set; }
		public FontStyle FontStyle { get; set; }
		public string Format { get; set; }
		public bool IsBackground { get; set; }
		public RotateFlipType RotateFlipType { get; set; }
		public Color LineColor { get; set; }
		public Color BackColor { get; set; }
		public Color DrawColor { get; set; }

		public bool IsLabel { get { return (Flags & Labels) != 0; } }
		public bool IsChannelLabel { get { return (Flags & AssetFlags.ChannelLabel) != 0; } }
		public bool IsValueLabel { get { return (Flags & AssetFlags.ValueLabel) != 0; } }
		public bool IsUnitLabel { get { return (Flags & AssetFlags.UnitLabel) != 0; } }
		public bool IsMaxValLabel { get { return (Flags & AssetFlags.MaxValLabel) != 0; } }
		public bool IsMinValLabel { get { return (Flags & AssetFlags.MinValLabel) != 0; } }
	}

	/// <summary>
	/// The choices offered for one gauge property, with the units and value ranges they apply to.
	/// </summary>
	public class AssetOptions
	{
		public int ID;
		public string Units { get; set; }
		public bool CounterClock { get; set; }
		public readonly List<GaugeRange> GaugeRanges = new List<GaugeRange>();
		public readonly List<GaugeRange> PlotRangesY = new List<GaugeRange>();
		public readonly Dictionary<string, AssetOption> AssetList = new Dictionary<string, AssetOption>();

		/// <summary>
		/// One range from the lowest to the highest bound of all GaugeRanges.
		/// </summary>
		public GaugeRange AbsoluteRange
		{
			get
			{
				if (GaugeRanges.Count == 0)
				{
					return new GaugeRange(Range.Empty, Range.Empty);
				}
				Range values = GaugeRanges[0].ValueRange, angles = GaugeRanges[0].AngleRange;
				foreach (GaugeRange r in GaugeRanges)
				{
					values.Set(Math.Min(values.Minimum, r.ValueRange.Minimum), Math.Max(values.Maximum, r.ValueRange.Maximum));
					angles.Set(Math.Min(angles.Minimum, r.AngleRange.Minimum), Math.Max(angles.Maximum, r.AngleRange.Maximum));
				}
				return new GaugeRange(angles, values);
			}
		}

		/// <summary>
		/// Maps a value to an angle (or pixel offset) through the range that holds it; values
		/// outside all ranges are held at the nearest end.
		/// </summary>
		public float GetRotationAngle(float value)
		{
			Range all = AbsoluteRange.ValueRange;
			value = Math.Max(all.Minimum, Math.Min(all.Maximum, value));
			GaugeRange r = GaugeRanges.Find(item => item.ValueRange.Contains(value));
			if (r == null)
			{
				return 0f;
			}
			float span = r.ValueRange.Maximum - r.ValueRange.Minimum;
			float angle = r.AngleRange.Minimum + (span == 0 ? 0 : (value - r.ValueRange.Minimum) / span * (r.AngleRange.Maximum - r.AngleRange.Minimum));
			return CounterClock ? -angle : angle;
		}
	}

	/// <summary>
	/// One choice of an option list: a colour or an image file.
	/// </summary>
	public class AssetOption
	{
		public AssetOptionFlags Flags;
		public Color Color { get; set; }
		public string ImageFile { get; set; }
		public Point PivotCenter { get; set; }
		public bool IsColor { get { return (Flags & (AssetOptionFlags.Color | AssetOptionFlags.Image)) == AssetOptionFlags.Color; } }
		public bool IsImage { get { return (Flags & AssetOptionFlags.Image) == AssetOptionFlags.Image; } }
	}

	/// <summary>
	/// A value range and the angle (or pixel) range it is drawn across.
	/// </summary>
	public class GaugeRange
	{
		public GaugeRange(Range angleRange, Range valueRange)
		{
			AngleRange = angleRange;
			ValueRange = valueRange;
		}

		public Range AngleRange { get; private set; }
		public Range ValueRange { get; private set; }
	}

	/// <summary>
	/// A single-value marker drawn on a gauge.
	/// </summary>
	public class GaugeMarker
	{
		public Color Color { get; set; }
		public float Value { get; set; }
		public bool Visible { get; set; }
	}

	/// <summary>
	/// A coloured span of a gauge's range, edited in the property grid.
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class RangeMarker
	{
		public bool Visible { get; set; }
		public Range Range { get; set; }
		public Color Color { get; set; } = Color.Red;
	}

	/// <summary>
	/// A data channel that a gauge can show.
	/// </summary>
	[Serializable]
	public class Channel
	{
		public string Name { get; set; }
		public string Units { get; set; }
		public double Factor { get; set; } = 1;
		public Range UnitRange { get; set; }
	}
}
