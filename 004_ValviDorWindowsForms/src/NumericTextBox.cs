namespace ValviDor.Windows.Forms
{
	using System;
	using System.Windows.Forms;
	using System.Globalization;
	using System.ComponentModel;

	/// <summary>
	/// Summary description for NumericTextBox.
	/// </summary>
	public class NumericTextBox : TextBox, INotifyPropertyChanged
	{
		/// <summary>
		/// Provider for displaying error icon and tooltip on Control
		/// </summary>
		public ErrorProvider errProvider = new ErrorProvider();
		/// <summary>
		/// Can be used to notify when a property has changed
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Number (through OnNumberChanged) and FloatNumber raise PropertyChanged; the other
		/// properties report through their own ...Changed events. An empty name, the default, by
		/// convention means all properties changed.
		/// </summary>
		private void NotifyPropertyChanged(string propertyName = "")
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Query for KeyChar if it is valid number input. If not then 
		/// set the e.Handled = true and base class will not process event
		/// </summary>
		/// <param name="e"></param>
		protected override void OnKeyPress( KeyPressEventArgs e )
		{
			//Allow selection of record to be retained
			base.OnKeyPress( e );

			// The culture is read on every key press, so the accepted keys follow the same current
			// culture that TryParse uses in Validate.
			NumberFormatInfo info = System.Globalization.CultureInfo.CurrentCulture.NumberFormat;
			// The separator is compared as a one-character string, so a multi-character separator
			// in the current culture never matches a key.
			string decSep = info.NumberDecimalSeparator;
			// The sign is accepted only for signed types and only at caret position 0 or right
			// after e/E. The position-0 test runs first, so Text[SelectionStart-1] never reads
			// index -1.
			string signString = info.NegativeSign;
			// Control characters other than Backspace, such as Ctrl key combinations, fall through
			// to the final branch and are eaten.
			string keyInput = e.KeyChar.ToString();

			// Only non-digit keys are filtered, and char.IsDigit also passes digits of other
			// scripts. Pasted text and text set by code are not filtered here, so Validate at
			// focus loss is the final check. Because 'e' and 'E' are hex digits, with AllowHex
			// they are accepted by the hex rule before the exponent rule.
			if ( !char.IsDigit( e.KeyChar ) )
			{
				//We only allow hex digits when the property is true
				if (allowHex && Uri.IsHexDigit(e.KeyChar))
				{
					//add Hex digit; do nothing
				}
				//Allow decimal(.)
				else if( keyInput.Equals( decSep ) 
					&& ((typeCode == NumericTextBoxType.Single)
					|| (typeCode == NumericTextBoxType.Double)
					|| (typeCode == NumericTextBoxType.Decimal)) )
				{
					//add || move onto next condition
				}
				//Allow negative(-) only when some conditions are met
				else if ( keyInput.Equals( signString ) 
					&& (typeCode != NumericTextBoxType.Byte)
					&& (typeCode != NumericTextBoxType.UInt16)
					&& (typeCode != NumericTextBoxType.UInt32)
					&& (typeCode != NumericTextBoxType.UInt64)
					//if you type 123e-5 the '-' after the 'e' will
					// be allowed by this condition as well
					&& ((this.SelectionStart == 0) || 
					(
					(this.Text[this.SelectionStart-1] == 'e') ||
					(this.Text[this.SelectionStart-1] == 'E')
					)))
				{
					//add || move onto next condition
				}
				//Allow BackSpace
				else if ( e.KeyChar == (char) Keys.Back )
				{
					//add || move onto next condition
				}
				//Allow exponent (caret is not allowed)
				else if ( (( e.KeyChar == 'E' ) || ( e.KeyChar == 'e' ))
					&& ((typeCode == NumericTextBoxType.Single)
					|| (typeCode == NumericTextBoxType.Double)
					|| (typeCode == NumericTextBoxType.Decimal)) )
				{
					//add || move onto next condition
				}
				//if any character is entered not already handled, eat it
				else
				{
					//eat this char, do not handle it; message stops here
					e.Handled = true;
				}
			}
		}
		/// <summary>
		/// This is the text on the TextBox. Only valid input is accepted
		/// </summary>
		[Bindable(true)]
		public override string Text
		{
			get
			{
				return base.Text;
			}
			set
			{
				//On passing in a value, validate it and if it is invalid then put in "0"
				String errStr;
				// Any text that fails Validate is replaced by "0". This includes empty text when
				// AcceptsNull is false.
				if (!Validate( value, out errStr ) )
				{
					base.Text = "0";
				}
				else
				{
					base.Text = value;
				}
				// Raised on every assignment, whether the text was valid, replaced or unchanged.
				OnNumberChanged (new EventArgs());
			}
		}

		#region OnEvents

		/// <summary>
		/// An event that is called when the value of the Number property is changed. User can 
		///	respond to track this event in their UI
		/// </summary>
		[Category("Property Changed")]
		[Description("Event raised when the value of the Number property is changed on the Control.")]
		public event EventHandler NumberChanged;

		/// <summary>
		/// An event that is called when the value of the FloatNumber is changed. User can 
		///	respond to track this event in their UI
		/// </summary>
		[Category("Property Changed")]
		[Description("Event raised when the value of the FloatNumber property is changed on the Control.")]
		public event EventHandler FloatNumberChanged;

		/// <summary>
		/// An event that is called when the value of the MinValue is changed. User can 
		///	respond to track this event in their UI
		/// </summary>
		[Category("Property Changed")]
		[Description("Event raised when the value of the MinValue property is changed on the Control.")]
		public event EventHandler MinValueChanged;

		/// <summary>
		/// An event that is called when the value of the MaxValue is changed. User can 
		///	respond to track this event in their UI
		/// </summary>
		[Category("Property Changed")]
		[Description("Event raised when the value of the MaxValue property is changed on the Control.")]
		public event EventHandler MaxValueChanged;

		/// <summary>
		/// An event that is called when the value of the AcceptNull is changed. User can 
		///	respond to track this event in their UI
		/// </summary>
		[Category("Property Changed")]
		[Description("Event raised when the value of the AcceptNull property is changed on the Control.")]
		public event EventHandler AcceptNullChanged;

		/// <summary>
		/// An event that is called when the value of the AllowHex is changed. User can 
		///	respond to track this event in their UI
		/// </summary>
		[Category("Property Changed")]
		[Description("Event raised when the value of the AllowHex property is changed on the Control.")]
		public event EventHandler AllowHexChanged;

		/// <summary>
		/// An event that is called when the value of the NumberType is changed. User can 
		///	respond to track this event in their UI
		/// </summary>
		[Category("Property Changed")]
		[Description("Event raised when the value of the NumberType property is changed on the Control.")]
		public event EventHandler NumberTypeChanged;

		/// <summary>
		/// A protected method called when number is changed
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnNumberChanged(EventArgs e)
		{
            NumberChanged?.Invoke(this, e);
			NotifyPropertyChanged("Number");
		}

		/// <summary>
		/// Typed or pasted text bypasses the Text setter, so the change is reported here.
		/// </summary>
		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			if (Modified)
				OnNumberChanged(e);
		}

		/// <summary>
		/// A protected method called when FloatNumber is changed
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnFloatNumberChanged(EventArgs e)
		{
            FloatNumberChanged?.Invoke(this, e);
		}

		/// <summary>
		/// A protected method called when MinValue is changed
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnMinValueChanged(EventArgs e)
		{
            MinValueChanged?.Invoke(this, e);
		}

		/// <summary>
		/// A protected method called when MaxValue is changed
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnMaxValueChanged(EventArgs e)
		{
            MaxValueChanged?.Invoke(this, e);
	   }

		/// <summary>
		/// A protected method called when AcceptNull is changed
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnAcceptNullChanged(EventArgs e)
		{
            AcceptNullChanged?.Invoke(this, e);
		}

		/// <summary>
		/// A protected method called when AllowHex is changed
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnAllowHexChanged(EventArgs e)
		{
            AllowHexChanged?.Invoke(this, e);
        }

		/// <summary>
		/// A protected method called when NumberType is changed
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnNumberTypeChanged(EventArgs e)
		{
            NumberTypeChanged?.Invoke(this, e);
		}

		#endregion

		/// <summary>
		/// This method will check if the string passed in can be converted 
		/// to the NumberType set for this control.  
		/// </summary>
		/// <param name="text">Text to validate</param>
		/// <param name="errString">On invalid conversion this method returns this error message</param>
		/// <returns>Returns true if the string could be converted else false</returns>
		protected virtual bool Validate( String text, out String errString )
		{
			sbyte sbyteval = 0;
			byte byteval = 0;
			short shortval = 0;
			ushort ushortval = 0;
			int intval = 0;
			uint uintval = 0;
			long longval = 0;
			ulong ulongval = 0;
			float singleval = 0;
			double doubleval = 0;
			decimal decimalval = new decimal();
			bool valid = false;

			if (allowHex)
				{
				// Decimal.ToInt64 and ToUInt64 in the hex error message below throw OverflowException
				// outside Int64.MinValue..UInt64.MaxValue, so the limits are narrowed first. The narrowed
				// values stay stored, so MinValue and MaxValue report them until NumberType is set
				// again.
				minValue = Math.Max(minValue, new decimal(Int64.MinValue));
				maxValue = Math.Min(maxValue, new decimal(UInt64.MaxValue));
				}

			errString = "";
			// Empty text is valid only with AcceptsNull, and then errString stays empty.
			if( !string.IsNullOrEmpty( text ) )
			{
				switch( typeCode )
				{
					// HexNumber accepts no sign and no "0x" prefix, so "0x1F" and "-1F" both fail.
					// A failed parse leaves the value at 0 and valid false.
					case NumericTextBoxType.SByte:
						//on SByte.Parse, text cannot be empty, null is allowed
						if (allowHex)
							valid = sbyte.TryParse(text, NumberStyles.HexNumber, null, out sbyteval);
						else
							valid  = sbyte.TryParse( text, out sbyteval );
						decimalval = (decimal)sbyteval;
						break;

					case NumericTextBoxType.Byte:
						//on Byte.Parse, text cannot be empty, null is allowed
						if (allowHex)
							valid = byte.TryParse(text, NumberStyles.HexNumber, null, out byteval);
						else
							valid  = byte.TryParse( text, out byteval );
						decimalval = (decimal)byteval;
						break;

					case NumericTextBoxType.Int16:
						//on Int16.Parse, text cannot be empty, null is allowed
						if (allowHex)
							valid = short.TryParse(text, NumberStyles.HexNumber, null, out shortval);
						else
							valid  = short.TryParse( text, out shortval );
						decimalval = (decimal)shortval;
						break;

					case NumericTextBoxType.UInt16:
						//on UInt16.Parse, text cannot be empty, null is allowed
						if (allowHex)
							valid = ushort.TryParse(text, NumberStyles.HexNumber, null, out ushortval);
						else
							valid  = ushort.TryParse( text, out ushortval );
						decimalval = (decimal)ushortval;
						break;

					case NumericTextBoxType.Int32:
						//on Int32.Parse, text cannot be empty, null is allowed
						if (allowHex)
							valid = int.TryParse(text, NumberStyles.HexNumber, null, out intval);
						else
							valid  = int.TryParse( text, out intval );
						decimalval = (decimal)intval;
						break;

					case NumericTextBoxType.Int64:
						//on Int64.Parse, text cannot be empty, null is allowed
						if (allowHex)
							valid = long.TryParse(text, NumberStyles.HexNumber, null, out longval);
						else
							valid  = long.TryParse( text, out longval );
						decimalval = (decimal)longval;
						break;

					case NumericTextBoxType.UInt32:
						//on UInt32.Parse, text cannot be empty, null is allowed
						if (allowHex)
							valid = uint.TryParse(text, NumberStyles.HexNumber, null, out uintval);
						else
							valid  = uint.TryParse( text, out uintval );
						decimalval = (decimal)uintval;
						break;

					case NumericTextBoxType.UInt64:
						//on UInt64.Parse, text cannot be empty, null is allowed
						if (allowHex)
							valid = ulong.TryParse(text, NumberStyles.HexNumber, null, out ulongval);
						else
							valid  = ulong.TryParse( text, out ulongval );
						decimalval = (decimal)ulongval;
						break;

					case NumericTextBoxType.Single:
						//on Single.Parse, text cannot be empty, null is allowed
						valid = Single.TryParse( text, out singleval );
						break;

					case NumericTextBoxType.Double:
						//on Double.Parse, text cannot be empty, null is allowed
						valid = double.TryParse( text, out doubleval );
						break;

					case NumericTextBoxType.Decimal:
						//on Decimal.Parse, text cannot be empty, null is allowed
						valid = decimal.TryParse( text, NumberStyles.Number | NumberStyles.AllowExponent, null, out decimalval );
						break;
				}
				// Single and Double are checked against the double limits; decimalval stays 0 for
				// them.
				if( typeCode == NumericTextBoxType.Single )
				{
					valid = valid && ((singleval >= minFloat) && (singleval <= maxFloat));
				}
				else if (typeCode == NumericTextBoxType.Double )
				{
					valid = valid && ((doubleval >= minFloat) && (doubleval <= maxFloat));
				}
				else
				{
					// For integer types, TryParse has already enforced the type's own range; this
					// adds the user's limits.
					valid = valid && ((decimalval >= minValue) && (decimalval <= maxValue));
				}

				// The message is built whenever text is present, but callers only show it when
				// valid is false.
				if (allowHex)
				{
					// Limits are printed as 64-bit values, so a negative limit shows in two's
					// complement: a limit of -128 appears as 0xFFFFFFFFFFFFFF80.
					errString = string.Format("Number must be between 0x{0:X} and 0x{1:X}",
						minValue > Int64.MaxValue ? (object)Decimal.ToUInt64(minValue) : Decimal.ToInt64(minValue),
						maxValue > Int64.MaxValue ? (object)Decimal.ToUInt64(maxValue) : Decimal.ToInt64(maxValue));
				}				
				else
				{
					errString = string.Format("Number must be between {0} and {1}", minValue, maxValue);
				}
			}
			else if( acceptNull )
			{
				valid = true;
			}
			else
			{
				errString = "Value cannot be empty or null!";
			}
			return( valid );
		}

		/// <summary>
		/// On Validating if the user's text is not valid then set e.Cancel = true
		///	to prevent focus changing from this control
		/// </summary>
		/// <param name="e"></param>
		protected override void OnValidating( CancelEventArgs e )
		{
			//Perform default validation stuff also
			base.OnValidating (e);

			//Perform field specific validation rules
			string errString;
			// Cancelling keeps focus in this control until the text validates.
			e.Cancel = !Validate( this.Text, out errString );
			
			//if the text was invalid then set outputs
			if ( e.Cancel )
			{
				errProvider.SetError( this, errString );
			}
			else
			{
				// An empty string removes the error icon.
				errProvider.SetError( this, "" );
			}
		}

		/// <summary>
		/// With these defaults, the type is Decimal with the full decimal range, so any decimal
		/// text passes until limits are set.
		/// </summary>
		private NumericTextBoxType typeCode = NumericTextBoxType.Decimal;
		private bool acceptNull = false;
		private bool allowHex = false;
		private decimal minValue = Decimal.MinValue;
		private decimal maxValue = Decimal.MaxValue;
		private decimal userMin = Decimal.MinValue;
		private decimal userMax = Decimal.MaxValue;
		private double minFloat = Double.MinValue;
		private double maxFloat = Double.MaxValue;

		/// <summary>
		///  Get and Set the number in the field
		/// </summary>
		[Browsable(false)]
		[Bindable(true)]
		public decimal Number
		{
			get
			{
				//Get Value
				string errString;
				// Parse below uses the same current culture and number styles as TryParse in
				// Validate, so it cannot throw once Validate has passed. Empty or invalid text
				// yields MinValue, not 0.
				if( !string.IsNullOrEmpty( this.Text ) 
					&& Validate( this.Text, out errString ) )
				{
					switch( typeCode )
					{
						case NumericTextBoxType.SByte:
							//if valid text return value else return 0
							if (allowHex)
								return (decimal)SByte.Parse(this.Text, NumberStyles.HexNumber);
							else
								return (decimal)SByte.Parse( this.Text );
						case NumericTextBoxType.Byte:
							//if valid text return value else return 0
							if (allowHex)
								return (decimal)Byte.Parse(this.Text, NumberStyles.HexNumber);
							else
								return (decimal)Byte.Parse( this.Text );
						case NumericTextBoxType.Int16:
							//if valid text return value else return 0
							if (allowHex)
								return (decimal)Int16.Parse(this.Text, NumberStyles.HexNumber);
							else
								return (decimal)Int16.Parse( this.Text );
						case NumericTextBoxType.UInt16:
							//if valid text return value else return 0
							if (allowHex)
								return (decimal)UInt16.Parse(this.Text, NumberStyles.HexNumber);
							else
								return (decimal)UInt16.Parse( this.Text );
						case NumericTextBoxType.Int32:
							//if valid text return value else return 0
							if (allowHex)
								return (decimal)Int32.Parse(this.Text, NumberStyles.HexNumber);
							else
								return (decimal)Int32.Parse( this.Text );
						case NumericTextBoxType.UInt32:
							//if valid text return value else return 0
							if (allowHex)
								return (decimal)UInt32.Parse(this.Text, NumberStyles.HexNumber);
							else
								return (decimal)UInt32.Parse( this.Text );
						case NumericTextBoxType.Int64:
							//if valid text return value else return 0
							if (allowHex)
								return (decimal)Int64.Parse(this.Text, NumberStyles.HexNumber);
							else
								return (decimal)Int64.Parse( this.Text );
						case NumericTextBoxType.UInt64:
							//if valid text return value else return 0
							if (allowHex)
								return (decimal)UInt64.Parse(this.Text, NumberStyles.HexNumber);
							else
								return (decimal)UInt64.Parse( this.Text );
						// Float types are read through FloatNumber instead.
						case NumericTextBoxType.Single:
						case NumericTextBoxType.Double:
							//return 0 in case of single or double data type
							return 0M;
						case NumericTextBoxType.Decimal:
						default:
							//if valid text return value else return 0
							return Decimal.Parse( this.Text, NumberStyles.Number | NumberStyles.AllowExponent );
					}
				}
				return( this.MinValue );
			}
			set
			{
				//set minValue and maxValue also in relation to this new numberType		
				switch( typeCode )
				{
					// Each Decimal.ToXxx conversion drops the fraction toward zero (2.7 becomes 2,
					// -1.9 becomes -1) and throws OverflowException when value lies outside the
					// chosen type. The resulting text then goes through the Text setter's
					// validation.
					case NumericTextBoxType.SByte:
						if (allowHex)
							this.Text = Decimal.ToSByte(value).ToString("X");
						else
							this.Text = Decimal.ToSByte(value).ToString();
						break;
					case NumericTextBoxType.Byte:
						if (allowHex)
							this.Text = Decimal.ToByte(value).ToString("X");
						else
							this.Text = Decimal.ToByte(value).ToString();
						break;
					case NumericTextBoxType.Int16:
						if (allowHex)
							this.Text = Decimal.ToInt16(value).ToString("X");
						else
							this.Text = Decimal.ToInt16(value).ToString();
						break;
					case NumericTextBoxType.UInt16:
						if (allowHex)
							this.Text = Decimal.ToUInt16(value).ToString("X");
						else
							this.Text = Decimal.ToUInt16(value).ToString(); 
						break;
					case NumericTextBoxType.Int32:
						if (allowHex)
							this.Text = Decimal.ToInt32(value).ToString("X");
						else
							this.Text = Decimal.ToInt32(value).ToString();
						break;
					case NumericTextBoxType.UInt32:
						if (allowHex)
							this.Text = Decimal.ToUInt32(value).ToString("X");
						else
							this.Text = Decimal.ToUInt32(value).ToString();
						break;
					case NumericTextBoxType.Int64:
						if (allowHex)
							this.Text = Decimal.ToInt64(value).ToString("X");
						else
							this.Text = Decimal.ToInt64(value).ToString();
						break;
					case NumericTextBoxType.UInt64:
						if (allowHex)
							this.Text = Decimal.ToUInt64(value).ToString("X");
						else
							this.Text = Decimal.ToUInt64(value).ToString();
						break;
					case NumericTextBoxType.Single:
						this.Text = Decimal.ToSingle(value).ToString("r");
						break;
					case NumericTextBoxType.Double:
						this.Text = Decimal.ToDouble(value).ToString("r");
						break;
					case NumericTextBoxType.Decimal:
					default:
						this.Text = value.ToString();
						break;
				}
			}
		}


		/// <summary>
		/// Same as the Number property except a double is used to extend the range to the double data type.
		/// A single or double value is stored here and the result returned. No knowledge of the data type
		/// within this control is required.
		/// </summary>
		[Browsable(false)]
		[Bindable(true)]
		public double FloatNumber
		{
			get
			{
				//Get Value
				string errString;
				if( !string.IsNullOrEmpty( this.Text ) 
					&& Validate( this.Text, out errString ) )
				{
					switch( typeCode )
					{
						case NumericTextBoxType.Single:
							//if valid text return value else return 0
							return float.Parse( this.Text );
						case NumericTextBoxType.Double:
							//if valid text return value else return 0
							return double.Parse( this.Text );
						// Integer and decimal types are read through Number instead.
						default:
							return 0d;
					}
				}
				// As with Number, empty or invalid text yields MinValue, here converted to double.
				return (double)this.MinValue;
			}
			set
			{
				// Writes base.Text directly, so this skips validation, the "0" substitution and
				// NumberChanged. Precision follows MaxLength, capped at 15 significant digits:
				// with MaxLength 8, 1234.56789 is shown as "1234.5679".
				base.Text = value.ToString("G" + Math.Min(this.MaxLength,15).ToString());
			
				OnFloatNumberChanged (new EventArgs());
				NotifyPropertyChanged("FloatNumber");
			}
		}

		/// <summary>
		/// Set and Get Minimum value
		/// </summary>
		[Category("Behavior"),
		Description("Minimum limit for value"),
		DefaultValue(typeof(decimal),"decimal.MinValue"),
		Bindable(true)]
		public decimal MinValue
		{
			get
			{
				return( minValue );
			}
			set
			{
				minValue = value;
				// userMin keeps the requested limit so a later NumberType change can reapply it.
				// minValue takes the value as is, even beyond the type's own range, until
				// NumberType is set again.
				userMin = value;

				// Every decimal fits within double's range, so this cast cannot overflow. Single
				// and Double are checked against this copy.
				minFloat = (double)value;
				
				OnMinValueChanged (new EventArgs());
			}
		}

		/// <summary>
		/// Set and Get Maximum value
		/// </summary>
		[Category("Behavior"),
		Description("Maximum limit for value"),
		DefaultValue(typeof(decimal),"decimal.MaxValue"),
		Bindable(true)]
		public decimal MaxValue
		{
			get
			{
				return( maxValue );
			}
			set
			{
				maxValue = value;
				// Same split as MinValue: userMax survives NumberType changes.
				userMax = value;
				maxFloat = (double)value;
				
				OnMaxValueChanged (new EventArgs());
			}
		}

		/// <summary>
		/// Set and Get NumberType
		/// </summary>
		[Category("Behavior"),
		Description("Controls what type of number format is valid"),
		DefaultValue(NumericTextBoxType.Decimal)]
		public NumericTextBoxType NumberType
		{
			get
			{
				return( typeCode );
			}
			set
			{
				// Only the limits of the new type's family are reset: decimal limits for integer
				// and decimal types, double limits for Single and Double. The user's MinValue and
				// MaxValue are then reapplied only where they narrow the range. For example, Byte
				// with MinValue 10 gives 10..255, while MinValue -5 leaves 0..255.
				typeCode = value;
				switch( typeCode )
				{
					case NumericTextBoxType.SByte:
						minValue = new decimal( SByte.MinValue );
						maxValue = new decimal( SByte.MaxValue );
						break;
					case NumericTextBoxType.Byte:
						minValue = new decimal( Byte.MinValue );
						maxValue = new decimal( Byte.MaxValue );
						break;
					case NumericTextBoxType.Int16:
						minValue = new decimal( Int16.MinValue );
						maxValue = new decimal( Int16.MaxValue );
						break;
					case NumericTextBoxType.UInt16:
						minValue = new decimal( UInt16.MinValue );
						maxValue = new decimal( UInt16.MaxValue );
						break;
					case NumericTextBoxType.Int32:
						minValue = new decimal( Int32.MinValue );
						maxValue = new decimal( Int32.MaxValue );
						break;
					case NumericTextBoxType.UInt32:
						minValue = new decimal( UInt32.MinValue );
						maxValue = new decimal( UInt32.MaxValue );
						break;
					case NumericTextBoxType.Int64:
						minValue = new decimal( Int64.MinValue );
						maxValue = new decimal( Int64.MaxValue );
						break;
					case NumericTextBoxType.UInt64:
						minValue = new decimal( UInt64.MinValue );
						maxValue = new decimal( UInt64.MaxValue );
						break;
					case NumericTextBoxType.Single:
						minFloat = (double) Single.MinValue;
						maxFloat = (double) Single.MaxValue;
						break;
					case NumericTextBoxType.Double:
						minFloat = Double.MinValue;
						maxFloat = Double.MaxValue;
						break;
					case NumericTextBoxType.Decimal:
					default:
						minValue = Decimal.MinValue;
						maxValue = Decimal.MaxValue;
						break;
				}

				//if the data type is single or double, allow user to limit range but only if needed
				if( (typeCode == NumericTextBoxType.Single) || (typeCode == NumericTextBoxType.Double) )
				{
					if( userMin != Decimal.MinValue && (double) userMin > minFloat ) minFloat = (double) userMin;
					if( userMax != Decimal.MaxValue && (double) userMax < maxFloat ) maxFloat = (double) userMax;
				}
				//else allow user to limit range if needed
				else
				{
					if( userMin > minValue ) minValue = userMin;
					if( userMax < maxValue ) maxValue = userMax;
				}
				OnNumberTypeChanged (new EventArgs());
			}
		}

		/// <summary>
		/// Allow the TextBox field to be empty
		/// </summary>
		[Category("Behavior"),
		Description("Allow empty string"),
		DefaultValue(false)]
		public bool AcceptsNull
		{
			get
			{
				return( acceptNull );
			}
			set
			{
				acceptNull = value;
				OnAcceptNullChanged (new EventArgs());
			}
		}

		/// <summary>
		/// Allow the TextBox field hexadecimal
		/// </summary>
		[Category("Behavior"),
		Description("Allow hexadecimal"),
		DefaultValue(false)]
		public bool AllowHex
		{
			get
			{
				return (allowHex);
			}
			set
			{
				allowHex = value;
				OnAllowHexChanged(new EventArgs());
			}
		}


	}

	/// <summary>
	/// Enum used to determine what will be valid input for the text box
	/// </summary>
	public enum NumericTextBoxType 
	{
		/// <summary>
		/// Allow anything that can go into data type SByte
		/// </summary>
		SByte,
		/// <summary>
		/// Allow anything that can go into data type Byte
		/// </summary>
		Byte,
		/// <summary>
		/// Allow anything that can go into data type Int16
		/// </summary>
		Int16,
		/// <summary>
		/// Allow anything that can go into data type UInt16
		/// </summary>
		UInt16,
		/// <summary>
		/// Allow anything that can go into data type Int32
		/// </summary>
		Int32,
		/// <summary>
		/// Allow anything that can go into data type UInt32
		/// </summary>
		UInt32,
		/// <summary>
		/// Allow anything that can go into data type Int64
		/// </summary>
		Int64,
		/// <summary>
		/// Allow anything that can go into data type UInt64
		/// </summary>
		UInt64,
		/// <summary>
		/// Allow anything that can go into data type Single
		/// </summary>
		Single,
		/// <summary>
		/// Allow anything that can go into data type Double
		/// </summary>
		Double,
		/// <summary>
		/// Allow anything that can go into data type Decimal
		/// </summary>
		Decimal
		}
}
