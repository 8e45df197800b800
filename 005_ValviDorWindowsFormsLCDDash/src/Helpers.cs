using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ValviDor.Drawing;

namespace ValviDor.Windows.Forms.LCDDash
{
	/// <summary>
	/// A drop-down list of Color items, each drawn as a swatch with its name ("Amber" included).
	/// </summary>
	public class ColorComboBox : ComboBox
	{
		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			e.DrawBackground();
			if (e.Index >= 0 && Items[e.Index] is Color)
			{
				Color color = (Color)Items[e.Index];
				Rectangle swatch = new Rectangle(e.Bounds.X + 2, e.Bounds.Y + 2, e.Bounds.Height - 4, e.Bounds.Height - 4);
				using (Brush brush = new SolidBrush(color))
				using (Brush text = new SolidBrush(e.ForeColor))
				{
					e.Graphics.FillRectangle(brush, swatch);
					e.Graphics.DrawRectangle(Pens.Black, swatch);
					e.Graphics.DrawString(ColorEx.Name(color), e.Font, text, swatch.Right + 4, e.Bounds.Y);
				}
			}
			e.DrawFocusRectangle();
			base.OnDrawItem(e);
		}
	}

	/// <summary>
	/// Orders strings with their digit runs compared as numbers, so "Gauge2" comes before
	/// "Gauge10"; other characters compare without case.
	/// </summary>
	public class AlphaNumericComparer : IComparer<string>
	{
		public int Compare(string x, string y)
		{
			if (x == null || y == null)
			{
				return string.Compare(x, y);
			}
			int i = 0, j = 0;
			while (i < x.Length && j < y.Length)
			{
				int result;
				if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
				{
					int xStart = i, yStart = j;
					while (i < x.Length && char.IsDigit(x[i])) i++;
					while (j < y.Length && char.IsDigit(y[j])) j++;
					string xDigits = x.Substring(xStart, i - xStart).TrimStart('0'), yDigits = y.Substring(yStart, j - yStart).TrimStart('0');
					result = xDigits.Length != yDigits.Length ? xDigits.Length.CompareTo(yDigits.Length) : string.CompareOrdinal(xDigits, yDigits);
				}
				else
				{
					result = char.ToUpperInvariant(x[i++]).CompareTo(char.ToUpperInvariant(y[j++]));
				}
				if (result != 0)
				{
					return result;
				}
			}
			return (x.Length - i).CompareTo(y.Length - j);
		}
	}
}

namespace ValviDor.Drawing.Integration
{
	/// <summary>
	/// Converts System.Drawing colours to WPF (System.Windows.Media) colours.
	/// </summary>
	public static class MediaColorTranslator
	{
		public static System.Windows.Media.Color ToMedia(System.Drawing.Color color)
		{
			return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
		}
	}
}
