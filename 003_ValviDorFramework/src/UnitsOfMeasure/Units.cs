/*
 * Maps units of measure between their enum values, their definition-file spellings and their
 * display labels, and converts values between units of one quantity. A single static table drives
 * spelling lookup, labels and unit lists. A unit's quantity is read from the bits of its UnitType
 * under QuantityType.Mask, and that quantity picks the Conversion delegate that Convert uses. An
 * instance holds one UnitType, plus the raw text when it was parsed from an unrecognised spelling;
 * that text then takes over both output strings. UnitItem carries one table row's type and label
 * for the lists offered to the user.
 */
using System;
using System.Collections.Generic;

namespace ValviDor.Framework.UnitsOfMeasure
{
    /// <summary>
    /// A unit of measure: its UnitType, its spelling in definition files (the units part of a
    /// scaling name, such as "rpm" in RPM-0.1rpm) and conversion to the other units of the same
    /// quantity through the Conversion tables.
    /// </summary>
    [Serializable]
    public class Units
    {
        /// <summary>
        /// Each unit with its file spelling and, where it differs, its display label.
        /// </summary>
        private static readonly UnitInfo[] _table = new UnitInfo[]
        {
            new UnitInfo(UnitType.NoUnits, ""),
            new UnitInfo(UnitType.RevolutionsPerMinute, "rpm"),
            new UnitInfo(UnitType.KiloRevolutionsPerMinute, "krpm"),
            new UnitInfo(UnitType.RevolutionsPerSecond, "rps"),
            new UnitInfo(UnitType.Hertz, "Hz"),
            new UnitInfo(UnitType.Kilohertz, "kHz"),
            new UnitInfo(UnitType.DegreesPerSecond, "deg/s", "°/s"),
            new UnitInfo(UnitType.RadiansPerSecond, "rad/s"),
            new UnitInfo(UnitType.GradiansPerSecond, "grad/s"),
            new UnitInfo(UnitType.MetersPerSecond, "m/s"),
            new UnitInfo(UnitType.MilesPerHour, "mph"),
            new UnitInfo(UnitType.KilometersPerHour, "km/h"),
            new UnitInfo(UnitType.FeetPerSecond, "ft/s"),
            new UnitInfo(UnitType.MillimetersPerSecond, "mm/s"),
            new UnitInfo(UnitType.InchesPerSecond, "in/s"),
            new UnitInfo(UnitType.CentimetersPerSecond, "cm/s"),
            new UnitInfo(UnitType.Knots, "kn"),
            new UnitInfo(UnitType.Meters, "m"),
            new UnitInfo(UnitType.Kilometers, "km"),
            new UnitInfo(UnitType.Centimeters, "cm"),
            new UnitInfo(UnitType.Millimeters, "mm"),
            new UnitInfo(UnitType.Micrometers, "um", "µm"),
            new UnitInfo(UnitType.Nanometers, "nm"),
            new UnitInfo(UnitType.NauticalMile, "nmi"),
            new UnitInfo(UnitType.NauticalMileUK, "nmiUK"),
            new UnitInfo(UnitType.Miles, "mi"),
            new UnitInfo(UnitType.Yards, "yd"),
            new UnitInfo(UnitType.Feet, "ft"),
            new UnitInfo(UnitType.Inches, "in"),
            new UnitInfo(UnitType.Celsius, "degC", "°C"),
            new UnitInfo(UnitType.Fahrenheit, "degF", "°F"),
            new UnitInfo(UnitType.Kelvin, "K"),
            new UnitInfo(UnitType.Bar, "bar"),
            new UnitInfo(UnitType.Millibar, "mbar"),
            new UnitInfo(UnitType.PoundsPerSquareInch, "psi"),
            new UnitInfo(UnitType.KilogramsPerSquareCentimeter, "kg/cm2", "kg/cm²"),
            new UnitInfo(UnitType.InchesOfMercury, "inHg"),
            new UnitInfo(UnitType.InchesOfWater, "inH2O"),
            new UnitInfo(UnitType.Pascals, "Pa"),
            new UnitInfo(UnitType.Kilopascals, "kPa"),
            new UnitInfo(UnitType.AbsBar, "bara"),
            new UnitInfo(UnitType.AbsMillibar, "mbara"),
            new UnitInfo(UnitType.AbsPoundsPerSquareInch, "psia"),
            new UnitInfo(UnitType.AbsKilogramsPerSquareCentimeter, "kg/cm2a", "kg/cm² a"),
            new UnitInfo(UnitType.AbsInchesOfMercury, "inHga"),
            new UnitInfo(UnitType.AbsInchesOfWater, "inH2Oa"),
            new UnitInfo(UnitType.AbsPascals, "Paa", "Pa a"),
            new UnitInfo(UnitType.AbsKilopascals, "kPaa", "kPa a"),
            new UnitInfo(UnitType.Litres, "l"),
            new UnitInfo(UnitType.CubicCentimeters, "cc"),
            new UnitInfo(UnitType.Gallons, "gal"),
            new UnitInfo(UnitType.GallonsUS, "galUS", "gal US"),
            new UnitInfo(UnitType.Millilitres, "ml"),
            new UnitInfo(UnitType.Microlitres, "ul", "µl"),
            new UnitInfo(UnitType.Voltage, "V"),
            new UnitInfo(UnitType.Millivolts, "mV"),
            new UnitInfo(UnitType.Microvolts, "uV", "µV"),
            new UnitInfo(UnitType.Kilovolts, "kV"),
            new UnitInfo(UnitType.MetersPerSecondSquared, "m/s2", "m/s²"),
            new UnitInfo(UnitType.Gravity, "g"),
            new UnitInfo(UnitType.FeetPerSecondSquared, "ft/s2", "ft/s²"),
            new UnitInfo(UnitType.CentimetersPerSecondSquared, "cm/s2", "cm/s²"),
            new UnitInfo(UnitType.Seconds, "s"),
            new UnitInfo(UnitType.Minutes, "min"),
            new UnitInfo(UnitType.Hours, "h"),
            new UnitInfo(UnitType.Milliseconds, "ms"),
            new UnitInfo(UnitType.Microseconds, "us", "µs"),
            new UnitInfo(UnitType.Nanoseconds, "ns"),
            new UnitInfo(UnitType.Degrees, "deg", "°"),
            new UnitInfo(UnitType.Radians, "rad"),
            new UnitInfo(UnitType.Gradians, "grad"),
            new UnitInfo(UnitType.DegreesPerMetre, "deg/m", "°/m"),
            new UnitInfo(UnitType.DegreesPerFoot, "deg/ft", "°/ft"),
            new UnitInfo(UnitType.NewtonMeters, "Nm"),
            new UnitInfo(UnitType.PoundForceInch, "lbfin", "lbf in"),
            new UnitInfo(UnitType.PoundalFoot, "pdlft", "pdl ft"),
            new UnitInfo(UnitType.PoundForceFoot, "lbfft", "lbf ft"),
            new UnitInfo(UnitType.TonForceFoot, "tonfft", "tonf ft"),
            new UnitInfo(UnitType.Newtons, "N"),
            new UnitInfo(UnitType.OunceForce, "ozf"),
            new UnitInfo(UnitType.KilogramForce, "kgf"),
            new UnitInfo(UnitType.TonForce, "tonf"),
            new UnitInfo(UnitType.Watts, "W"),
            new UnitInfo(UnitType.Milliwatts, "mW"),
            new UnitInfo(UnitType.Kilowatts, "kW"),
            new UnitInfo(UnitType.Horsepower, "hp"),
            new UnitInfo(UnitType.AirFuelRatio, "AFR"),
            new UnitInfo(UnitType.Gasoline, "lamGas", "lambda gasoline"),
            new UnitInfo(UnitType.LiquefiedPetroleumGas, "lamLPG", "lambda LPG"),
            new UnitInfo(UnitType.Methanol, "lamMeth", "lambda methanol"),
            new UnitInfo(UnitType.Ethanol, "lamEth", "lambda ethanol"),
            new UnitInfo(UnitType.CompressedNaturalGas, "lamCNG", "lambda CNG"),
            new UnitInfo(UnitType.Diesel, "lamDiesel", "lambda diesel"),
            new UnitInfo(UnitType.NitroMethane, "lamNitro", "lambda nitromethane"),
            new UnitInfo(UnitType.Bit, "bit"),
            new UnitInfo(UnitType.GallonsPerMinute, "gpm"),
            new UnitInfo(UnitType.GallonsPerHour, "gph"),
            new UnitInfo(UnitType.GallonsPerSecond, "gps"),
            new UnitInfo(UnitType.GallonsPerMinuteUK, "gpmUK", "gpm UK"),
            new UnitInfo(UnitType.GallonsPerHourUK, "gphUK", "gph UK"),
            new UnitInfo(UnitType.GallonsPerSecondUK, "gpsUK", "gps UK"),
            new UnitInfo(UnitType.LitresPerMinute, "l/min"),
            new UnitInfo(UnitType.LitresPerHour, "l/h"),
            new UnitInfo(UnitType.LitresPerSecond, "l/s"),
            new UnitInfo(UnitType.Percentage, "%"),
            new UnitInfo(UnitType.UserDefined, ""),
            new UnitInfo(UnitType.Amps, "A"),
            new UnitInfo(UnitType.Milliamps, "mA"),
            new UnitInfo(UnitType.Microamps, "uA", "µA"),
        };

