using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace ValviDor.Windows.Forms
{
    /// <summary>
    /// A simple class used to monitor the bounds of a form and persist them
    /// to the registry when they change.
    /// </summary>
    public class PersistWindowPlacement
    {
        // Remembers the method used to initialize the form
        private bool _includeToolStrip;

        // Registry to use for saving form's placement
        // which is the company name and product name
        private string regKey = 
            "SOFTWARE\\" + 
            Application.CompanyName + 
            "\\" + 
            Application.ProductName;

        public PersistWindowPlacement(Form form, bool includeToolStrip)
        {
            _includeToolStrip = includeToolStrip ;

            // Subscribe to form events
            form.Load += new EventHandler(form_Load);
            form.FormClosing += new FormClosingEventHandler(form_FormClosing);
        }

        #region Load Event Handler

        private void form_Load(object sender, EventArgs e)
        {
            // Get the target form
            Form target = sender as Form;

            // We'll use RECTs in relative terms to be more ie:
            // Resolution-independent
            WindowPlacement placement = new WindowPlacement();
            // The work area excludes the taskbar, and both load and save scale by it, so a
            // placement saved at one resolution maps proportionally onto another.
            RectangleF MonitorLimits = SystemInformation.WorkingArea;
            Rectangle formBounds = new Rectangle();

            try
            {
                // OpenSubKey returns null before the first save, so GetValue throws and the catch
                // leaves the form at its default placement.
                RegistryKey regKeyObj = Registry.CurrentUser.OpenSubKey(regKey);
                object value = regKeyObj.GetValue("WindowPlacement");

                if (value is byte[])
                {
                    // FromBytes throws when the stored value is shorter than the struct, and that
                    // too falls to the empty catch with the form left untouched.
                    placement.FromBytes((byte[])value);

                    // Compute actual Rectangle values
                    formBounds.X = (int)(placement.Bounds.X * MonitorLimits.Width);
                    formBounds.Y = (int)(placement.Bounds.Y * MonitorLimits.Height);
                    formBounds.Width = (int)(placement.Bounds.Width * MonitorLimits.Width);
                    formBounds.Height = (int)(placement.Bounds.Height * MonitorLimits.Height);

                    // Set form bounds and state
                    target.StartPosition = FormStartPosition.Manual;
                    target.Bounds = formBounds;
                    // State is applied after Bounds, so a maximized window still gets its restored
                    // bounds from the value saved at closing.
                    target.WindowState = placement.State;
                }
                regKeyObj.Close();
            }
            catch (Exception)
            {
            }

            // Toolbar settings load even when the window placement could not be read, because this
            // sits outside the try.
            if (_includeToolStrip)
            {
                // Load Settings
                ToolStripManager.LoadSettings(target);
            }
        }
        
        #endregion

        #region FormClosing Event Handler

        private void form_FormClosing(object sender, EventArgs e)
        {
            // Get the target form
            Form target = sender as Form;

            // We'll use RECTs in relative terms to be more ie:
            // Resolution-independent
            RectangleF MonitorLimits = SystemInformation.WorkingArea;
            // When the form closes maximized, its restore bounds are stored.
            RectangleF FormBounds = target.WindowState == FormWindowState.Maximized ? target.RestoreBounds : target.Bounds;
            
            // Check the form is not minimized
            if (target.WindowState == FormWindowState.Minimized)
            {
                // Leaving early on minimize keeps the last saved placement and toolbar layout,
                // since a minimized window's bounds are not meaningful to restore.
                return;
            }

            // Save Settings
            if (_includeToolStrip)
            {
                ToolStripManager.SaveSettings(target);
            }

            // Update the form placement
            WindowPlacement placement = new WindowPlacement();

             // Compute relative Rectangle values
            placement.Bounds.X = FormBounds.X / MonitorLimits.Width;
            // A form 800 high in a 1000-high working area stores Height 0.8; Y may be negative or
            // exceed 1 when the window sits off the work area.
            placement.Bounds.Y = FormBounds.Y / MonitorLimits.Height;
            placement.Bounds.Width = FormBounds.Width / MonitorLimits.Width;
            placement.Bounds.Height = FormBounds.Height / MonitorLimits.Height;

            placement.State = target.WindowState;

            try
            {
                // CreateSubKey opens the key or creates it under HKCU, and any registry failure is
                // swallowed so closing never fails.
                RegistryKey regKeyObj = Registry.CurrentUser.CreateSubKey(regKey);
                regKeyObj.SetValue("WindowPlacement", placement.ToBytes(), RegistryValueKind.Binary);
                regKeyObj.Close();
            }
            catch (Exception)
            {
            }
        }

        #endregion

        /// <summary>
        /// Sequential layout makes the byte image the four floats of Bounds followed by the enum,
        /// and FromBytes relies on that same order and size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WindowPlacement
        {
            public RectangleF Bounds;              // Position of window
            public FormWindowState State;          // minimized, maximized or normal

            public byte[] ToBytes()
            {
                // The unmanaged buffer is released only when Copy succeeds; an exception between
                // allocation and free leaves it allocated.
                byte[] bytes = new byte[Marshal.SizeOf(this)];
                IntPtr rawdata = Marshal.AllocHGlobal(Marshal.SizeOf(this));

                Marshal.StructureToPtr(this, rawdata, false);
                Marshal.Copy(rawdata, bytes, 0, Marshal.SizeOf(this));
                Marshal.FreeHGlobal(rawdata);
                return bytes;
            }

            public void FromBytes(byte[] bytes)
            {
                if (bytes == null || bytes.Length < Marshal.SizeOf(this))
                {
                    throw new Exception();
                }

                IntPtr rawdata = Marshal.AllocHGlobal(Marshal.SizeOf(this));

                Marshal.Copy(bytes, 0, rawdata, Marshal.SizeOf(this));
                // Assigning this replaces the whole struct, so the caller's local sees the decoded
                // values.
                this = (WindowPlacement)Marshal.PtrToStructure(rawdata, typeof(WindowPlacement));
                Marshal.FreeHGlobal(rawdata);
            }
        }
    }
}
