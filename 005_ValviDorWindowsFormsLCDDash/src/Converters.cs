/*
 * Property-grid support for DisplayComponent and Gauge properties: string converters turn option
 * lists, channel names and range options into drop-down choices, and UITypeEditors pick or paint
 * colours. AssetFilenameConverter and ColorListConverter fetch the component's AssetOptions for
 * the property being edited, so their lists exist only when the grid's instance is a
 * DisplayComponent with a matching option list. AssetFilenameConverter shows option keys while the
 * property itself stores what ValueOf gives for the chosen option. RangeConverter parses "min,max"
 * text into a Range and rebuilds a Range from its edited Minimum and Maximum.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using ValviDor.Drawing;

namespace ValviDor.Windows.Forms.LCDDash
{
	/// <summary>
	/// Shows an image-file (or colour) property by the key of its option, e.g. "Red" for
	/// "dial_red.png", and offers the keys of the property's option list.
	/// </summary>
	class AssetFilenameConverter : StringConverter
	{
		/// <summary>
		/// Yields null when there is no context, the instance is not a DisplayComponent, or the
		/// component has no option list for the property's name; callers use null as "no list".
		/// </summary>
		static AssetOptions GetOptions(ITypeDescriptorContext context)
		{
			AssetOptions options = null;
			DisplayComponent dc = context == null ? null : context.Instance as DisplayComponent;
			return dc != null && dc.GetAssetOptionsByProperty(ref options, context.PropertyDescriptor.Name) ? options : null;
		}

		/// <summary>
		/// An option with the Image flag set counts as an image even if Color is also set, so its
		/// file name is stored, not its colour.
		/// </summary>
		static string ValueOf(AssetOption option)
		{
			return option.IsImage ? option.ImageFile : ColorEx.Name(option.Color);
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return GetOptions(context) != null;
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return true;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			// Requires a context for which GetOptions finds options, since the result is used
			// without a null check.
			return new StandardValuesCollection(GetOptions(context).AssetList.Values.Select(ValueOf).ToArray());
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			AssetOptions options = GetOptions(context);
			if (options != null && destinationType == typeof(string))
			{
				// Reverse lookup from stored value to key; if two options share a value, the first
				// key in dictionary enumeration wins, and with no match the stored value itself
				// falls through to the base conversion.
				foreach (var kvp in options.AssetList.Where(item => ValueOf(item.Value) == value as string))
				{
					return kvp.Key;
				}
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			AssetOptions options = GetOptions(context);
			AssetOption option;
			// Turns a chosen key back into the stored value; text that is not a key goes to
			// StringConverter, which keeps the string as typed.
			if (options != null && value is string && options.AssetList.TryGetValue((string)value, out option))
			{
				return ValueOf(option);
			}
			return base.ConvertFrom(context, culture, value);
		}
	}

	/// <summary>
	/// Editor for a property that holds either an image file or a colour name: ImagePickerEditor
	/// already picks images and paints both kinds.
	/// </summary>
	class AssetFilenameColorEditor : ImagePickerEditor
	{
	}

	/// <summary>
	/// Offers the keys of the component's "TextColor" option list.
	/// </summary>
	class ColorListConverter : StringConverter
	{
		internal static AssetOptions GetOptions(ITypeDescriptorContext context)
		{
			AssetOptions options = null;
			DisplayComponent dc = context == null ? null : context.Instance as DisplayComponent;
			// Always reads the "TextColor" list, whatever property is being edited.
			return dc != null && dc.OptionList.TryGetValue("TextColor", out options) ? options : null;
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return GetOptions(context) != null;
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return true;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			// Offers the option keys; the colours themselves are shown by ColorSubsetEditor.
			return new StandardValuesCollection(GetOptions(context).AssetList.Keys.ToArray());
		}
	}

	/// <summary>
	/// Paints the colour of a "TextColor" option key beside its name.
	/// </summary>
	class ColorSubsetEditor : UITypeEditor
	{
		public override bool GetPaintValueSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override void PaintValue(PaintValueEventArgs e)
		{
			AssetOptions options = ColorListConverter.GetOptions(e.Context);
			AssetOption option;
			// A key with no matching option leaves the swatch unpainted.
			if (options != null && e.Value is string && options.AssetList.TryGetValue((string)e.Value, out option))
			{
				using (Brush brush = new SolidBrush(option.Color))
				{
					e.Graphics.FillRectangle(brush, e.Bounds);
				}
			}
		}
	}

	/// <summary>
	/// Offers the names of the component's channels.
	/// </summary>
	class ChannelListConverter : StringConverter
	{
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return true;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			if (context != null && context.Instance is DisplayComponent)
			{
				// Names appear in ChannelList order.
				return new StandardValuesCollection((context.Instance as DisplayComponent).ChannelList.Select(c => c.Name).ToArray());
			}
			return base.GetStandardValues(context);
		}
	}

	/// <summary>
	/// Offers the range options that suit the gauge's channel.
	/// </summary>
	class GaugeRangeConverter : StringConverter
	{
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return true;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			Gauge gauge = context == null ? null : context.Instance as Gauge;
			// Falls back to an empty array, so a non-Gauge instance or a gauge with no range
			// options shows an empty list rather than failing.
			return new StandardValuesCollection((gauge == null ? null : gauge.GetChannelRangeOptions()) ?? new string[0]);
		}
	}

	/// <summary>
	/// Color text conversion (with "Amber") for properties edited in a ColorDialog, so no list.
	/// </summary>
	class ColorDialogConverter : ColorConverterEx
	{
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			// No drop-down, so the colour is chosen through ColorDialogEditor's modal dialog
			// instead.
			return false;
		}
	}

	/// <summary>
	/// Edits a Color property in a ColorDialog.
	/// </summary>
	class ColorDialogEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			using (ColorDialog dialog = new ColorDialog())
			{
				if (value is Color)
				{
					dialog.Color = (Color)value;
				}
				// Cancelling returns the original value unchanged; a value that is not a Color
				// opens the dialog on its default colour.
				return dialog.ShowDialog() == DialogResult.OK ? dialog.Color : value;
			}
		}

		public override bool GetPaintValueSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override void PaintValue(PaintValueEventArgs e)
		{
			if (e.Value is Color)
			{
				using (Brush brush = new SolidBrush((Color)e.Value))
				{
					e.Graphics.FillRectangle(brush, e.Bounds);
				}
			}
		}
	}

	/// <summary>
	/// Converts a Range from and to "min,max" and lets the grid edit Minimum and Maximum.
	/// </summary>
	public class RangeConverter : ExpandableObjectConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string text = value as string;
			if (text == null)
			{
				return base.ConvertFrom(context, culture, value);
			}
			// Every comma splits, so "0,100" gives Range(0, 100), but "0,5,10" has three parts and
			// is rejected; culture only affects how each part parses.
			string[] parts = text.Split(',');
			if (parts.Length != 2)
			{
				throw new FormatException(string.Format("'{0}' is not a range 'min,max'.", text));
			}
			// No check that min is below max; the parts go to Range as given.
			return new Range(float.Parse(parts[0], NumberStyles.Float, culture), float.Parse(parts[1], NumberStyles.Float, culture));
		}

		public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
		{
			// The grid supplies the edited subproperties under the names Minimum and Maximum, each
			// boxed as float, or the casts throw.
			return new Range((float)propertyValues["Minimum"], (float)propertyValues["Maximum"]);
		}
	}
}
