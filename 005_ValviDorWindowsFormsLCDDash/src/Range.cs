/*
 * Float minimum and maximum pair used for gauge value and marker bounds, edited through
 * RangeConverter and printed as "min,max". The setters do not order the bounds. Span is their
 * absolute difference (10..4 gives 6), while both Contains overloads are inclusive and assume
 * Minimum <= Maximum.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;

namespace ValviDor.Windows.Forms.LCDDash
{
	[Serializable]
	[TypeConverter(typeof(RangeConverter))]
	public struct Range
	{
		/// <summary>
		/// IsEmpty is true for any pair with equal bounds, not only this zero pair.
		/// </summary>
		public static readonly Range Empty = new Range(0.0f, 0.0f);

		public Range(float min, float max)
			: this()
		{
			Minimum = min;
			Maximum = max;
		}

		[Browsable(false)]
		public bool IsEmpty
		{
			get { return (Minimum == Maximum); }
		}

		[Description("Sets or gets the minimum value in the range")]
		public float Minimum { get; set; }

		[Description("Sets or gets the maximum value in the range")]
		public float Maximum { get; set; }

		public void Set( float min, float max )
		{
			Minimum = min;
			Maximum = max;
		}

		public void Set( Range src )
		{
			Minimum = src.Minimum;
			Maximum = src.Maximum;
		}

		[Browsable(false)]
		public float Span 
		{
			get
			{
				return (Math.Abs( Maximum - Minimum ));
			}
		}

		public bool Contains(Range rng)
		{
			return (rng.Minimum >= Minimum && rng.Maximum <= Maximum);
		}

		public bool Contains(float value)
		{
			return (value >= Minimum && value <= Maximum);
		}

		public override string ToString()
		{
			return String.Format("{0:G},{1:G}", Minimum, Maximum);
		}
	}
}
