/*
 * Tests the DataPro definition-file model. Covered are reading and writing a whole file,
 * localizing its scalings, views and variables to another locale, and ScalingItem conversions
 * between raw counts and engineering values. Engine is a small complete file; Load<T> reads such
 * text and fails the test with the reader's LastError when Read returns false. Scaling parses one
 * SCALING line on its own. The last test checks how DataProFolders builds paths and creates
 * folders.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using ValviDor.Framework.DataPro;
using ValviDor.Framework.UnitsOfMeasure;
using Xunit;

namespace ValviDorFramework.Tests
{
    public class DefinitionFileTests
    {
        /// <summary>
        /// In each SCALING line, the type is followed by two range values, the point count and that
        /// many raw/output pairs. For OILP and FUELP, the last output names a SET variable instead
        /// of giving a number.
        /// </summary>
        internal const string Engine = @"\ engine
NEW_DEFINITION
[CHANNELS]
CHANNEL RPM
CHANNEL OILP
CHANNEL FUELP
CHANNEL OILT
SET PMAX 15000
SET FMAX 100
[SCALINGS]
SCALING RPM-rpm AX+B 0 20000 2 0 0 65535 20000
SCALING OILP-0.01psi AX+B 0 15000 2 0 0 4095 PMAX
SCALING FUELP-psi AX+B 0 100 2 0 0 4095 FMAX
SCALING OILT-degC NO_SCALING 0 150
[RECORDER]
RECORD RPM 10
[INPUTS]
HFREQ RPM 1 NONE
VOLTS OILP 3 HIGH
VOLTS FUELP 4 NONE
CAN_INPUT OILT NONE
[VIEWS]
VIEW OILP OILP-0.01psi _P-OILP_##0.00
VIEW OILT OILT-degC _T-OILT_##0
DONE";

        internal static T Load<T>(string text) where T : DefinitionFile, new()
        {
            var file = new T();
            // The text is fed as UTF-8 bytes through a StreamReader.
            Assert.True(file.Read(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(text)))), file.LastError);
            return file;
        }

        static ScalingItem Scaling(string line)
        {
            var s = new ScalingItem();
            Assert.True(s.Parse(line));
            return s;
        }

        [Fact]
        public void WriteGivesBackTheLinesRead()
        {
            var def = Load<DefinitionFile>(Engine);
            Assert.Equal(4, def.Scalings.Count);
            // Lookup goes by channel and ignores case, so "oilp" finds OILP-0.01psi.
            Assert.Equal("OILP-0.01psi", def.GetScaling("oilp").Name);
            int pmax;
            Assert.True(def.GetVariable("PMAX", out pmax));
            Assert.Equal(15000, pmax);
            // Clearing a comment leaves none.
            BaseItem rpm = def.Channels["RPM"];
            rpm.CommentText = null;
            // With no comment, the display name falls back to the channel name.
            Assert.Equal("RPM", rpm.DisplayName);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".def");
            try
            {
                Assert.True(def.Write(path, false));
                // Write(path, false) gives back the lines read, apart from trailing spaces. \r is
                // stripped because the verbatim string takes on the source file's line endings.
                Assert.Equal(Engine.Replace("\r", "").Split('\n'), File.ReadAllLines(path).Select(l => l.TrimEnd()));
                Assert.True(def.Write(path, true));
                // With true, the leading \ engine line is left out.
                Assert.DoesNotContain(@"\ engine", File.ReadAllText(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void LocalizeRescalesThroughTheFileAndWritesBackViewsAndVariables()
        {
            var def = Load<DefinitionFile>(Engine);
            Assert.True(def.Localize(Locale.EC));
            ScalingItem oilp = def.GetScaling("OILP");
            // 0 .. 150 psi becomes 0 .. 10.342 bar, not 0 .. 10 bar.
            Assert.Equal("OILP-0.001bar", oilp.Name);
            // 4095 raw is 150 psi, and 150 × 0.0689476 is 10.342 bar.
            Assert.Equal(10.342, oilp.Scale(4095), 3);
            var view = (ViewItem)def.Views["OILP"];
            Assert.Equal("OILP-0.001bar", view.ScalingName);
            // The picture gains a decimal for the finer unit and loses a leading #, keeping its
            // six-character width.
            Assert.Equal("_P-OILP_#0.000", view.Picture);
            int value;
            def.GetVariable("PMAX", out value);
            // PMAX was 15000 counts of 0.01 psi (150 psi); it is now 10342 counts of 0.001 bar.
            Assert.Equal(10342, value);
            // FUELP has no view: its variable is still written back.
            def.GetVariable("FMAX", out value);
            // FMAX, 100 psi, comes out as 6895, which is 100 × 68.9476 rounded.
            Assert.Equal(6895, value);
            // Localizing again to the locale already applied changes nothing and returns false.
            Assert.False(def.Localize(Locale.EC));

            // A NO_SCALING temperature has no points to carry a new unit: it and its view stay as they are.
            Assert.True(def.Localize(Locale.US));
            ScalingItem oilt = def.GetScaling("OILT");
            Assert.Equal("OILT-degC", oilt.Name);
            // MaxOutValue is still 150, in degrees C.
            Assert.Equal(150.0, oilt.MaxOutValue, 6);
            Assert.Equal("_T-OILT_##0", ((ViewItem)def.Views["OILT"]).Picture);

            ScalingItem copy = def.RescaleItem("RPM", UnitType.KiloRevolutionsPerMinute);
            Assert.Equal("RPM-0.001krpm", copy.Name);
            // The copy spans 0 .. 20 krpm over 0 .. 65535 raw, while the file's own RPM scaling
            // keeps its name.
            Assert.Equal(20.0, copy.Scale(65535), 6);
            Assert.Equal("RPM-rpm", def.GetScaling("RPM").Name);
            // RPM cannot be converted to Bar, so Rescale throws a plain Exception.
            Assert.Throws<Exception>(() => def.Rescale("RPM", UnitType.Bar));
            // A file with no RPM channel gives null instead of throwing.
            Assert.Null(new DefinitionFile().Rescale("RPM", UnitType.KiloRevolutionsPerMinute));
        }

        [Fact]
        public void ViewPictureKeepsItsIdWhenTheFormatGrows()
        {
            var def = Load<DefinitionFile>("NEW_DEFINITION\n[CHANNELS]\nCHANNEL VEL\n[SCALINGS]\nSCALING VEL-0.1mph AX+B 0 2000 2 0 0 10000 2000\n[VIEWS]\nVIEW VEL VEL-0.1mph _V-VEL_##0.0\nDONE");
            Assert.True(def.Localize(Locale.EC));
            // The picture keeps its 12 characters. The format gains a decimal, so the text before
            // it loses its last letter and VEL becomes VE.
            Assert.Equal("_V-VE_##0.00", ((ViewItem)def.Views["VEL"]).Picture);
            Assert.True(def.Localize(Locale.UK));
            // Localizing to UK afterwards leaves the picture as EC made it.
            Assert.Equal("_V-VE_##0.00", ((ViewItem)def.Views["VEL"]).Picture);
        }

        [Fact]
        public void ScalingConvertsRawAndEngineeringValues()
        {
            ScalingItem tps = Scaling("SCALING TPS-0.1% AX+B 0 1000 2 0 0 1023 1000");
            // ToString writes the line back as it was parsed, up to trailing spaces.
            Assert.Equal("SCALING TPS-0.1% AX+B 0 1000 2 0 0 1023 1000", tps.ToString().TrimEnd());
            Assert.Equal(UnitType.Percentage, tps.Units.GetUnitType());
            // Scale gives percent, not 0.1% counts: raw 1023 maps to 1000 counts, which is 100.0
            // %.
            Assert.Equal(100.0, tps.Scale(1023), 9);
            // 512 raw is 50.049 %, shown with one decimal and the unit after a space.
            Assert.Equal("50.0 %", tps.FormatScale(512, true));
            Assert.Equal(1023, tps.BackScale(100));

            double slope, offset;
            double[] x, y;
            // 16 is the input width in bits. The slope is percent per raw count, 100/1023.
            Assert.True(tps.GetSlopeOffset(out slope, out offset, 16, out x, out y));
            Assert.Equal(100.0 / 1023, slope, 9);
            Assert.Equal(0.0, offset, 9);
            // With slope 0.05 and offset 10, Scale(900) is 10 + 0.05 × 900 = 55.
            tps.SetSlopeOffset(0.05, 10, 16);
            Assert.Equal(10.0, tps.Scale(0), 9);
            Assert.Equal(55.0, tps.Scale(900), 9);
            Assert.Equal(100.0, tps.Scale(1800), 9);

            // Wheel speed: AB/X with the circumference in point 1 (mm).
            ScalingItem wspd = Scaling("SCALING WSPD-km/h AB/X 0 300 2 0 0 10000 2000 100 360");
            Assert.Equal(2000f, wspd.GetWheelCircumference());
            wspd.SetWheelCircumference(1950);
            // With a 1950 mm circumference, raw 100 gives 70.2 km/h.
            Assert.Equal(70.2, wspd.Scale(100), 9);
            wspd.Rescale(UnitType.MilesPerHour);
            Assert.Equal("WSPD-mph", wspd.Name);
            // Rescaling to mph divides the value by 1.609344 and leaves the circumference as it
            // was.
            Assert.Equal(70.2 / 1.609344, wspd.Scale(100), 2);
            Assert.Equal(1950f, wspd.GetWheelCircumference());
        }

        [Fact]
        public void FactorsAboveOnePrintNoDecimals()
        {
            ScalingItem p = Scaling("SCALING P-10Pa AX+B 0 1000 2 0 0 1000 1000");
            // Raw 123 is 123 counts of 10 Pa, or 1230 Pa; a factor above one prints no decimals.
            Assert.Equal("1230", p.FormatScale(123, false));
            Assert.Equal("1230 Pa", p.FormatScale(123, true));
        }

        [Fact]
        public void ReciprocalBackScaleGuardsItsRealDivisor()
        {
            // AB/X: out = 100 + (1000 * 100 / raw) / 10, so 100 is the value no raw gives.
            ScalingItem s = Scaling("SCALING X AB/X 0 1000 2 0 100 1000 200 1000 100");
            // For raw 200: 1000 × 100 / 200 = 500, then / 10 = 50, plus 100 gives 150.
            Assert.Equal(150.0, s.Scale(200), 9);
            Assert.Equal(200, s.BackScale(150));
            // Output 0 lies 100 below the offset, so the raw value comes out negative: -100.
            Assert.Equal(-100, s.BackScale(0));
            // Output 100 would need an endless raw value, so BackScale throws
            // DivideByZeroException.
            Assert.Throws<DivideByZeroException>(() => s.BackScale(100));
            ScalingItem a = Scaling("SCALING X A/X 0 1000 2 0 100 1000 200 1 1");
            // The A/X form throws in the same way at its offset output of 100.
            Assert.Throws<DivideByZeroException>(() => a.BackScale(100));
            Assert.Equal(-12, a.BackScale(0));
        }

        [Fact]
        public void ComplexPointsTakeNegativeSignedAndSignBitInputs()
        {
            ScalingItem s = Scaling("SCALING T-0.1degC AX+B -1000 1000 2 0 0 1000 1000");
            s.InputSignType = ScalingItem.SignType.Signed;
            s.SetComplexPoints(new double[] { -100, 0, 100 }, new double[] { -10, 0, 10 }, 16);
            // Sorted as unsigned raw values, with a midpoint where inputs lie more than 32767 apart.
            Assert.Equal(new[] { 0, 100, 32768, 65436 }, s._calib.Select(p => p.In.Value));
            // Outputs are in 0.1 degC counts, so -10 and 10 become -100 and 100. Raw 65436 is -100
            // read as unsigned 16-bit, and the inserted midpoint at 32768 has output -32768.
            Assert.Equal(new[] { 0, 100, -32768, -100 }, s._calib.Select(p => p.Out.Value));
            // A negative reading between the lowest point and 0 still scales onto the line (to the
            // rounding of the inserted point).
            ScalingItem acc = Scaling("SCALING ACC-0.01g AX+B -300 300 2 0 0 1 1");
            acc.InputSignType = ScalingItem.SignType.Signed;
            acc.SetComplexPoints(new double[] { -2000, 0, 2000 }, new double[] { -2.0, 0, 2.0 }, 16);
            // Raw 64536 is -1000 as a signed 16-bit value, halfway to -2000, so it scales to -1.0;
            // raw 1000 gives 1.0.
            Assert.Equal(-1.0, acc.Scale(64536), 3);
            Assert.Equal(1.0, acc.Scale(1000), 3);

            s.InputSignType = ScalingItem.SignType.SignBit;
            s.SetComplexPoints(new double[] { -100, 0, 100 }, new double[] { -10, 0, 10 }, 16);
            // SignBit puts the sign in the top bit, so -100 is 32768 + 100 = 32868.
            Assert.Contains(32868, s._calib.Select(p => p.In.Value));
            // Raw 0 is +0, as GetSlopeOffset and UInt16ToInputValue read it.
            Assert.Equal(0.0, s.Scale(0), 9);
            // Raw 50 is +50, half of 100, so it gives 5.0 degrees.
            Assert.Equal(5.0, s.Scale(50), 9);

            s.InputSignType = ScalingItem.SignType.Unsigned;
            // An unsigned input cannot hold -100, so SetComplexPoints throws OverflowException.
            Assert.Throws<OverflowException>(() => s.SetComplexPoints(new double[] { -100, 100 }, new double[] { -10, 10 }, 16));
        }

        [Fact]
        public void LinesThatDoNotParseAreKeptAsStatements()
        {
            var def = Load<DefinitionFile>("NEW_DEFINITION\n[CHANNELS]\nCHANNEL RPM\nFOO BAR\n[SCALINGS]\nSCALING RPM-rpm AX+B 0 1\nDONE");
            Assert.Single(def.Channels);
            // The SCALING line has too few values, so no scaling is made from it.
            Assert.Empty(def.Scalings);
            // FOO BAR is not a channel line; it stays in the file as a StatementItem with its text
            // kept.
            Assert.Contains(def, i => i is StatementItem && i.ToString() == "FOO BAR");
            // A path that does not exist makes Read return false instead of throwing.
            Assert.False(new DefinitionFile().Read("/nonexistent/file.def"));
            // The scaling gets the file's variable lookup, which resolves names such as PMAX.
            var scaling = new ScalingItem(def.GetVariable);
            // The second point lacks its output value.
            Assert.False(scaling.Parse("SCALING A AX+B 0 100 2 0 0"));
            // A range value that is not a number fails the parse.
            Assert.False(scaling.Parse("SCALING A AX+B x 100"));
            // Each input line needs its trailing mode, NONE or HIGH as in Engine.
            Assert.False(new InputItem().Parse("VOLTS OILP 3"));
            Assert.False(new InputItem().Parse("CAN_INPUT OILT"));
        }

        [Fact]
        public void FolderIsCreatedWithOrWithoutTrailingSeparator()
        {
            string bare = "";
            // After this call the Views folder exists, and the path ends in Views with no
            // separator.
            Assert.True(DataProFolders.GetFolder(DPFolder.Views, ref bare, 3));
            Assert.True(Directory.Exists(bare));
            Assert.EndsWith("Views", bare);
            string path = "ignored";
            // The string passed in is replaced, not added to; flag 0 ends the path with a
            // separator.
            Assert.True(DataProFolders.GetFolder(DPFolder.Views, ref path, 0));
            Assert.Equal(bare + Path.DirectorySeparatorChar, path);
            // Folder 0 with flag 2 gives the same Views path, without the separator.
            Assert.True(DataProFolders.GetFolder(0, ref path, 2));
            Assert.Equal(bare, path);
            string appData = "";
            Assert.True(DataProFolders.GetFolder(DPFolder.AppData, ref appData, 2));
            // The Views folder lies under the AppData folder.
            Assert.StartsWith(appData, bare);
        }
    }
}
