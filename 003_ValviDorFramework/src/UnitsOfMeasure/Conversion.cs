/*
 * Converts a Double between a named unit and one base unit for each physical quantity, with one
 * static method per quantity and no shared state. Every method takes the same three arguments:
 * toBase true maps a value in unit ut into the base unit, and false maps a base value out into ut.
 * The base unit of each method is the case that returns the value unchanged. Converting between
 * two non-base units takes two calls: one with toBase true for the source unit, then one with
 * toBase false for the target. A unit that the chosen method does not list throws
 * ArgumentOutOfRangeException naming "ut", including units that belong to another quantity.
 */
using System;

namespace ValviDor.Framework.UnitsOfMeasure
{
    /// <summary>
    /// Base value conversion helper methods. Please do not use any method directly; 
    /// </summary>
    internal static class Conversion
    {
        #region Unit Conversion Members

        /// <summary>
        /// Ignores both ut and toBase and returns the value as given, for quantities that need no
        /// scaling.
        /// </summary>
        public static Double None(UnitType ut, Double value, Boolean toBase)
        {
            return value;
        }

        /// <summary>
        /// Base unit is revolutions per minute, and each case scales by how many RPM one unit
        /// equals. Example: 2 Hz with toBase gives 2 * 60 = 120 RPM, and 120 RPM from base gives
        /// 120 / 60 = 2.
        /// </summary>
        public static Double Frequency(UnitType ut, Double value, Boolean toBase)
        {
            switch (ut)
            {
                case UnitType.RevolutionsPerMinute:
                    return value;
                case UnitType.KiloRevolutionsPerMinute:
                    return toBase ? (value * 1000.0d) : (value / 1000.0d);
                // Revolutions per second and hertz share one branch because the code counts one
                // cycle as one revolution.
                case UnitType.RevolutionsPerSecond:
                case UnitType.Hertz:
                    return toBase ? (value * 60.0d) : (value / 60.0d);
                case UnitType.Kilohertz:
                    return toBase ? (value * 60000.0d) : (value / 60000.0d);
                case UnitType.DegreesPerSecond:
                    // One revolution is 360 degrees, so 360 °/s with toBase gives 360 * 60 / 360 =
                    // 60 RPM.
                    return toBase ? (value * 60.0d / 360.0d) : (value * 360.0d / 60.0d);
                case UnitType.RadiansPerSecond:
                    // One revolution is 2π radians, so 2π rad/s with toBase gives 60 RPM.
                    return toBase ? (value * 60.0d / (2.0d * Math.PI)) : (value * 2.0d * Math.PI / 60.0d);
                case UnitType.GradiansPerSecond:
                    // One revolution is 400 gradians, so 400 grad/s with toBase gives 60 RPM.
                    return toBase ? (value * 60.0d / 400.0d) : (value * 400.0d / 60.0d);
                default:
                    throw new ArgumentOutOfRangeException("ut");
            }
        }

        /// <summary>
        /// Base unit is metres. Each factor is metres per unit, multiplied in with toBase and
        /// divided out otherwise, so 250 cm gives 250 * 0.01 = 2.5 m.
        /// </summary>
        public static Double Length(UnitType ut, Double value, Boolean toBase)
        {
            switch (ut)
            {
                case UnitType.Meters:
                    return value;
                case UnitType.Kilometers:
                    return toBase ? (value * 1000.0d) : (value / 1000.0d);
                case UnitType.Centimeters:
                    return toBase ? (value * 0.01d) : (value / 0.01d);
                case UnitType.Millimeters:
                    return toBase ? (value * 0.001d) : (value / 0.001d);
                case UnitType.Micrometers:
                    return toBase ? (value * 0.000001d) : (value / 0.000001d);
                case UnitType.Nanometers:
                    return toBase ? (value * 0.000000001d) : (value / 0.000000001d);
                case UnitType.NauticalMile:
                    return toBase ? (value * 1852d) : (value / 1852d);
                // Uses 1853.184 m per mile, against the 1852 m of the NauticalMile case above.
                case UnitType.NauticalMileUK:
                    return toBase ? (value * 1853.184d) : (value / 1853.184d); // http://www.ordnancesurvey.co.uk/oswebsite/gps/information/coordinatesystemsinfo/guidecontents/guide4.html
                case UnitType.Miles:
                    return toBase ? (value * 1609.344d) : (value / 1609.344d);
                case UnitType.Yards:
                    return toBase ? (value * 0.9144d) : (value / 0.9144d);
                case UnitType.Feet:
                    return toBase ? (value * 0.3048d) : (value / 0.3048d);
                case UnitType.Inches:
                    return toBase ? (value * 0.0254d) : (value / 0.0254d);
                default:
                    throw new ArgumentOutOfRangeException("ut");
            }
        }

