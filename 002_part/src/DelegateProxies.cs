/*
 * Each nested proxy stores a raw pointer to its native dialog and turns a managed Click into a
 * call of the matching Module1 static. That call receives the pointer, sender and EventArgs
 * unchanged. The proxies hold no other state.
 */
using System;

// The msclr delegate maps (BEGIN_DELEGATE_MAP / EVENT_DELEGATE_ENTRY) of the designer program's three
// dialogs that host a WinForms control: each proxy holds the native dialog and forwards a managed
// Click to that dialog's handler.

internal unsafe partial struct CLCDDesignerForm
{
    /// <summary>
    /// The pointer is used exactly as stored, so the native dialog must stay alive at this address
    /// as long as any delegate built from this proxy can still fire.
    /// </summary>
    internal sealed class delegate_proxy_type
    {
        private readonly CLCDDesignerForm* m_p_native_target;

        internal delegate_proxy_type(CLCDDesignerForm* pNativeTarget)
        {
            m_p_native_target = pNativeTarget;
        }

        /// <summary>
        /// Has the EventHandler signature, so a delegate to it can be attached to a control's Click
        /// event.
        /// </summary>
        internal void OnOKClick(object sender, EventArgs e) => Module1.DesignerFormOnOKClick(m_p_native_target, sender, e);

        /// <summary>
        /// Same forwarding as OnOKClick, only to the cancel handler.
        /// </summary>
        internal void OnCancelClick(object sender, EventArgs e) => Module1.DesignerFormOnCancelClick(m_p_native_target, sender, e);
    }
}

internal unsafe partial struct CLCDShiftLightTestForm
{
    internal sealed class delegate_proxy_type
    {
        private readonly CLCDShiftLightTestForm* m_p_native_target;

        internal delegate_proxy_type(CLCDShiftLightTestForm* pNativeTarget)
        {
            m_p_native_target = pNativeTarget;
        }

        /// <summary>
        /// This dialog forwards only a close click; it has no OK and Cancel pair.
        /// </summary>
        internal void OnCloseClick(object sender, EventArgs e) => Module1.ShiftLightTestFormOnCloseClick(m_p_native_target, sender, e);
    }
}

internal unsafe partial struct CLCDWarningLEDDesigner
{
    internal sealed class delegate_proxy_type
    {
        private readonly CLCDWarningLEDDesigner* m_p_native_target;

        internal delegate_proxy_type(CLCDWarningLEDDesigner* pNativeTarget)
        {
            m_p_native_target = pNativeTarget;
        }

        /// <summary>
        /// Follows the same pattern as the designer form's proxy, but calls the warning LED
        /// designer's own Module1 handlers.
        /// </summary>
        internal void OnOKClick(object sender, EventArgs e) => Module1.WarningLEDDesignerOnOKClick(m_p_native_target, sender, e);

        internal void OnCancelClick(object sender, EventArgs e) => Module1.WarningLEDDesignerOnCancelClick(m_p_native_target, sender, e);
    }
}
