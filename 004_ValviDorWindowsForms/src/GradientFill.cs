#region Using Directives

using System;
using System.Drawing;

#endregion

namespace ValviDor.Windows.Forms
{
	/// <summary>
	/// Fills a rectangle with a linear colour gradient.
	/// </summary>
	public sealed class GradientFill
	{
		/// <summary>
		/// The enum values are passed straight to the native call as the gradient mode, so their
		/// order must match GRADIENT_FILL_RECT_H (0) and GRADIENT_FILL_RECT_V (1).
		/// </summary>
		public enum FillDirection
		{
			LeftToRight,
			TopToBottom
		}

		public static bool Fill(Graphics gr, Rectangle rc, Color startColor, Color endColor, FillDirection fillDir)
		{
			// build vertices for the specified rectangle, when we pass this list in to GradientFill, it specifies a linear break from
			// the start color to the end color (using GRADIENT_FILL_RECT_H when going left-to-right or GRADIENT_FILL_RECT_V when
			// going top-to-bottom.
			Win32.TRIVERTEX[] vertices = new Win32.TRIVERTEX[2];

			vertices[0] = new Win32.TRIVERTEX(rc.X, rc.Y, startColor);
			// The second vertex uses Right and Bottom, so the gradient spans the whole rectangle;
			// for a 10x5 rectangle at (0,0) it ends at (10,5).
			vertices[1] = new Win32.TRIVERTEX(rc.Right, rc.Bottom, endColor);

			// build the gradient rectangle definition.
			Win32.GRADIENT_RECT[] gradientRect = new Win32.GRADIENT_RECT[] { new Win32.GRADIENT_RECT(0, 1) };

			IntPtr hdc = gr.GetHdc();
			bool retVal = Win32.GradientFill(hdc, vertices, (uint)vertices.Length, gradientRect, (uint)gradientRect.Length, (uint)fillDir);
			// The HDC must be released before the Graphics is used again, so this comes before
			// returning the result.
			gr.ReleaseHdc(hdc);

			return retVal;
		}
	}
}
