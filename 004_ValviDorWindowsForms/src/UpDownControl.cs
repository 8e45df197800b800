/*
 * Creates a native Win32 up-down (spin) window as a visible child of the given control, at the
 * given rectangle. The parent positions it and handles its notifications; this class only owns the
 * window.
 */
using System.Windows.Forms;
using System.Drawing;
namespace ValviDor.Windows.Forms {
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    internal class UpDownControl : NativeWindow {
        /// <summary>
        /// Handle as an int, refreshed whenever the native handle changes.
        /// </summary>
        int windowHandle;
        public UpDownControl(Control parent, Rectangle rect) {
            CreateParams createParams = new CreateParams();
            createParams.ClassName = "msctls_updown32";
            createParams.X = rect.X;
            createParams.Y = rect.Y;
            createParams.Height = rect.Height;
            createParams.Width = rect.Width;
            // Reading parent.Handle needs the parent's window, so TimeSpanControl constructs this
            // after its own base.CreateHandle.
            createParams.Parent = parent.Handle;
            createParams.Style = Win32.WS_VISIBLE | Win32.WS_CHILD;

            this.CreateHandle(createParams);
        }
        [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
        protected override void OnHandleChange() {
            windowHandle = (int)Handle;
        }

        [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
        protected override void WndProc(ref Message m) {
            base.WndProc(ref m);
        }
    }
}
