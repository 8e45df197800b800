/*
 * Tests unit conversion between units of one quantity, the round trip between each unit type and
 * its spelling in definition files, and the grouping of units by quantity. Each conversion is
 * checked against a known value to a set number of decimal places.
 */
using System;
using System.Linq;
using ValviDor.Framework.UnitsOfMeasure;
using Xunit;

namespace ValviDorFramework.Tests
{
    public class UnitsTests
    {
        [Fact]
        public void ConvertsThroughTheBaseUnitOfItsQuantity()
        {
            Assert.Equal(10.342, new Units(UnitType.PoundsPerSquareInch).Convert(UnitType.Bar, 150), 3);
            Assert.Equal(212.0, new Units("degC").Convert(UnitType.Fahrenheit, 100), 9);
            // One standard atmosphere, given in absolute bar, converts to 0 in Bar, so Bar counts
            // pressure above atmospheric.
            Assert.Equal(0.0, new Units("bara").Convert(UnitType.Bar, 1.01325), 9);
            Assert.Equal(321.869, new Units("mph").Convert(UnitType.KilometersPerHour, 200), 3);
            Assert.Equal(3000.0, new Units(UnitType.RevolutionsPerSecond).Convert(UnitType.RevolutionsPerMinute, 50), 9);
            Assert.Equal(50.0, new Units(UnitType.RevolutionsPerMinute).Convert(UnitType.RevolutionsPerSecond, 3000), 9);
            // The result is exact to nine places, so one foot is taken as 1/3.28 m rather than
            // 0.3048 m (3.2808...).
            Assert.Equal(3.28, new Units(UnitType.DegreesPerFoot).Convert(UnitType.DegreesPerMetre, 1), 9);
            Assert.Equal(42.0, new Units(UnitType.Percentage).Convert(UnitType.Percentage, 42), 9);
            // Converting between different quantities, here pressure to temperature, throws rather
            // than returning a value.
            Assert.Throws<ArgumentOutOfRangeException>(() => new Units(UnitType.Bar).Convert(UnitType.Celsius, 1));
        }

        [Fact]
        public void EveryUnitHasItsOwnFileSpelling()
        {
            // Every type except UserDefined must come back from its own spelling, so no two types
            // may share a spelling.
            foreach (UnitType ut in Enum.GetValues(typeof(UnitType)).Cast<UnitType>().Where(u => u != UnitType.UserDefined))
                Assert.Equal(ut, new Units(new Units(ut).ToDefString()).GetUnitType());
            // Letter case keeps Nm and nm apart, yet upper-case KM/H still resolves to kilometres
            // per hour.
            Assert.Equal(UnitType.NewtonMeters, new Units("Nm").GetUnitType());
            Assert.Equal(UnitType.Nanometers, new Units("nm").GetUnitType());
            Assert.Equal(UnitType.KilometersPerHour, new Units("KM/H").GetUnitType());
            Assert.Equal("", new Units("").ToDefString());

            // Text that matches no spelling becomes UserDefined and keeps its text. Copying keeps
            // that text, and SetUnit replaces it with the new type's spelling.
            var custom = new Units("furlong/fortnight");
            Assert.Equal(UnitType.UserDefined, custom.GetUnitType());
            Assert.Equal("furlong/fortnight", new Units(custom).ToDefString());
            custom.SetUnit(UnitType.Percentage);
            Assert.Equal("%", custom.ToDefString());
        }

        [Fact]
        public void UnitsOfTheSameQuantityBelongTogether()
        {
            var abs = new Units(UnitType.AbsBar);
            Assert.Equal(QuantityType.Pressure, abs.QuantityType);
            Assert.True(abs.IsUnitQuantity(UnitType.PoundsPerSquareInch));
            Assert.False(abs.IsUnitQuantity(UnitType.Celsius));
            var units = abs.GetUnitCollection();
            // The pressure group holds 16 units, and IsUnitQuantity accepts each of them.
            Assert.Equal(16, units.Count);
            Assert.All(units, u => Assert.True(abs.IsUnitQuantity(u.UnitType)));
            Assert.Equal("°C", new Units(UnitType.Celsius).ToString());
        }
    }
}
