// Stand-in for MFC's modal dialog (CDialog::DoModal, EndDialog, OnCancel, UpdateData) and for the
// afxwinforms template CWinFormsDialog<T> (Microsoft.VisualC.MFC.fq, gf, fd): instead of a Win32 dialog
// hosting the managed control, a WinForms Form hosts it, and like the dialog it ends only through
// EndDialog. The Form is kept through a GCHandle in the dialog's m_hWnd slot (+32); the control goes
// into the dialog's gcroot slot at +264.
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ValviDor.Windows.Forms.LCDDash;

internal partial class Module1
{
    private sealed class DialogWindow : Form
    {
        /// <summary>The dialog, whose OnCancel a close from the title bar goes through.</summary>
        internal IntPtr Dialog;

        /// <summary>The EndDialog result; null while the dialog runs.</summary>
        internal int? ModalResult;

        /// <summary>Only EndDialog ends the dialog: a button's DialogResult does not close the window.</summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            e.Cancel = ModalResult == null;
            base.OnFormClosing(e);
        }

        /// <summary>WM_CLOSE (the title bar's close box) before EndDialog goes through CDialog::OnCancel.</summary>
        protected override unsafe void WndProc(ref Message m)
        {
            if (m.Msg == 0x0010 && ModalResult == null)
            {
                OnCancel((CDialog*)Dialog);
            }
            else
            {
                base.WndProc(ref m);
            }
        }
    }

    /// <summary>
    /// CWinFormsDialog&lt;T&gt;::OnInitDialog: creates the managed control into the (allocated) gcroot slot
    /// at +264 and a window sized to it.
    /// </summary>
    internal unsafe static int WinFormsDialogOnInitDialog<TControl>(void* dialog) where TControl : Control, new()
    {
        TControl control = new TControl();
        GCHandle slot = (GCHandle)(IntPtr)(*(int*)((nint)dialog + 264));
        slot.Target = control;
        DialogWindow window = new DialogWindow { Dialog = (IntPtr)dialog, Text = control.Text, ClientSize = control.Size };
        window.Controls.Add(control);
        *(int*)((nint)dialog + 32) = (int)(IntPtr)GCHandle.Alloc(window);
        return 1;
    }

    /// <summary>CDialog::DoModal: runs the dialog's OnInitDialog, shows the window modally and returns the EndDialog result.</summary>
    internal unsafe static int DoModal<TDialog>(TDialog* dialog, delegate*<TDialog*, int> onInitDialog) where TDialog : unmanaged
    {
        onInitDialog(dialog);
        GCHandle handle = (GCHandle)(IntPtr)(*(int*)((nint)dialog + 32));
        using (DialogWindow window = (DialogWindow)handle.Target)
        {
            window.ShowDialog();
            handle.Free();
            *(int*)((nint)dialog + 32) = 0;
            return window.ModalResult.Value;
        }
    }

    /// <summary>CWinFormsDialog&lt;LCDDesigner&gt;::OnInitDialog.</summary>
    internal unsafe static int OnInitDialog(Microsoft.VisualC.MFC.fq* dialog) => WinFormsDialogOnInitDialog<LCDDesigner>(dialog);

    /// <summary>CWinFormsDialog&lt;ShiftLightTester&gt;::OnInitDialog.</summary>
    internal unsafe static int OnInitDialog(Microsoft.VisualC.MFC.gf* dialog) => WinFormsDialogOnInitDialog<ShiftLightTester>(dialog);

    /// <summary>CWinFormsDialog&lt;WarningLightDesigner&gt;::OnInitDialog.</summary>
    internal unsafe static int OnInitDialog(Microsoft.VisualC.MFC.fd* dialog) => WinFormsDialogOnInitDialog<WarningLightDesigner>(dialog);

    /// <summary>CWnd::UpdateData: the WinForms-hosting dialogs that call it exchange no data (empty DoDataExchange).</summary>
    internal unsafe static int UpdateData(CWnd* wnd, int bSaveAndValidate) => 1;

    /// <summary>CDialog::EndDialog: keeps the result for DoModal and closes the window.</summary>
    internal unsafe static void EndDialog(CDialog* dialog, int nResult)
    {
        DialogWindow window = (DialogWindow)((GCHandle)(IntPtr)(*(int*)((nint)dialog + 32))).Target;
        window.ModalResult = nResult;
        window.Close();
    }

    /// <summary>CDialog::OnCancel.</summary>
    internal unsafe static void OnCancel(CDialog* dialog) => EndDialog(dialog, 2);
}