        /// <summary>
        /// Base unit is metres per second. Factors are either metres per unit or their reciprocal,
        /// which decides whether toBase multiplies or divides.
        /// </summary>
        public static Double Velocity(UnitType ut, Double value, Boolean toBase)
        {
            switch (ut)
            {
                case UnitType.MetersPerSecond:
                    return value;
                case UnitType.MilesPerHour:
                    // One mile per hour is 1609.344 m over 3600 s, so 10 mph gives about 4.4704
                    // m/s.
                    return toBase ? (value * 1609.344d / 3600.0d) : (value * 3600.0d / 1609.344d);
                case UnitType.KilometersPerHour:
                    // 1 m/s is 3.6 km/h, so 36 km/h with toBase divides to 10 m/s.
                    return toBase ? (value / 3.6d) : (value * 3.6d);
                case UnitType.FeetPerSecond:
                    return toBase ? (value * 0.3048d) : (value / 0.3048d);
                case UnitType.MillimetersPerSecond:
                    return toBase ? (value / 1000.0d) : (value * 1000.0d);
                case UnitType.InchesPerSecond:
                    // Inches go through millimetres: 25.4 mm per inch, then / 1000 to metres, so
                    // 100 in/s gives 2.54 m/s.
                    return toBase ? (value * 25.4d / 1000.0d) : (value * 1000.0d / 25.4d);
                case UnitType.CentimetersPerSecond:
                    return toBase ? (value / 100.0d) : (value * 100.0d);
                case UnitType.Knots:
                    // Uses 1853.184 m per hour, the same figure as the NauticalMileUK case in
                    // Length.
                    return toBase ? (value * 1853.184d / 3600.0d) : (value * 3600.0d / 1853.184d);
                default:
                    throw new ArgumentOutOfRangeException("ut");
            }
        }

        /// <summary>
        /// Base unit is Celsius. Unlike the other methods, the Fahrenheit and Kelvin branches add
        /// an offset, so they suit absolute temperatures; a temperature difference passed through
        /// them would gain the offset as well.
        /// </summary>
        public static Double Temperature(UnitType ut, Double value, Boolean toBase)
        {
            switch (ut)
            {
                case UnitType.Celsius:
                    return value;
                case UnitType.Fahrenheit:
                    // The offset comes off before scaling on the way in and goes on after scaling
                    // on the way out, so 212 °F gives (212 - 32) / 1.8 = 100 °C and back again.
                    return toBase ? ((value - 32.0d) / 1.8d) : (value * 1.8d + 32.0d);
                case UnitType.Kelvin:
                    // Kelvin differs from Celsius only by the offset, so 0 K gives -273.15 °C.
                    return toBase ? (value - 273.15d) : (value + 273.15d);
                default:
                    throw new ArgumentOutOfRangeException("ut");
            }
        }

