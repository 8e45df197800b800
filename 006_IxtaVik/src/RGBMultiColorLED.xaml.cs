using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Effects;

namespace IxtaVik
{
	/// <summary>
	/// UserControl used for flashing LED display.
	/// </summary>
	public partial class RGBMultiColorLED : UserControl
	{
		#region Constructor
		/// <summary>
		/// Default Constructor.
		/// </summary>
		public RGBMultiColorLED()
		{
			InitializeComponent();
			// Lets the click handler's Focus call take focus.
			this.Focusable = true;
			// Applies the default unlit colour over the XAML gradient, since Power starts false.
			UpdateLEDColor();
		}
		#endregion

		/// <summary>
		/// Event that is fired when a user clicks on the LED
		/// </summary>
		public event MouseButtonEventHandler Clicked;

		private Color _offColor = Colors.Gray;
		private Color _onColor = Colors.Red;
		private bool _power;

		/// <summary>
		/// Accessor of the ID of the LED.
		/// </summary>
		public int ID { get; set; }

		/// <summary>
		/// Accessor of the ColorLED's On Color.
		/// </summary>
		public Color OnColor
		{
			get
			{
				return _onColor;
			}
			set
			{
				if ( !_onColor.Equals( value ))
				{
					_onColor = value;

					UpdateLEDColor();
				}
			}
		}

		/// <summary>
		/// Accessor of the ColorLED's Off Color.
		/// </summary>
		public Color OffColor
		{
			get
			{
				return _offColor;
			}
			set
			{
				if (!_offColor.Equals( value ) )
				{
					_offColor = value;
				
					UpdateLEDColor();
				}
			}
		}

		/// <summary>
		/// Quick access to a ColorLED's power state
		/// </summary>
		public bool Power
		{
			get
			{
				return _power;
			}
			set
			{
				if ( _power != value )
				{
					_power = value;
					UpdateLEDColor();
				}
			}
		}

		/// <summary>
		/// Updates the fill color of the on top ellipse to the right color
		/// </summary>
		private void UpdateLEDColor()
		{
			// The colour logic edits the gradient stops in place, so any other fill in the XAML
			// cannot be updated.
			if ( !( this.LED.Fill is GradientBrush ) )
			{
				throw new Exception( "LED not a gradient brush!" );
			}

			// Stops are told apart by offset: the one above 0.5 is the outer stop and takes the
			// lit or unlit colour; the other is the highlight, whose colour stays as set in XAML.
			foreach( GradientStop stop in ( this.LED.Fill as GradientBrush).GradientStops )
			{
				if ( _power )
				{
					if ( stop.Offset > .5 )
					{
						stop.Color = _onColor;
					}
					else
					{
						// Moving the highlight stop out to 0.35 widens the bright centre while
						// lit; switching off puts it back at 0.
						stop.Offset = .35;
					}
				}
				else
				{
					if (stop.Offset > .5)
					{
						stop.Color = _offColor;
					}
					else
					{
						stop.Offset = 0;
					}
				}
			}

			LED.InvalidateVisual();
		}

		/// <summary>
		/// Fires the LED clicked event, when the LED is clicked.
		/// </summary>
		private void LED_MouseButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.Focus();
			// Both mouse buttons route here and pass the original event arguments on.
			if (Clicked != null)
				Clicked(this, e);
		}
	}
}
