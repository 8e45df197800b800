/*
 * Tests entry controls. NumericTextBox is checked for filtering typed keys, validating against
 * limits and parsing by number type and hex. ErrorProviderEx is checked for counting controls in
 * error, and ComboBoxSearch for jumping to a typed prefix. CameraSetup is checked for reporting
 * each change through its static Update callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using ValviDor.Windows.Forms;
using Xunit;

namespace ValviDorWindowsForms.Tests
{
    public class EntryTests
    {
        [Fact]
        public void NumericTextBoxTakesTypedNumbersAndFlagsOutOfRange()
        {
            var box = new NumericTextBox { NumberType = NumericTextBoxType.Byte, MaxValue = 100 };
            var other = new TextBox { Top = 40 };
            var told = new List<string>();
            box.NumberChanged += (s, e) => told.Add("NumberChanged");
            box.PropertyChanged += (s, e) => told.Add(e.PropertyName);
            using (var form = Host.Show(box, other))
            {
                box.Focus();
                // A Byte box drops the letter and the minus sign, keeping only "15".
                Host.Type(box, "1a-5");
                Assert.Equal("15", box.Text);
                Assert.Equal(15m, box.Number);
                Assert.Contains("NumberChanged", told);
                Assert.Contains("Number", told);

                // The 0 goes after "15", giving 150, above MaxValue 100. Validation then fails
                // with the range message.
                Host.Type(box, "0");
                Assert.False(form.ValidateChildren());
                Assert.Equal("Number must be between 0 and 100", box.errProvider.GetError(box));
                // Setting Text directly to a value in range clears the error at the next
                // validation.
                box.Text = "99";
                Assert.True(form.ValidateChildren());
                Assert.Equal("", box.errProvider.GetError(box));
            }
        }

        static bool Accepts(NumericTextBox box, string text)
        {
            // An invalid value is refused, so Text keeps its old content. Comparing with the value
            // set tells whether it was taken.
            box.Text = text;
            return box.Text == text;
        }

        [Fact]
        public void NumberParsingFollowsTypeHexAndLimits()
        {
            var box = new NumericTextBox { NumberType = NumericTextBoxType.Double };
            Assert.True(Accepts(box, "1E+30"));
            Assert.Equal(1e30, box.FloatNumber);
            box.NumberType = NumericTextBoxType.Single;
            // 1E+39 is beyond the Single range of about 3.4E+38.
            Assert.False(Accepts(box, "1E+39"));
            box.MaxValue = 10;
            // 11 is above MaxValue 10. -1E+30 is still taken because no MinValue is set.
            Assert.False(Accepts(box, "11"));
            Assert.True(Accepts(box, "-1E+30"));

            box = new NumericTextBox { NumberType = NumericTextBoxType.SByte, MinValue = -5 };
            Assert.True(Accepts(box, "-5"));
            Assert.False(Accepts(box, "-6"));
            // 128 is above the SByte maximum of 127. An empty box is refused until AcceptsNull is
            // set.
            Assert.False(Accepts(box, "128"));
            Assert.False(Accepts(box, ""));
            box.AcceptsNull = true;
            Assert.True(Accepts(box, ""));

            box = new NumericTextBox { NumberType = NumericTextBoxType.Int32, AllowHex = true };
            // With AllowHex the digits are read as hex without a prefix: 1F gives 31, and "0x1F"
            // is refused. Setting Number to 255 shows "FF".
            Assert.True(Accepts(box, "1F"));
            Assert.Equal(31m, box.Number);
            Assert.False(Accepts(box, "0x1F"));
            box.Number = 255;
            Assert.Equal("FF", box.Text);

            box = new NumericTextBox { NumberType = NumericTextBoxType.UInt64, AllowHex = true };
            // The UInt64 maximum, 2^64 - 1, fits exactly in Number.
            Assert.True(Accepts(box, "FFFFFFFFFFFFFFFF"));
            Assert.Equal(18446744073709551615m, box.Number);
        }

        [Fact]
        public void ErrorProviderExCountsControlsInError()
        {
            var a = new TextBox();
            var b = new TextBox { Top = 40 };
            using (Host.Show(a, b))
            using (var errors = new ErrorProviderEx())
            {
                errors.SetError(a, "bad");
                errors.SetError(a, "still bad");
                errors.SetError(b, "bad");
                // Count is the number of controls in error, not of SetError calls: a is counted
                // once after two calls, an empty message removes it, and Clear empties the count.
                Assert.Equal(2, errors.Count);
                errors.SetError(a, "");
                Assert.Equal(1, errors.Count);
                errors.Clear();
                Assert.Equal(0, errors.Count);
            }
        }

        [Fact]
        public void ComboBoxSearchJumpsToTheTypedPrefix()
        {
            var combo = new ComboBoxSearch { DropDownStyle = ComboBoxStyle.DropDownList };
            combo.Items.AddRange(new object[] { "Alpha", "Beta", "Bravo", "Charlie" });
            using (Host.Show(combo))
            {
                // Typing b selects the first item starting with b. Adding r narrows the prefix to
                // "br", which gives Bravo.
                Host.Type(combo, "b");
                Assert.Equal("Beta", combo.SelectedItem);
                Host.Type(combo, "r");
                Assert.Equal("Bravo", combo.SelectedItem);
            }
        }

        [Fact]
        public void CameraSetupReportsEachChange()
        {
            var calls = new List<string>();
            // Update is static, so the finally block resets it to keep other tests unaffected.
            CameraSetup.Update = (id, field) => calls.Add(id + " " + field);
            try
            {
                var camera = new CameraSetup { CameraID = 3, DoUpdate = true };
                camera.Mirror = true;
                Assert.Equal(CameraSetupField.Mirror, camera.ChangedField);
                // Previous holds the state from before the last change, when Mirror was still
                // false.
                Assert.False(CameraSetup.Previous.Mirror);
                camera.Flip = true;
                camera.OutRect = new System.Drawing.Rectangle(0, 0, 800, 600);
                camera.InRect = new System.Drawing.Rectangle(0, 0, 640, 480);
                camera.Enable = true;
                // Flip is reported as Mirror and both rectangles as Coordinates, one call per
                // change, each tagged with camera 3.
                Assert.Equal(new[] { "3 Mirror", "3 Mirror", "3 Coordinates", "3 Coordinates", "3 Enable" }, calls);
                Assert.Equal(CameraSetupField.Enable, camera.ChangedField);
                Assert.Equal(new System.Drawing.Size(800, 600), camera.OutRect.Size);
                Assert.True(camera.Flip);
            }
            finally
            {
                CameraSetup.Update = null;
            }
        }
    }
}