        /// <summary>
        /// Base unit is bar. The plain units only scale, while each Abs unit also subtracts 1.01325
        /// bar on the way in. Base values are therefore relative to that 1.01325 bar, and an Abs
        /// reading equal to it maps to 0.
        /// </summary>
        public static Double Pressure(UnitType ut, Double value, Boolean toBase)
        {
            switch (ut)
            {
                case UnitType.Bar:
                    return value;
                case UnitType.Millibar:
                    return toBase ? (value / 1000.0d) : (value * 1000.0d);
                case UnitType.PoundsPerSquareInch:
                    // Factor is bar per psi, so 100 psi gives 6.89475728 bar.
                    return toBase ? (value * 0.0689475728d) : (value / 0.0689475728d);
                case UnitType.KilogramsPerSquareCentimeter:
                    return toBase ? (value * 0.980665d) : (value / 0.980665d);
                case UnitType.InchesOfMercury:
                    return toBase ? (value * 0.033863886667d) : (value / 0.033863886667d);
                case UnitType.InchesOfWater:
                    return toBase ? (value * 0.0024908890833d) : (value / 0.0024908890833d);
                case UnitType.Pascals:
                    // 1 bar is 100000 Pa, so 250000 Pa gives 2.5 bar.
                    return toBase ? (value / 100000d) : (value * 100000d);
                case UnitType.Kilopascals:
                    return toBase ? (value / 100d) : (value * 100d);
                case UnitType.AbsBar:
                    // Example: 2.01325 AbsBar with toBase gives 1.0 in base, and 1.0 from base
                    // gives 2.01325 back.
                    return toBase ? (value - 1.01325d) : (value + 1.01325d);
                case UnitType.AbsMillibar:
                    // Scaling comes first and the offset second on the way in, and the reverse on
                    // the way out, so the 1.01325 is always applied in bar. 1013.25 AbsMillibar
                    // maps to 0.
                    return toBase ? (value / 1000.0d - 1.01325d) : ((value + 1.01325d) * 1000.0d);
                case UnitType.AbsPoundsPerSquareInch:
                    // With toBase, 14.7 AbsPoundsPerSquareInch gives 14.7 * 0.0689475728 -
                    // 1.01325, about 0.00028 in base.
                    return toBase ? (value * 0.0689475728d - 1.01325d) : ((value + 1.01325d) / 0.0689475728d);
                case UnitType.AbsKilogramsPerSquareCentimeter:
                    return toBase ? (value * 0.980665d - 1.01325d) : ((value + 1.01325d) / 0.980665d);
                case UnitType.AbsInchesOfMercury:
                    return toBase ? (value * 0.033863886667d - 1.01325d) : ((value + 1.01325d) / 0.033863886667d);
                case UnitType.AbsInchesOfWater:
                    return toBase ? (value * 0.0024908890833d - 1.01325d) : ((value + 1.01325d) / 0.0024908890833d);
                case UnitType.AbsPascals:
                    // Same ordering as the other Abs cases: 201325 AbsPascals gives 2.01325 -
                    // 1.01325 = 1.0.
                    return toBase ? (value / 100000d - 1.01325d) : ((value + 1.01325d) * 100000d);
                case UnitType.AbsKilopascals:
                    return toBase ? (value / 100d - 1.01325d) : ((value + 1.01325d) * 100d);
                default:
                    throw new ArgumentOutOfRangeException("ut");
            }
        }

        /// <summary>
        /// Base unit is litres. Gallons uses 4.54609 L and GallonsUS uses 3.785411784 L, so the two
        /// gallon units give different results for the same value.
        /// </summary>
        public static Double Volume(UnitType ut, Double value, Boolean toBase)
        {
            switch (ut)
            {
                case UnitType.Litres:
                    return value;
                // Cubic centimetres and millilitres use the same factor of 1000 per litre.
                case UnitType.CubicCentimeters:
                    return toBase ? (value / 1000d) : (value * 1000d);
                case UnitType.Gallons:
                    return toBase ? (value * 4.54609d) : (value / 4.54609d);
                case UnitType.GallonsUS:
                    return toBase ? (value * 3.785411784d) : (value / 3.785411784d);
                case UnitType.Millilitres:
                    return toBase ? (value / 1000d) : (value * 1000d);
                case UnitType.Microlitres:
                    return toBase ? (value / 1000000d) : (value * 1000000d);
                default:
                    throw new ArgumentOutOfRangeException("ut");
            }
        }

        /// <summary>
        /// Base unit is volts. The prefixed units scale by powers of 1000, so 2500 mV gives 2.5 V.
        /// </summary>
        public static Double Potential(UnitType ut, Double value, Boolean toBase)
        {
            switch (ut)
            {
                case UnitType.Voltage:
                    return value;
                case UnitType.Millivolts:
                    return toBase ? (value / 1000.0d) : (value * 1000.0d);
                case UnitType.Microvolts:
                    return toBase ? (value / 1000000.0d) : (value * 1000000.0d);
                case UnitType.Kilovolts:
                    return toBase ? (value * 1000.0d) : (value / 1000.0d);

                default:
                    throw new ArgumentOutOfRangeException("ut");
            }
        }

        /// <summary>
        /// Base unit is metres per second squared.
        /// </summary>
        public static Double Acceleration(UnitType ut, Double value, Boolean toBase)
        {
            switch (ut)
            {
                case UnitType.MetersPerSecondSquared:
                    return value;
                case UnitType.Gravity:
                    // Factor 9.80665 m/s² per g, so 2 g with toBase gives 19.6133 m/s².
                    return toBase ? (value * 9.80665d) : (value / 9.80665d);
                case UnitType.FeetPerSecondSquared:
                    return toBase ? (value * 0.3048d) : (value / 0.3048d);
                case UnitType.CentimetersPerSecondSquared:
                    return toBase ? (value / 100.0d) : (value * 100.0d);
                default:
                    throw new ArgumentOutOfRangeException("ut");
            }
        }

