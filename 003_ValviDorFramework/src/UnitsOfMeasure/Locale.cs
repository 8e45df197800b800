/*
 * Names every unit a value can carry and groups those units by physical quantity, using the bits
 * of each enum value. Each UnitType value is its quantity's QuantityType value in the high byte
 * plus a unit index in the low byte. Masking a UnitType with QuantityType.Mask therefore yields
 * its quantity. The ConversionDelegate moves a value of one unit to or from the base unit of that
 * quantity, with the direction chosen by toBase.
 */
namespace ValviDor.Framework.UnitsOfMeasure
{
	/// <summary>
	/// Converts a value of the given unit type to or from the base unit of its quantity.
	/// </summary>
	internal delegate double ConversionDelegate(UnitType ut, double value, bool toBase);

	#region Enumerations
	/// <summary>
	/// Public enum holding all possible values for time based quantity types
	/// </summary>
	public enum QuantityType
	{
		/// <summary>
		/// DimensionlessRatio is zero, so any UnitType whose high byte is zero (only NoUnits here)
		/// masks to it.
		/// </summary>
		DimensionlessRatio = 0x0000,
		Frequency = 0x0100,
		Velocity = 0x0200,
		Length = 0x0300,
		Temperature = 0x0400,
		Pressure = 0x0500,
		Volume = 0x0600,
		Potential = 0x0700,
		Acceleration = 0x0800,
		Time = 0x0900,
		Rotation = 0x0A00,
		Gradient = 0x0B00,
		Torque = 0x0C00,
		Force = 0x0D00,
		Power = 0x0E00,
		Lambda = 0x0F00,
		Bitmask = 0x1000,
		VolumeFlowRate = 0x1100,
		Percentage = 0x1200,
		UserDefined = 0x1300,
		Current = 0x1400,

		/// <summary>
		/// Mask keeps only the high byte. For example, Knots (0x0207) &amp; 0xFF00 gives 0x0200,
		/// which is Velocity. It is not a quantity of its own.
		/// </summary>
		Mask = 0xFF00
	}

	/// <summary>
	/// Public enum holding all possible values for individual unit based types
	/// </summary>
	public enum UnitType
	{
		NoUnits = 0x0000,

		RevolutionsPerMinute = 0x0100,
		KiloRevolutionsPerMinute = 0x0101,
		RevolutionsPerSecond = 0x0102,
		Hertz = 0x0103,
		Kilohertz = 0x0104,
		DegreesPerSecond = 0x0105,
		RadiansPerSecond = 0x0106,
		GradiansPerSecond = 0x0107,

		MetersPerSecond = 0x0200,
		MilesPerHour = 0x0201,
		KilometersPerHour = 0x0202,
		FeetPerSecond = 0x0203,
		MillimetersPerSecond = 0x0204,
		InchesPerSecond = 0x0205,
		CentimetersPerSecond = 0x0206,
		Knots = 0x0207,

		Meters = 0x0300,
		Kilometers = 0x0301,
		Centimeters = 0x0302,
		Millimeters = 0x0303,
		Micrometers = 0x0304,
		Nanometers = 0x0305,
		NauticalMile = 0x0306,
		NauticalMileUK = 0x0307,
		Miles = 0x0308,
		Yards = 0x0309,
		Feet = 0x030A,
		Inches = 0x030B,

		Celsius = 0x0400,
		Fahrenheit = 0x0401,
		Kelvin = 0x0402,

		Bar = 0x0500,
		Millibar = 0x0501,
		PoundsPerSquareInch = 0x0502,
		KilogramsPerSquareCentimeter = 0x0503,
		InchesOfMercury = 0x0504,
		InchesOfWater = 0x0505,
		Pascals = 0x0506,
		Kilopascals = 0x0507,

		/// <summary>
		/// The absolute pressure units carry on the Pressure low-byte index after Kilopascals
		/// (0x0508 to 0x050F) instead of taking their own high byte, so masking them still yields
		/// Pressure.
		/// </summary>
		AbsBar = 0x0508,
		AbsMillibar = 0x0509,
		AbsPoundsPerSquareInch = 0x050A,
		AbsKilogramsPerSquareCentimeter = 0x050B,
		AbsInchesOfMercury = 0x050C,
		AbsInchesOfWater = 0x050D,
		AbsPascals = 0x050E,
		AbsKilopascals = 0x050F,

		Litres = 0x0600,
		CubicCentimeters = 0x0601,
		Gallons = 0x0602,
		GallonsUS = 0x0603,
		Millilitres = 0x0604,
		Microlitres = 0x0605,

		Voltage = 0x0700,
		Millivolts = 0x0701,
		Microvolts = 0x0702,
		Kilovolts = 0x0703,

		MetersPerSecondSquared = 0x0800,
		Gravity = 0x0801,
		FeetPerSecondSquared = 0x0802,
		CentimetersPerSecondSquared = 0x0803,

		Seconds = 0x0900,
		Minutes = 0x0901,
		Hours = 0x0902,
		Milliseconds = 0x0903,
		Microseconds = 0x0904,
		Nanoseconds = 0x0905,

		Degrees = 0x0A00,
		Radians = 0x0A01,
		Gradians = 0x0A02,

		DegreesPerMetre = 0x0B00,
		DegreesPerFoot = 0x0B01,

		NewtonMeters = 0x0C00,
		PoundForceInch = 0x0C01,
		PoundalFoot = 0x0C02,
		PoundForceFoot = 0x0C03,
		TonForceFoot = 0x0C04,

		Newtons = 0x0D00,
		OunceForce = 0x0D01,
		KilogramForce = 0x0D02,
		TonForce = 0x0D03,

		Watts = 0x0E00,
		Milliwatts = 0x0E01,
		Kilowatts = 0x0E02,
		Horsepower = 0x0E03,

		AirFuelRatio = 0x0F00,

		/// <summary>
		/// The fuel entries share high byte 0x0F with AirFuelRatio, so each of them masks to
		/// Lambda.
		/// </summary>
		Gasoline = 0x0F01,
		LiquefiedPetroleumGas = 0x0F02,
		Methanol = 0x0F03,
		Ethanol = 0x0F04,
		CompressedNaturalGas = 0x0F05,
		Diesel = 0x0F06,
		NitroMethane = 0x0F07,

		/// <summary>
		/// Bit, Percentage, UserDefined and the first unit of every group use index 0, so they are
		/// numerically equal to their QuantityType value.
		/// </summary>
		Bit = 0x1000,

		GallonsPerMinute = 0x1100,
		GallonsPerHour = 0x1101,
		GallonsPerSecond = 0x1102,
		GallonsPerMinuteUK = 0x1103,
		GallonsPerHourUK = 0x1104,
		GallonsPerSecondUK = 0x1105,
		LitresPerMinute = 0x1106,
		LitresPerHour = 0x1107,
		LitresPerSecond = 0x1108,

		Percentage = 0x1200,

		UserDefined = 0x1300,

		Amps = 0x1400,
		Milliamps = 0x1401,
		Microamps = 0x1402
	}
	#endregion
}
