/*
 * Plain settable data: mask colour, asset names, centre, shape flags, file name and transparency.
 */
using System.Drawing;

namespace ValviDor.Windows.Forms.LCDDash
{
	public class Selector
	{
		public Color MaskColor { get; set; }

		public string[] Assets { get; set; }

		public Point Center { get; set; }

		public bool IsRectangle { get; set; }

		public bool IsCircle { get; set; }

		public string FileName { get; set; }

		public bool IsTransparent { get; set; }
	}
}
