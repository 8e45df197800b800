/*
 * Tests for the DataPro Control Panel form. Each test writes a known set of DWORD values under the
 * 32-bit view of HKLM\SOFTWARE\Stack Limited, opens Form1, and then either checks what the
 * controls show or changes controls and reads back what was stored. Store wipes the key tree
 * first, so each test starts from only the values it names. Values are checked straight after each
 * control change, so the form is expected to write at once rather than on close. StackRegistry is
 * read after the form is disposed, to check the stored value through the library's own accessor.
 */
using System.Windows.Forms;
using DataProControl;
using Microsoft.Win32;
using Xunit;

namespace DataProControl.Tests
{
    // Drives the DataPro Control Panel through its controls and reads back what it stored under
    // HKLM\SOFTWARE\Stack Limited.
    public class Form1Tests
    {
        /// <summary>
        /// This path is under HKEY_LOCAL_MACHINE. Opened through RegistryView.Registry32, it is the
        /// key a 32-bit program sees, which on 64-bit Windows lies under WOW6432Node.
        /// </summary>
        const string KeyName = @"SOFTWARE\Stack Limited";

        static void Store(params (string name, int value)[] values)
        {
            using (var hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                // false means a missing key is not an error, so a first run on a clean machine
                // works. Removing the whole tree drops any value left by an earlier test, such as
                // Drag.
                hive.DeleteSubKeyTree(KeyName, false);
                // An empty call leaves an empty key, which the form reads as all defaults.
                using (var key = hive.CreateSubKey(KeyName))
                    foreach (var (name, value) in values)
                        key.SetValue(name, value, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Gives -1 for an absent value, so a test can tell a value that was never written from a
        /// 0. The key must exist, which Store ensures; otherwise OpenSubKey gives null and the read
        /// throws.
        /// </summary>
        static int Stored(string name)
        {
            using (var hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var key = hive.OpenSubKey(KeyName))
                return (int)key.GetValue(name, -1);
        }

        static T Find<T>(Form form, string name) where T : Control
        {
            // true also searches nested containers, where the radio buttons sit inside group
            // boxes. A name that is not found throws from [0] instead of giving null.
            return (T)form.Controls.Find(name, true)[0];
        }

        static Form1 Open()
        {
            var form = new Form1();
            form.Show();
            // Pumps pending window messages so that messages queued while showing the form are
            // handled before the test reads its controls.
            Application.DoEvents();
            return form;
        }

        [Fact]
        public void ShowsTheStoredSettingsOnStart()
        {
            // ST900 with Landatro set should show the Commercial version with the protocol group
            // locked. DebugMode is absent and should show unchecked.
            Store(("Protocol", (int)CANprotocols.ST900), ("Landatro", 1), ("DisableComms", 1));
            using (var form = Open())
            {
                Assert.True(Find<RadioButton>(form, "uxProt900").Checked);
                Assert.Equal("Commercial", Find<ComboBox>(form, "uxCustom").Text);
                Assert.False(Find<GroupBox>(form, "uxProtocol").Enabled);
                Assert.False(Find<CheckBox>(form, "uxDebugMode").Checked);
                Assert.True(Find<CheckBox>(form, "uxDisableComms").Checked);
                // Loading the controls writes nothing back.
                Assert.Equal(-1, Stored("Drag"));
            }

            // Drag wins over Landatro; with neither the version is Standard and ST800 is the default.
            Store(("Drag", 1), ("Landatro", 1));
            using (var form = Open())
                Assert.Equal("Drag", Find<ComboBox>(form, "uxCustom").Text);
            Store();
            using (var form = Open())
            {
                Assert.Equal("Standard", Find<ComboBox>(form, "uxCustom").Text);
                Assert.True(Find<RadioButton>(form, "uxProt800").Checked);
            }
        }

        [Fact]
        public void ChoosingTheProtocolStoresIt()
        {
            Store();
            using (var form = Open())
            {
                Find<RadioButton>(form, "uxProt900").Checked = true;
                // Checking a radio button writes the protocol at once, while the form is still
                // open.
                Assert.Equal((int)CANprotocols.ST900, Stored("Protocol"));
                Find<RadioButton>(form, "uxProt800").Checked = true;
                Assert.Equal((int)CANprotocols.ST800, Stored("Protocol"));
            }
            // Read after the form is disposed: the last choice, ST800, is what the library
            // reports.
            Assert.Equal(CANprotocols.ST800, StackRegistry.Protocol);
        }

        [Fact]
        public void ChoosingTheVersionStoresFlagsAndProtocol()
        {
            Store();
            using (var form = Open())
            {
                var version = Find<ComboBox>(form, "uxCustom");
                var protocol = Find<GroupBox>(form, "uxProtocol");

                version.SelectedItem = "Drag";
                // Drag sets its own flag, clears Landatro and forces ST900, checking that button
                // and locking the protocol group.
                Assert.Equal((1, 0, (int)CANprotocols.ST900), (Stored("Drag"), Stored("Landatro"), Stored("Protocol")));
                Assert.True(Find<RadioButton>(form, "uxProt900").Checked);
                Assert.False(protocol.Enabled);

                // Standard clears both flags and unlocks the group.
                version.SelectedItem = "Standard";
                Assert.Equal((0, 0), (Stored("Drag"), Stored("Landatro")));
                Assert.True(protocol.Enabled);

                // ST800 is chosen first, so reading ST900 after Commercial is picked shows that
                // Commercial writes the protocol itself rather than keeping the old one.
                Find<RadioButton>(form, "uxProt800").Checked = true;
                version.SelectedItem = "Commercial";
                Assert.Equal((0, 1, (int)CANprotocols.ST900), (Stored("Drag"), Stored("Landatro"), Stored("Protocol")));
                Assert.False(protocol.Enabled);
            }
        }

        [Fact]
        public void DesignerOptionsNeedMinusEAndStoreTheirFlags()
        {
            Store();
            using (var form = Open())
            {
                // The test runner is not started with -e, so the Designer group stays disabled.
                var designer = Find<GroupBox>(form, "uxDesigner");
                Assert.False(designer.Enabled);

                designer.Enabled = true; // as -e does
                Find<CheckBox>(form, "uxDebugMode").Checked = true;
                Find<CheckBox>(form, "uxDisableComms").Checked = true;
                // Each check box writes 1 as soon as it is checked.
                Assert.Equal((1, 1), (Stored("DebugMode"), Stored("DisableComms")));
                Find<CheckBox>(form, "uxDebugMode").Checked = false;
                // Unchecking writes 0 instead of deleting the value; a deleted value would read as
                // -1.
                Assert.Equal(0, Stored("DebugMode"));
            }
            // DisableComms is still 1 after the form closes, and StackRegistry reads it as true.
            Assert.True(StackRegistry.DisableComms);
        }
    }
}