        /// <summary>
        /// A table row. Parsing and ToDefString use spelling, while ToString and GetUnitCollection
        /// use label.
        /// </summary>
        private struct UnitInfo
        {
            public UnitType type; public string spelling, label;
            /// <summary>
            /// A null display makes the label equal to the spelling, so only rows whose shown text
            /// differs pass a third argument, for example degC shown as °C.
            /// </summary>
            public UnitInfo(UnitType ut, string spell, string display = null) { type = ut; spelling = spell; label = display ?? spell; }
        }

        private UnitType _unitType;
        /// <summary>
        /// The spelling of a user-defined unit, kept so that it is written back unchanged.
        /// </summary>
        private string _text;

        public Units(UnitType ut)
        {
            // Going through SetUnit leaves _text null, so both output strings come from the table
            // row for ut.
            SetUnit(ut);
        }

        public Units(Units src)
        {
            // Copies the raw text as well, so a user-defined unit keeps its spelling in the copy.
            _unitType = src._unitType;
            _text = src._text;
        }

        /// <summary>
        /// Takes the unit from its file spelling, matching case first exactly and then ignoring
        /// it. An unknown spelling becomes a user-defined unit that keeps the text.
        /// </summary>
        public Units(string text)
        {
            // Null becomes empty and surrounding spaces are dropped before matching, so " rpm "
            // parses as RevolutionsPerMinute.
            text = (text ?? string.Empty).Trim();
            // The exact match comes first because Nm (torque) and nm (length) differ only in case.
            // An ignore-case search alone would return nm for both, since Nanometers comes earlier
            // in the table.
            int index = Array.FindIndex(_table, e => e.spelling == text);
            if (index < 0)
                index = Array.FindIndex(_table, e => string.Equals(e.spelling, text, StringComparison.OrdinalIgnoreCase));
            // FindIndex returns the first hit, so rows that share a spelling (NoUnits and
            // UserDefined share theirs) resolve to the earlier row. UserDefined is therefore set
            // only by the else branch.
            if (index > -1)
                SetUnit(_table[index].type);
            else
            {
                _unitType = UnitType.UserDefined;
                // The trimmed text is kept so that ToDefString and ToString return it unchanged
                // instead of a table row's strings.
                _text = text;
            }
        }