        /// <summary>
        /// Base unit is seconds, so 1.5 hours with toBase gives 5400 s and 250 ms gives 0.25 s.
        /// </summary>
        public static Double Time(UnitType ut, Double value, Boolean toBase)
        {
            switch (ut)
            {
                case UnitType.Seconds:
                    return value;
                case UnitType.Minutes:
                    return toBase ? (value * 60.0d) : (value / 60.0d);
                case UnitType.Hours:
                    return toBase ? (value * 3600.0d) : (value / 3600.0d);
                case UnitType.Milliseconds:
                    return toBase ? (value / 1000.0d) : (value * 1000.0d);
                case UnitType.Microseconds:
                    return toBase ? (value / 1000000.0d) : (value * 1000000.0d);
                case UnitType.Nanoseconds:
                    // 1e9 is still exact in a Double, so 1 s from base gives 1000000000 ns.
                    return toBase ? (value / 1000000000.0d) : (value * 1000000000.0d);
                default:
                    throw new ArgumentOutOfRangeException("ut");
            }
        }

        /// <summary>
        /// Base unit is degrees.
        /// </summary>
        public static Double Rotation(UnitType ut, Double value, Boolean toBase)
        {
            switch (ut)
            {
                case UnitType.Degrees:
                    return value;
                case UnitType.Radians:
                    // toBase multiplies radians by 180/π, so π rad gives 180 degrees; going out
                    // multiplies by π/180.
                    return toBase ? (value * (180.0d / Math.PI)) : (value * (Math.PI / 180.0d));
                case UnitType.Gradians:
                    // 400 gradians make 360 degrees, so 100 grad with toBase gives 90 degrees.
                    return toBase ? (value * (360.0d / 400.0d)) : (value * (400.0d / 360.0d));
                default:
                    throw new ArgumentOutOfRangeException("ut");
            }
        }

        /// <summary>
        /// Base unit is degrees per metre. 3.28 is taken as feet per metre, so 1 °/ft gives 3.28
        /// °/m.
        /// </summary>
        public static Double Gradient(UnitType ut, Double value, Boolean toBase)
        {
            switch (ut)
            {
                case UnitType.DegreesPerMetre:
                    return value;
                case UnitType.DegreesPerFoot:
                    // Going out divides by the same factor, so 6.56 °/m from base gives 2 °/ft.
                    return toBase ? (value * 3.28d) : (value / 3.28d);
                default:
                    throw new ArgumentOutOfRangeException("ut");
            }
        }

        /// <summary>
        /// Base unit is newton metres, and each factor is Nm per unit, so 10 lbf·ft with toBase
        /// gives 13.5582 Nm.
        /// </summary>
        public static Double Torque(UnitType ut, Double value, Boolean toBase)
        {
            switch (ut)
            {
                case UnitType.NewtonMeters:
                    return value;
                case UnitType.PoundForceInch:
                    return toBase ? (value * 0.112985d) : (value / 0.112985d);
                case UnitType.PoundalFoot:
                    return toBase ? (value * 0.04214d) : (value / 0.04214d);
                case UnitType.PoundForceFoot:
                    return toBase ? (value * 1.35582d) : (value / 1.35582d);
                case UnitType.TonForceFoot:
                    return toBase ? (value * 3037.03d) : (value / 3037.03d);
                default:
                    throw new ArgumentOutOfRangeException("ut");
            }
        }

        /// <summary>
        /// Base unit is newtons. Each factor is newtons per unit, so 3 kgf gives 29.41995 N.
        /// </summary>
        public static Double Force(UnitType ut, Double value, Boolean toBase)
        {
            switch (ut)
            {
                case UnitType.Newtons:
                    return value;
                case UnitType.OunceForce:
                    return toBase ? (value * 0.278014d) : (value / 0.278014d);
                case UnitType.KilogramForce:
                    return toBase ? (value * 9.80665d) : (value / 9.80665d);
                case UnitType.TonForce:
                    return toBase ? (value * 9964d) : (value / 9964d);
                default:
                    throw new ArgumentOutOfRangeException("ut");
            }
        }

        /// <summary>
        /// Base unit is watts, so 100 hp with toBase gives 74569.987 W and 500 mW gives 0.5 W.
        /// </summary>
        public static Double Power(UnitType ut, Double value, Boolean toBase)
        {
            switch (ut)
            {
                case UnitType.Watts:
                    return value;
                case UnitType.Milliwatts:
                    return toBase ? (value / 1000.0d) : (value * 1000.0d);
                case UnitType.Kilowatts:
                    return toBase ? (value * 1000.0d) : (value / 1000.0d);
                case UnitType.Horsepower:
                    return toBase ? (value * 745.69987d) : (value / 745.69987d);
                default:
                    throw new ArgumentOutOfRangeException("ut");
            }
        }

