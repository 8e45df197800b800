/*
 * Draws a dial gauge on top of the digital gauge, with a pointer, low and high markers, a peak
 * marker and a filled range arc. RangePropertyName names a string property, found by reflection,
 * whose image file is the dial face. Each range option for that property carries units, an
 * absolute value range and a rotation mapping. The Channel setter accepts only names already in
 * ChannelList, which SetChannelList fills with channels whose units match some option. Choosing a
 * channel or range runs SetDialface, which swaps the dial file and resets Value and Marker.
 * GetAssetFileName then keeps both inside the chosen option's range, and the angle, label and
 * colour methods read the same option.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace ValviDor.Windows.Forms.LCDDash
{
	[Serializable]
	public class Gauge : DigitalGauge
	{
		/// <summary>
		/// Peak marker bounds. SetDialface resets them to the option's full range, GetAssetFileName
		/// clips them, and the peak marker is drawn at their midpoint.
		/// </summary>
		public Range Marker;

		[Description("Sets properties for a gauge marker.")]
		[Category("Appearance")]
		[DisplayName("Marker")]
		public RangeMarker RMarker { get; set; } = new RangeMarker();

		/// <summary>
		/// Read-only references. Each marker's Color selects its image file in GetAssetFileName,
		/// and its Value sets its rotation.
		/// </summary>
		public readonly GaugeMarker LowMarker = new GaugeMarker();
		public readonly GaugeMarker HighMarker = new GaugeMarker();

		public Gauge( string ImagePath )
			: base( ImagePath )
		{
			// Default value
			Value = 0;
		}

		protected Gauge( SerializationInfo info, StreamingContext context )
			: base( info, context )
		{
		}

		[Description("The background color of the gauge.")]
		[Category("Appearance")]
		[TypeConverter(typeof(AssetFilenameConverter))]
		[Editor(typeof(ImagePickerEditor), typeof(UITypeEditor))]
		[DisplayName("Background Color")]
		public override string BackgroundColor { get; set; }

		[Description("The artwork color of the gauge.")]
		[Category("Appearance")]
		[TypeConverter(typeof(AssetFilenameConverter))]
		[Editor(typeof(AssetFilenameColorEditor), typeof(UITypeEditor))]
		[DisplayName("Artwork Color")]
		public virtual string ArtworkColor{ get; set; }

		[Description("The pointer color of the gauge.")]
		[Category("Appearance")]
		[TypeConverter(typeof(AssetFilenameConverter))]
		[Editor(typeof(ImagePickerEditor), typeof(UITypeEditor))]
		[DisplayName("Pointer Color")]
		public virtual string PointerColor { get; set; }

		[Description("The text color of the digital value.")]
		[Category("Appearance")]
		[Browsable(false)]
		[TypeConverter(typeof(ColorListConverter))]
		[Editor(typeof(ColorSubsetEditor), typeof(UITypeEditor))]
		[DisplayName("Text Color")]
		public override string TextColor{ get; set; }

		[Browsable(false)]
		public bool PeakMarkersVisible { get; set; }

		[Browsable(false)]
		public string RangePropertyName { get; set; }

		/// <summary>
		/// Reads or writes, by reflection, the public instance property named by RangePropertyName,
		/// so the dial-face file can be swapped without knowing which property holds it. The getter
		/// casts the value to string, so that property must hold a string.
		/// </summary>
		[Browsable(false)]
		public string RangePropertyValue
		{
			get
			{
				PropertyInfo pInfo = GetType().GetProperty(RangePropertyName, BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public);
				return (string)pInfo.GetValue( this, null );
			}
			set
			{
				PropertyInfo pInfo = GetType().GetProperty(RangePropertyName, BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public);
				pInfo.SetValue( this, value, null );
			}
		}

		[Description("The channel connected to this gauge.")]
		[Category("Data")]
		[TypeConverter(typeof(ChannelListConverter))]
		public override string Channel 
		{
			get
			{
				return ChName;
			}
			// A name found in ChannelList is stored and re-runs SetDialface. Null or empty clears
			// both channel and range. Any other name is ignored and the previous channel stays.
			set
			{
				if(ChannelList.Find(item => item.Name.Equals(value)) != null)
				{
					ChName = value;
					SetDialface();
				}
				else if(String.IsNullOrEmpty(value))
				{
					ChName = string.Empty;
					gaugeRange = string.Empty;
				}
			}
		}

		string gaugeRange;
		[Description("The gauge range.")]
		[Category("Appearance")]
		[TypeConverter(typeof(GaugeRangeConverter))]
		[DisplayName("Gauge Range")]
		public string GaugeRange 
		{
			get
			{
				return gaugeRange;
			}
			// Stored without checks; SetDialface may replace it if it names no known option or its
			// units differ from the channel's.
			set
			{
				gaugeRange = value;
				SetDialface();
			}
		}

		protected virtual void SetDialface()
		{
			// A gauge rebuilt from saved settings has no range property, so it has nothing to match.
			if(string.IsNullOrEmpty(RangePropertyName))
			{
				return;
			}
			string artworkColorKey = GetAssetListKey(RangePropertyValue);
			if(string.IsNullOrEmpty(artworkColorKey) || string.IsNullOrEmpty(Channel))
			{
				return;
			}

			string optionName = GaugeRange;
			AssetOptions o = GetChannelOptions(ref optionName);
			if(o != null)  // if the channel is reasigned to a channel of the same units, we want to keep the selected range
			{
				// The current range is kept only if it names a known option with the channel's
				// units. Otherwise GetChannelOptions' choice replaces it, so a move between
				// same-unit channels keeps the range and a move to other units changes it.
				if(string.IsNullOrEmpty(GaugeRange) || !OptionList.ContainsKey(GaugeRange) || o.Units != OptionList[GaugeRange].Units)
				{
					gaugeRange = optionName;
				}

				// Looked up again by name so that a kept range uses its own option, not the one
				// GetChannelOptions returned.
				o = OptionList[GaugeRange];

				// Applying the dial file, then putting Value at the range minimum and Marker over
				// the full range, starts the pointer and peak marker at known positions on the new
				// scale.
				RangePropertyValue = o.AssetList[artworkColorKey].ImageFile;
				Value = o.AbsoluteRange.ValueRange.Minimum;
				Marker.Set(o.AbsoluteRange.ValueRange);
			}
		}

		protected override string GetAssetFileName( Asset asset )
		{
			// With no channel and more than one range option to choose from, no dial face is
			// drawn, because no range has been picked yet.
			if ( asset.PropertyName.Equals( RangePropertyName ) && String.IsNullOrEmpty( this.Channel ) && GetPropertyOptions( asset.PropertyName ).Length > 1 )
			{
				return String.Empty;
			}

			string fileName = base.GetAssetFileName( asset );
			string markerColor = String.Empty;
			if ( asset.PropertyName.Equals( "HighMarker" ) || asset.PropertyName.Equals( "LowMarker" ) )
			{
				int underscoreIndex = fileName.LastIndexOf( '_' );
				int dotIndex = fileName.LastIndexOf( '.' );
				if ( underscoreIndex > -1 && dotIndex > -1 )
				{
					//  we're replacing the file name color (redundant) with the temp color
					if ( asset.PropertyName.Equals( "HighMarker" ) )
					{
						markerColor = HighMarker.Color.Name.ToLower();
					}
					else if ( asset.PropertyName.Equals( "LowMarker" ) )
					{
						markerColor = LowMarker.Color.Name.ToLower();
					}
					// The colour name Fuchsia is written as "magenta" in the file name.
					if ( markerColor.Equals( "fuchsia" ) )
					{
						markerColor = "magenta";
					}
					// The text between the last underscore and the last dot is replaced with the
					// marker's colour name. Example: "m_red.png" with HighMarker.Color Blue
					// becomes "m_blue.png". The name is left alone if either character is missing.
					fileName = fileName.Substring( 0, underscoreIndex + 1 ) + markerColor + fileName.Substring( dotIndex );
				}
			}

			if ( asset.PropertyName.Equals( RangePropertyName ) )
			{
				AssetOptions o = null;
				if ( GetAssetOptionsByFile( ref o, fileName ) )
				{
					// keep gauge value inside range
					Value = Math.Max( o.AbsoluteRange.ValueRange.Minimum, Math.Min( o.AbsoluteRange.ValueRange.Maximum, Value ) );

					// make sure that marker is within absolute range
					if ( Marker.Span.Equals( 0 ) )
					{
						Marker.Set( o.AbsoluteRange.ValueRange );
					}
					else
					{
						Marker.Set( Math.Max( o.AbsoluteRange.ValueRange.Minimum, Marker.Minimum ), Math.Min( o.AbsoluteRange.ValueRange.Maximum, Marker.Maximum ) );
					}
				}
			}

			return fileName;
		}

		/// <summary>
		/// The pointer and markers turn by the angle of their value, and the peak marker by
		/// Marker's midpoint (20..60 gives 40). Other assets are not rotated.
		/// </summary>
		protected override float GetRotationAngle( Asset asset )
		{
			if ( asset.PropertyName.Equals( "PointerColor" ) )
			{
				return GetRotationAngle( Value );
			}
			if ( asset.PropertyName.Equals( "LowMarker" ) )
			{
				return GetRotationAngle( LowMarker.Value );
			}
			if ( asset.PropertyName.Equals( "HighMarker" ) )
			{
				return GetRotationAngle( HighMarker.Value );
			}
			if ( asset.PropertyName.Equals( "PeakMarker" ) )
			{
				float mid = (Marker.Maximum + Marker.Minimum) / 2;
				return GetRotationAngle( mid );
			}
			return 0f;
		}

		protected override bool IsAssetVisible( Asset asset )
		{
			if ( asset.PropertyName.Equals( "LowMarker" ) )
			{
				return LowMarker.Visible;
			}
			if ( asset.PropertyName.Equals( "HighMarker" ) )
			{
				return HighMarker.Visible;
			}
			if ( asset.PropertyName.Equals( "PeakMarker" ) )
			{
				return PeakMarkersVisible;
			}
			return base.IsAssetVisible( asset );
		}

		/// <summary>
		/// Maps a value to an angle through the dial-face option. Without an option the result is
		/// 0, so the pointer and markers stay unrotated.
		/// </summary>
		protected float GetRotationAngle( float value )
		{
			AssetOptions o = null;
			if ( GetAssetOptionsByProperty( ref o, RangePropertyName ) )
			{
				return o.GetRotationAngle( value );
			}
			return 0;
		}

		/// <summary>
		/// Starts from the asset's own text. With an option present, a channel label becomes Label
		/// or the channel name. Value (three significant digits) and units are then appended with
		/// single spaces. Example: Label "Oil", Value 12.345, units "C" gives "Oil 12.3 °C".
		/// </summary>
		protected override string GetLabelText( Asset asset )
		{
			string s = asset.Text;

			AssetOptions o = null;
			if (asset.IsLabel && GetAssetOptionsByProperty(ref o, RangePropertyName))
			{
                if ( asset.IsChannelLabel && !string.IsNullOrEmpty( this.Channel ) )
                {
                    string label = Label;
                    if ( !string.IsNullOrEmpty( label ) )
                    {
                        s = label;
                    }
                    else
                    {
                        s = Channel;
                    }
                }

				if ( asset.IsValueLabel )
				{
					s += (String.IsNullOrEmpty( s ) ? "" : " ") + String.Format( "{0:G3}", Value );
				}
				if ( asset.IsUnitLabel )
				{
					string unit = string.Empty;
					if ( o.Units == "F" || o.Units == "C" )
					{
						unit = "°";
					}
					s += (String.IsNullOrEmpty( s ) ? "" : " ") + unit + o.Units;
				}
			}
			return s;
		}

		/// <summary>
		/// The AssetList key whose image equals ArtworkColor is read as a colour name through the
		/// Color type converter. With no option or no matching entry, the colour stays White.
		/// </summary>
		protected override Color GetDefaultTextColor()
		{
			AssetOptions o = null;
			if (!GetAssetOptionsByProperty(ref o, RangePropertyName))
			{
				return Color.White;
			}
			string colorName = "White";
			foreach(KeyValuePair<string, AssetOption> kvp in o.AssetList)
			{
				if(kvp.Value.ImageFile.Equals( ArtworkColor ))
				{
					colorName = kvp.Key;
					break;
				}
			}

			Color color = Color.White;
			TypeConverter converter = TypeDescriptor.GetConverter(typeof(Color));
			if (converter != null && converter.CanConvertFrom(typeof(string)))
			{
				object converted = converter.ConvertFrom(colorName);
				if (converted != null)
				{
					color = (Color) converted;
				}
			}
			return color;
		}

		/// <summary>
		/// Adds each channel whose units match, ignoring case, at least one range option. The break
		/// keeps a channel from being added once per matching option.
		/// </summary>
		public override void SetChannelList( List<Channel> clist )
		{
			foreach ( Channel c in clist )
			{
				foreach(string name in GetPropertyOptions( RangePropertyName ))
				{
					if(OptionList[name].Units.Equals(c.Units, StringComparison.InvariantCultureIgnoreCase))
					{
						ChannelList.Add( c );
						break;
					}
				}
			}
		}

		/// <summary>
		/// Scans range options in order for the channel's units, remembering the latest match. It
		/// stops early at the first match with a gauge range that contains the channel's unit
		/// range. optionName is left unchanged if no units match. Returns null if the channel is
		/// not in ChannelList.
		/// </summary>
		AssetOptions GetChannelOptions(ref string optionName)
		{
			string[] assetNames = GetPropertyOptions( RangePropertyName );
			AssetOptions options = null;

			Channel channel = ChannelList.Find(item => item.Name.Equals(Channel));
			if(channel == null)
			{
				return null;
			}
			foreach ( string name in assetNames )
			{
				if ( OptionList[name].Units.Equals( channel.Units, StringComparison.InvariantCultureIgnoreCase ) )
				{
					options = OptionList[name];
					optionName = name;
					if(OptionList[name].GaugeRanges.FindIndex(item => item.ValueRange.Contains(channel.UnitRange)) != -1)
					{
						break;
					}
				}
			}
			return options;
		}

		/// <summary>
		/// Returns option names starting with "RangePropertyName|units" (ignoring case), sorted by
		/// their numeric bounds. Returns null if the channel is not in ChannelList.
		/// </summary>
		public string[] GetChannelRangeOptions()
		{
			string[] assetNames = GetPropertyOptions( RangePropertyName );
			Channel channel = ChannelList.Find(item => item.Name.Equals(Channel));
			if(channel == null)
			{
				return null;
			}
			string[] names = Array.FindAll(assetNames, item => item.StartsWith(String.Format("{0}|{1}", RangePropertyName, channel.Units), StringComparison.InvariantCultureIgnoreCase));

			Array.Sort(names, new GaugeRangeComparer());

			return names;
		}

		/// <summary>
		/// Orders names of the form "a|b|min,max" by min, then max, as integers. Example: "…|0,150"
		/// comes before "…|0,300", which comes before "…|50,100". A name without three '|' parts or
		/// two integer bounds throws ArgumentException.
		/// </summary>
		class GaugeRangeComparer : IComparer<string>
		{
			public int Compare(string x, string y)
			{
				string[] xParts = x.Split(new char[] { '|' });
				string[] yParts = y.Split(new char[] { '|' });
				if(xParts.Length < 3 || yParts.Length < 3)
				{
					throw new ArgumentException();
				}
				string[] xRange = xParts[2].Split(new char[] { ',' });
				string[] yRange = yParts[2].Split(new char[] { ',' });
				int[] xBounds = new int[2], yBounds = new int[2];
				if(xRange.Length < 2 || yRange.Length < 2 || !Int32.TryParse(xRange[0], out xBounds[0]) || !Int32.TryParse(yRange[0], out yBounds[0]) ||
					!Int32.TryParse(xRange[1], out xBounds[1]) || !Int32.TryParse(yRange[1], out yBounds[1]))
				{
					throw new ArgumentException();
				}

				if (xBounds[0] < yBounds[0])
					return -1;
				if (xBounds[0] > yBounds[0])
					return 1;

				if (xBounds[0].Equals( yBounds[0] ))
				{
					if (xBounds[1] < yBounds[1])
						return -1;
					if (xBounds[1] > yBounds[1])
						return 1;
				}

				return 0;
            }
		}

		/// <summary>
		/// GaugeRange, ArtworkColor and RMarker stay read-only until a channel is chosen, since
		/// SetDialface applies nothing without one. Every other property keeps its descriptor's own
		/// flag.
		/// </summary>
		public override bool IsReadOnly( PropertyDescriptor pd )
		{
			if ( pd.Name.Equals( "GaugeRange" ) || pd.Name.Equals("ArtworkColor") || pd.Name.Equals("RMarker"))
			{
				return string.IsNullOrEmpty(this.Channel);
			}
            return pd.IsReadOnly;
		}

		protected override void DrawFunction( Asset asset, Rectangle rc, Graphics g )
		{
			DisplayComponent dc = base.GetGauge( asset );
			if ( dc is Gauge )
			{
				Gauge gauge = dc as Gauge;

				if ( asset.PropertyName.Equals( "RangeMarker" ) && gauge.RMarker.Visible )
				{
					// The sweep is computed before the 90-degree shift so the shift moves only the
					// start. Example: angles 30 and 210 give FillPie a start of 120 and a sweep of
					// 180.
					int rStart = Convert.ToInt32( gauge.GetRotationAngle( gauge.RMarker.Range.Minimum ) );
					int rSweep = Convert.ToInt32( gauge.GetRotationAngle( gauge.RMarker.Range.Maximum ) ) - rStart;
					rStart += 90;

					using( SolidBrush brush = new SolidBrush( gauge.RMarker.Color ) )
					{
						g.FillPie( brush, rc, rStart, rSweep );
					}
				}
				else
				{
					base.DrawFunction( asset, rc, g );
				}
			}
		}

	}
}