        public QuantityType QuantityType
        {
            // Keeps only the UnitType bits under QuantityType.Mask; two units report the same
            // quantity when those bits agree.
            get { return (QuantityType)((int)_unitType & (int)QuantityType.Mask); }
        }

        public UnitType GetUnitType()
        {
            return _unitType;
        }

        /// <summary>
        /// Switches to another unit without converting any value.
        /// </summary>
        public void SetUnit(UnitType ut)
        {
            _unitType = ut;
            // Clearing _text drops any user-defined spelling, so a unit switched away from
            // UserDefined, or even back to it, prints from the table.
            _text = null;
        }

        /// <summary>
        /// Compares the exact unit. IsUnitQuantity tests only the quantity, so Meters and Feet
        /// differ here but match there.
        /// </summary>
        public bool IsUnitType(UnitType ut)
        {
            return _unitType == ut;
        }

        public bool IsQuantity(QuantityType qt)
        {
            return QuantityType == qt;
        }

        /// <summary>
        /// True when ut measures the same quantity as this unit.
        /// </summary>
        public bool IsUnitQuantity(UnitType ut)
        {
            // Applies the same mask test as the QuantityType property to ut, so every unit counts
            // as belonging to its own quantity.
            return ((int)ut & (int)QuantityType.Mask) == (int)QuantityType;
        }

