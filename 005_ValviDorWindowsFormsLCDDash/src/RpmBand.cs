/*
 * Band from startRpm to endRpm with a colour and shift-light mode; Span is negative when endRpm <
 * startRpm.
 */
using System;
using System.Drawing;

namespace ValviDor.Windows.Forms.LCDDash
{
	public struct RpmBand
	{
		public int startRpm;
		public int endRpm;
		public Color color;
		public ShiftLightMode mode;

		public int Span
		{
			get
			{
				return (endRpm - startRpm);
			}
		}
	}

}
