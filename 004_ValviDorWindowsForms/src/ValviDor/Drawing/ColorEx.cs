/*
 * Adds a color called "Amber" alongside System.Drawing's named colors. ColorEx.Name and FromName
 * map between Color and text: each checks "Amber" first, then falls back to the standard Color
 * handling. ColorConverterEx is ColorEx's type converter and sends the string "Amber" to FromName.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;

namespace ValviDor.Drawing
{
    #region class ColorConverterEx

    public class ColorConverterEx : ColorConverter
    {
        public ColorConverterEx()
        {
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Only the exact, case-sensitive string matches. Everything else goes to
            // ColorConverter.
            if ("Amber".Equals(value))
                return ColorEx.FromName((string)value);
            else
                return base.ConvertFrom(context, culture, value);
        }
    }

    #endregion

    [TypeConverter(typeof(ColorConverterEx))]
    public sealed class ColorEx
    {
        public static Color Amber
        {
            get { return Color.FromArgb(0xff, 0xbf, 0x00); }
        }

        public static string Name(Color cr)
        {
            // Color.Equals also compares names, so only an unnamed color with the same ARGB as
            // Amber matches. Unnamed colors otherwise fall through to hex, e.g. "0xFF336699".
            if (cr.Equals(Amber))
                return "Amber";
            if (cr.IsNamedColor)
                return cr.Name;
            else
                return String.Format("0x{0:X}", cr.ToArgb());
        }

        public static Color FromName(string name)
        {
            if (String.Compare(name, "Amber") == 0)
                return Amber;

            TypeConverter converter = TypeDescriptor.GetConverter(typeof(Color));
            if (converter != null && converter.CanConvertFrom(typeof(string)))
            {
                object result = null;
                try
                {
                    result = converter.ConvertFromString(name);
                }
                catch (Exception)
                {
                    result = null;
                }

                // An unparsable name gives Color.Empty instead of an exception.
                if (result == null)
                    return Color.Empty;

                if (result is Color)
                    return (Color)result;
            }

            // Reached only when no string-capable converter exists or the result is not a Color.
            return Color.FromName(name);
        }
    }
}