        /// <summary>
        /// Base unit is an air-fuel ratio. A value in a fuel unit is multiplied by that fuel's
        /// factor going in and divided coming out. For example, 1.0 in Gasoline gives 14.7, and a
        /// ratio of 9.0 read out as Ethanol gives 1.0.
        /// </summary>
        public static Double Lambda(UnitType ut, Double value, Boolean toBase)
        {
            switch (ut)
            {
                case UnitType.AirFuelRatio:
                    return value;
                case UnitType.Gasoline:
                    return toBase ? (value * 14.7d) : (value / 14.7d);
                case UnitType.LiquefiedPetroleumGas:
                    return toBase ? (value * 15.5d) : (value / 15.5d);
                case UnitType.Methanol:
                    return toBase ? (value * 6.4d) : (value / 6.4d);
                case UnitType.Ethanol:
                    return toBase ? (value * 9.0d) : (value / 9.0d);
                case UnitType.CompressedNaturalGas:
                    return toBase ? (value * 17.2d) : (value / 17.2d);
                case UnitType.Diesel:
                    return toBase ? (value * 14.6d) : (value / 14.6d);
                case UnitType.NitroMethane:
                    return toBase ? (value * 1.7d) : (value / 1.7d);
                default:
                    throw new ArgumentOutOfRangeException("ut");
            }
        }

        /// <summary>
        /// Metric Litres Per Minute = 3.785L / GPM
        /// U.S. Gallons Per Hour = 3.785L / (GPM / 3.785 / 60)
        /// U.K. Gallons Per Hour = 3.785 / 0.833L / (GPM / 3.785 / 0.833 / 60)
        /// </summary>
        public static Double VolumeFlowRate(UnitType ut, Double value, Boolean toBase)
        {
            // Base unit is gallons per minute on the 3.785-litre gallon used in the summary. UK
            // gallon cases scale by 0.833, and litre cases by 3.785.
            switch (ut)
            {
                case UnitType.GallonsPerMinute:
                    return value;
                case UnitType.GallonsPerHour:
                    // 60 minutes per hour, so 120 GPH with toBase gives 2 GPM.
                    return toBase ? (value / 60.0d) : (value * 60.0d);
                case UnitType.GallonsPerSecond:
                    return toBase ? (value * 60.0d) : (value / 60.0d);
                case UnitType.GallonsPerMinuteUK:
                    // toBase divides by 0.833, so 10 UK gallons per minute gives about 12.005 GPM.
                    return toBase ? (value / 0.833d) : (value * 0.833d);
                case UnitType.GallonsPerHourUK:
                    // 49.98 is 0.833 * 60, the factor the outward branch multiplies by, so 49.98
                    // UK gallons per hour gives 1 GPM.
                    return toBase ? (value / 49.98d) : (value * 0.833d * 60.0d);
                case UnitType.GallonsPerSecondUK:
                    // Evaluates left to right as (value / 0.833) * 60, so 1 UK gallon per second
                    // gives about 72.03 GPM.
                    return toBase ? (value / 0.833d * 60.0d) : (value * 0.833d / 60.0d);
                case UnitType.LitresPerMinute:
                    // 3.785 litres per gallon, so 37.85 L/min with toBase gives 10 GPM.
                    return toBase ? (value / 3.785d) : (value * 3.785d);
                case UnitType.LitresPerHour:
                    // The parentheses divide by the whole product 227.1, so 227.1 L/h gives 1 GPM.
                    // Without them, the result would be multiplied by 60 instead.
                    return toBase ? (value / (3.785d * 60.0d)) : (value * 3.785d * 60.0d);
                case UnitType.LitresPerSecond:
                    // Evaluates left to right as (value / 3.785) * 60, so 1 L/s gives about 15.85
                    // GPM.
                    return toBase ? (value / 3.785d * 60.0d) : (value * 3.785d / 60.0d);
                default:
                    throw new ArgumentOutOfRangeException("ut");
            }
        }

        /// <summary>
        /// Base unit is amps, so 250 mA with toBase gives 0.25 A and 0.002 A from base gives 2000
        /// µA.
        /// </summary>
        public static Double Current(UnitType ut, Double value, Boolean toBase)
        {
            switch (ut)
            {
                case UnitType.Amps:
                    return value;
                case UnitType.Milliamps:
                    return toBase ? (value / 1000.0d) : (value * 1000.0d);
                case UnitType.Microamps:
                    return toBase ? (value / 1000000.0d) : (value * 1000000.0d);
                default:
                    throw new ArgumentOutOfRangeException("ut");
            }
        }

        #endregion
    }
}
