/*
 * Each property is a typed view over GetValue and SetValue, which open the 32-bit registry view
 * afresh on every access. Nothing is cached, so every read sees the registry as it is at that
 * moment and every write lands at once. Protocol is an enum stored as its number and the flags are
 * bools stored as 1 or 0.
 */
using Microsoft.Win32;

namespace DataProControl
{
    /// <summary>
    /// The CAN protocols a DataPro can use.
    /// </summary>
    public enum CANprotocols
    {
        ST800,
        ST900
    }

    /// <summary>
    /// The DataPro settings kept as DWORD values under HKLM\SOFTWARE\Stack Limited (32-bit view).
    /// A missing value reads as its default; writing creates the key.
    /// </summary>
    public static class StackRegistry
    {
        const string KeyName = @"SOFTWARE\Stack Limited";

        public static CANprotocols Protocol
        {
            // The stored number is cast without a range check, so a DWORD other than 0 or 1 gives
            // a CANprotocols value with no named member. A missing value reads as 0, which is
            // ST800, the enum's first member.
            get { return (CANprotocols)GetValue("Protocol"); }
            set { SetValue("Protocol", (int)value); }
        }

        public static bool Drag
        {
            // Any non-zero DWORD reads as true, while writes store only 1 or 0; the other flags
            // work the same way.
            get { return GetValue("Drag") != 0; }
            set { SetValue("Drag", value ? 1 : 0); }
        }

        public static bool Landatro
        {
            get { return GetValue("Landatro") != 0; }
            set { SetValue("Landatro", value ? 1 : 0); }
        }

        public static bool DebugMode
        {
            get { return GetValue("DebugMode") != 0; }
            set { SetValue("DebugMode", value ? 1 : 0); }
        }

        public static bool DisableComms
        {
            get { return GetValue("DisableComms") != 0; }
            set { SetValue("DisableComms", value ? 1 : 0); }
        }

        static int GetValue(string name)
        {
            // OpenSubKey opens read-only and returns null when the key is absent, which reads as
            // 0. The (int) cast expects a DWORD, so a value stored with another kind throws
            // InvalidCastException.
            using (RegistryKey hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (RegistryKey key = hive.OpenSubKey(KeyName, false))
                return key == null ? 0 : (int)key.GetValue(name, 0);
        }

        static void SetValue(string name, int value)
        {
            // CreateSubKey opens the key for writing, creating it if needed, so the first write of
            // any setting also makes the key.
            using (RegistryKey hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (RegistryKey key = hive.CreateSubKey(KeyName))
                key.SetValue(name, value, RegistryValueKind.DWord);
        }
    }
}