        /// <summary>
        /// Converts value from this unit to the unit to, through the quantity's base unit.
        /// </summary>
        public double Convert(UnitType to, double value)
        {
            // The delegate is chosen from this unit's quantity alone; to is passed to the same
            // delegate without checking that it has the same quantity.
            ConversionDelegate conversion = GetConversion(QuantityType);
            // The inner call (true) takes value from this unit to the quantity's base unit, and
            // the outer call (false) takes that result from the base unit to to. For example,
            // Celsius to Fahrenheit makes two calls of Conversion.Temperature.
            return conversion(to, conversion(_unitType, value, true), false);
        }

        /// <summary>
        /// The units of the same quantity.
        /// </summary>
        public List<UnitItem> GetUnitCollection()
        {
            var list = new List<UnitItem>();
            foreach (UnitInfo info in _table)
            {
                // Filters the table by quantity, so the list keeps table order, includes this unit
                // itself, and carries display labels rather than file spellings.
                if (IsUnitQuantity(info.type))
                    list.Add(new UnitItem(info.type, info.label));
            }
            return list;
        }

        /// <summary>
        /// The spelling used in definition files; empty for no units.
        /// </summary>
        public string ToDefString()
        {
            // A user-defined text wins over the table; otherwise the spelling comes from the row
            // that Find returns.
            return _text ?? Find(_unitType).spelling;
        }

        /// <summary>
        /// The label shown beside a value.
        /// </summary>
        public override string ToString()
        {
            // Works like ToDefString but returns the label, so Micrometers is written um but shown
            // µm.
            return _text ?? Find(_unitType).label;
        }

        private static UnitInfo Find(UnitType ut)
        {
            // FindIndex gives -1 for a type that has no row, and Math.Max turns that into 0, so
            // such a type falls back to the first row, NoUnits.
            return _table[Math.Max(0, Array.FindIndex(_table, e => e.type == ut))];
        }

        private static ConversionDelegate GetConversion(QuantityType qt)
        {
            // Maps each listed quantity to its Conversion delegate; any other quantity gets
            // Conversion.None.
            switch (qt)
            {
                case QuantityType.Frequency: return Conversion.Frequency;
                case QuantityType.Velocity: return Conversion.Velocity;
                case QuantityType.Length: return Conversion.Length;
                case QuantityType.Temperature: return Conversion.Temperature;
                case QuantityType.Pressure: return Conversion.Pressure;
                case QuantityType.Volume: return Conversion.Volume;
                case QuantityType.Potential: return Conversion.Potential;
                case QuantityType.Acceleration: return Conversion.Acceleration;
                case QuantityType.Time: return Conversion.Time;
                case QuantityType.Rotation: return Conversion.Rotation;
                case QuantityType.Gradient: return Conversion.Gradient;
                case QuantityType.Torque: return Conversion.Torque;
                case QuantityType.Force: return Conversion.Force;
                case QuantityType.Power: return Conversion.Power;
                case QuantityType.Lambda: return Conversion.Lambda;
                case QuantityType.VolumeFlowRate: return Conversion.VolumeFlowRate;
                case QuantityType.Current: return Conversion.Current;
                default: return Conversion.None;
            }
        }
    }

    /// <summary>
    /// One unit of a unit collection: its type and display text.
    /// </summary>
    [Serializable]
    public class UnitItem
    {
        public UnitItem(UnitType unitType, string text)
        {
            UnitType = unitType;
            Text = text;
        }

        /// <summary>
        /// The setters are private, so an item cannot change once built.
        /// </summary>
        public UnitType UnitType { get; private set; }

        public string Text { get; private set; }

        public override string ToString()
        {
            // Returns Text, so a list or combo box holding UnitItems shows the unit's label.
            return Text;
        }
    }
}
