/*
 * Links native MFC windows to the managed code they host. Frame, tab-page and dialog handlers
 * reach their members by fixed byte offsets into pThis, bind controls through DDX/DDV, and enable
 * controls from list and check state. WinForms objects owned by native dialogs live in GCHandles
 * stored in native fields; each such field needs its Init helper (null target) before any Set or
 * Get, and one Free at the end. ATL and COM helpers manage reference-counted _bstr_t blocks,
 * narrow-to-wide conversion into a 128-character inline buffer with a heap fallback, and a linked
 * list of safe-alloca blocks. Shared state includes g_pSystem, read for connection status and
 * module flags, and the static shownConnectionStatus cache.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Resources;
using System.Runtime.Versioning;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using Microsoft.VisualC;
using System.Security;
using System.Drawing;
using System.Windows.Forms;
#pragma warning disable
internal partial class Module1
{
    /// <summary>
    /// Converts a Win32 colour value through ColorTranslator.FromWin32, then swaps two named
    /// colours for their same-ARGB counterparts: a result equal to Color.Fuchsia becomes
    /// Color.Magenta, and one equal to Color.Aqua becomes Color.Cyan. The second test runs on the
    /// possibly replaced value, but Magenta never equals Aqua, so at most one swap applies. pThis
    /// is not read.
    /// </summary>
    internal unsafe static Color WarningLEDDesignerToColor(CLCDWarningLEDDesigner* pThis, uint crColor)
    {
        Color converted = ColorTranslator.FromWin32((int)crColor);
        Color color = converted;
        Color fuchsia = Color.Fuchsia;
        if (converted == fuchsia)
        {
            color = Color.Magenta;
        }
        Color aqua = Color.Aqua;
        if (color == aqua)
        {
            color = Color.Cyan;
        }
        return color;
    }

    internal unsafe static AFX_MSGMAP* GetWarningLEDDesignerMessageMap(CLCDWarningLEDDesigner* pThis)
    {
        return WarningLEDDesignerGetThisMessageMap();
    }

    /// <summary>
    /// Dialog init: the base init and UpdateData run before the managed designer's
    /// buttons are wired. The shared delegate proxy is created lazily, only while its GCHandle
    /// target is null.
    /// </summary>
    internal unsafe static int WarningLEDDesignerOnInitDialog(CLCDWarningLEDDesigner* pThis)
    {
        OnInitDialog((Microsoft.VisualC.MFC.fd*)pThis);
        // UpdateData with 0 copies member values into the dialog's controls, after the base init
        // has created them.
        UpdateData((CWnd*)pThis, 0);
        // The WinForms designer comes out of the GCHandle at byte offset 264 of the native dialog.
        // That handle must already hold a designer, or the member accesses below fail on a null
        // reference.
        ValviDor.Windows.Forms.LCDDash.WarningLightDesigner warningLightDesigner =
            GetWarningLightDesigner((fc*)((nint)pThis + 264));
        // Offset 276 holds a second GCHandle whose target is the delegate proxy constructed with
        // pThis. The same proxy instance receives both the OK and Cancel Click events.
        fb* proxyHandle = (fb*)((nint)pThis + 276);
        if (GetWarningLEDProxy(proxyHandle) == null)
        {
            SetWarningLEDProxy(proxyHandle, new CLCDWarningLEDDesigner.delegate_proxy_type(pThis));
        }
        CLCDWarningLEDDesigner.delegate_proxy_type okProxy = GetWarningLEDProxy(proxyHandle);
        warningLightDesigner.uxOK.Click += new EventHandler(okProxy.OnOKClick);
        if (GetWarningLEDProxy(proxyHandle) == null)
        {
            SetWarningLEDProxy(proxyHandle, new CLCDWarningLEDDesigner.delegate_proxy_type(pThis));
        }
        CLCDWarningLEDDesigner.delegate_proxy_type cancelProxy = GetWarningLEDProxy(proxyHandle);
        warningLightDesigner.uxCancel.Click += new EventHandler(cancelProxy.OnCancelClick);
        // Returns 1 once both button handlers are attached.
        return 1;
    }

    /// <summary>
    /// Forwards the designer's cancel click to CDialog OnCancel on the native dialog; sender and e
    /// are ignored.
    /// </summary>
    internal unsafe static void WarningLEDDesignerOnCancelClick(CLCDWarningLEDDesigner* pThis, object sender, EventArgs e)
    {
        OnCancel((CDialog*)pThis);
    }

    /// <summary>
    /// Frees the GCHandle whose value sits in the native field, then zeroes the field as a 32-bit
    /// int, matching the 32-bit layout that the offsets in this file assume. Each Init on a field
    /// should be paired with exactly one Free.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void FreeWarningLightDesignerHandle(fc* pSrc)
    {
        IntPtr ptr = new IntPtr(*(void**)(pSrc));
        GCHandle handle = (GCHandle)ptr;
        handle.Free();
        *(int*)pSrc = 0;
    }

    /// <summary>
    /// Allocates a normal GCHandle with a null target and stores its value in the native field, so
    /// later Set and Get calls have a live handle. Returns pDest so the call can be chained.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal unsafe static fb* InitWarningLEDProxyHandle(fb* pDest)
    {
        IntPtr value = (IntPtr)GCHandle.Alloc(null);
        *(void**)pDest = value.ToPointer();
        return pDest;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void FreeWarningLEDProxyHandle(fb* pSrc)
    {
        IntPtr ptr = new IntPtr(*(void**)(pSrc));
        GCHandle handle = (GCHandle)ptr;
        handle.Free();
        *(int*)pSrc = 0;
    }

    /// <summary>
    /// Replaces the target of the existing handle in place. The field must first have been set up
    /// by InitWarningLEDProxyHandle, because the stored value is converted back to a GCHandle and
    /// nothing is allocated here.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static fb* SetWarningLEDProxy(fb* pDest, CLCDWarningLEDDesigner.delegate_proxy_type proxy)
    {
        IntPtr ptr = new IntPtr(*(void**)(pDest));
        GCHandle handle = (GCHandle)ptr;
        handle.Target = proxy;
        return pDest;
    }

    /// <summary>
    /// Returns the handle's current target cast to the proxy type. It is null until
    /// SetWarningLEDProxy has run, and that null is what OnInitDialog tests for.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static CLCDWarningLEDDesigner.delegate_proxy_type GetWarningLEDProxy(fb* pSrc)
    {
        IntPtr ptr = new IntPtr(*(void**)(pSrc));
        GCHandle handle = (GCHandle)ptr;
        return (CLCDWarningLEDDesigner.delegate_proxy_type)handle.Target;
    }

    /// <summary>
    /// Performs the same read as GetWarningLEDProxy.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static CLCDWarningLEDDesigner.delegate_proxy_type GetWarningLEDProxyTarget(fb* pDest)
    {
        IntPtr ptr = new IntPtr(*(void**)(pDest));
        GCHandle handle = (GCHandle)ptr;
        return (CLCDWarningLEDDesigner.delegate_proxy_type)handle.Target;
    }

    internal unsafe static AFX_MSGMAP* GetWarningLEDDesignerBaseMessageMap(Microsoft.VisualC.MFC.fd* pThis)
    {
        return WinFormsDialogWarningLightDesignerGetThisMessageMap();
    }

    /// <summary>
    /// Counterpart of InitWarningLEDProxyHandle for fc fields, such as the designer handle that
    /// OnInitDialog reads at offset 264. SetWarningLightDesigner must run on that field before the
    /// designer can be read back.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal unsafe static fc* InitWarningLightDesignerHandle(fc* pDest)
    {
        IntPtr value = (IntPtr)GCHandle.Alloc(null);
        *(void**)pDest = value.ToPointer();
        return pDest;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static fc* SetWarningLightDesigner(fc* pDest, ValviDor.Windows.Forms.LCDDash.WarningLightDesigner designer)
    {
        IntPtr ptr = new IntPtr(*(void**)(pDest));
        GCHandle handle = (GCHandle)ptr;
        handle.Target = designer;
        return pDest;
    }

    [SecuritySafeCritical]
    internal unsafe static ValviDor.Windows.Forms.LCDDash.WarningLightDesigner GetWarningLightDesigner(fc* pSrc)
    {
        IntPtr ptr = new IntPtr(*(void**)(pSrc));
        GCHandle handle = (GCHandle)ptr;
        return (ValviDor.Windows.Forms.LCDDash.WarningLightDesigner)handle.Target;
    }

    /// <summary>
    /// Wraps memcpy_s and turns its return code into MFC exceptions: 0 and 80 count as success, 12
    /// raises AfxThrowMemoryException, and every other code, including 22 and 34, raises
    /// AfxThrowInvalidArgException. The copy is bounded by _S1max, the destination size.
    /// </summary>
    internal unsafe static void CheckedMemcpy(void* _S1, uint _S1max, void* _S2, uint _N)
    {
        switch (memcpy_s(_S1, _S1max, _S2, _N))
        {
            case 0:
            case 80:
                break;
            case 12:
                AfxThrowMemoryException();
                break;
            case 22:
            case 34:
            {
                AfxThrowInvalidArgException();
                break;
            }
            default:
                AfxThrowInvalidArgException();
                break;
        }
    }

    /// <summary>
    /// Builds a reference-counted _bstr_t data block of 12 bytes. Offset 0 holds the converted
    /// BSTR, offset 4 a second pointer set to 0, and offset 8 a count that starts at 1. The block's
    /// address is then stored in the _bstr_t.
    /// </summary>
    internal unsafe static _bstr_t* ConstructBstr(_bstr_t* bstr, sbyte* s)
    {
        _bstr_t.Data_t* ptr = (_bstr_t.Data_t*)@new(12u);
        bool constructed = false;
        _bstr_t.Data_t* value;
        try
        {
            // If ConvertStringToBSTR throws, constructed stays false and the finally block deletes
            // the raw block. A null allocation counts as constructed and is reported below
            // instead.
            if (ptr != (_bstr_t.Data_t*)null)
            {
                *(int*)((nint)ptr + 4) = 0;
                *(int*)((nint)ptr + 8) = 1;
                *(int*)ptr = (int)ConvertStringToBSTR(s);
                value = ptr;
                constructed = true;
            }
            else
            {
                value = (_bstr_t.Data_t*)null;
                constructed = true;
            }
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)ptr);
            }
        }
        *(int*)bstr = (int)value;
        // A null block from a failed allocation is stored first and then raised as a COM error
        // through _com_issue_error.
        if (value == null)
        {
            _com_issue_error(-2147024882);
        }
        return bstr;
    }

    /// <summary>
    /// Releases this _bstr_t's share of the data block and zeroes the stored pointer, so a second
    /// call does nothing. An empty _bstr_t, with stored value 0, is left alone.
    /// </summary>
    internal unsafe static void FreeBstr(_bstr_t* bstr)
    {
        uint data = (uint)(*(int*)bstr);
        if (data != 0u)
        {
            ReleaseBstrData((_bstr_t.Data_t*)data);
            *(int*)bstr = 0;
        }
    }

    /// <summary>
    /// Decrements the count at offset 8 with InterlockedDecrement, so concurrent releases each see
    /// a distinct result. Only the release that brings it to 0 frees the BSTR at offset 0 through
    /// SysFreeString, passes a non-zero pointer at offset 4 to czx, and deletes the block. Returns
    /// the new count, for example 1 when two holders existed and one released.
    /// </summary>
    internal unsafe static uint ReleaseBstrData(_bstr_t.Data_t* data)
    {
        uint refCount = (uint)InterlockedDecrement((int*)((nint)data + 8));
        if (refCount == 0u && data != (_bstr_t.Data_t*)null)
        {
            uint bstr = (uint)(*(int*)data);
            if (bstr != 0u)
            {
                SysFreeString(bstr);
            }
            uint narrowCopy = (uint)(*(int*)((nint)data + 4));
            if (narrowCopy != 0u)
            {
                czx(narrowCopy);
            }
            delete((void*)data);
        }
        return refCount;
    }

    /// <summary>
    /// Extracts a 16-bit code from the HRESULT at offset 4 of the _com_error. If the HRESULT lies
    /// within the 65024 values starting at -2147220992, the code is its distance from that base;
    /// otherwise it is 0. The unsigned cast makes values below the base wrap to large numbers that
    /// fail the test. For example, -2147220991 gives 1, while -2147024882 lands 196110 above the
    /// base and gives 0.
    /// </summary>
    internal unsafe static ushort GetComErrorWCode(_com_error* error)
    {
        int hresult = *(int*)((nint)error + 4);
        int code;
        if ((uint)(hresult + 2147220992) <= 65023u)
        {
            code = (ushort)(hresult + 2147220992);
        }
        else
        {
            code = 0;
        }
        return (ushort)code;
    }

    /// <summary>
    /// Allocates 1940 bytes for a CMainFrame and runs its constructor there. If the constructor
    /// throws, the finally block hands the raw memory to ___CxxCallUnwindDelDtor. A failed
    /// allocation returns null without throwing.
    /// </summary>
    internal unsafe static CObject* CreateMainFrame()
    {
        CMainFrame* ptr = (CMainFrame*)@new(1940u);
        bool constructed = false;
        CMainFrame* value;
        try
        {
            if (ptr != (CMainFrame*)null)
            {
                value = ConstructMainFrame(ptr);
                constructed = true;
            }
            else
            {
                value = (CMainFrame*)null;
                constructed = true;
            }
        }
        finally
        {
            if (!constructed)
            {
                ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&bzw), (void*)ptr);
            }
        }
        return (CObject*)value;
    }

    internal unsafe static CRuntimeClass* GetMainFrameRuntimeClass()
    {
        return FrameWndGetThisClass();
    }

    internal unsafe static AFX_MSGMAP* GetMainFrameMessageMap(CMainFrame* pThis)
    {
        return MainFrameGetThisMessageMap();
    }

    internal unsafe static void DestroyReBar(CReBar* pThis)
    {
        DestroyControlBar((CControlBar*)pThis);
    }

    /// <summary>
    /// Clears bit 0x40000 (mask -262145) in the 32-bit field at offset 32 of the CREATESTRUCT
    /// before the base CFrameWnd PreCreateWindow sees it. The base result is then normalised to 1
    /// or 0.
    /// </summary>
    internal unsafe static int MainFramePreCreateWindow(CMainFrame* pThis, tagCREATESTRUCTA* cs)
    {
        *(int*)((nint)cs + 32) = *(int*)((nint)cs + 32) & -262145;
        int result;
        if (PreCreateWindow((CFrameWnd*)pThis, cs) != 0)
        {
            result = 1;
        }
        else
        {
            result = 0;
        }
        return result;
    }

    internal unsafe static void DestroyNetChatWnd(ha* pThis)
    {
        din((CNetChatWnd*)pThis);
    }

    internal unsafe static void DestroyColorEdit(hb* pThis)
    {
        dgw((CColorEdit*)pThis);
    }

    internal unsafe static void MainFrameOnUpdateConnectionStatus(CMainFrame* pThis, CCmdUI* pCmdUI)
    {
        // The status-bar icon is reloaded only when the connection status changes. The value last
        // shown is cached in shownConnectionStatus, so UI-update polling does not load an icon on every
        // idle pass.
        int status = *(int*)((nint)g_pSystem + 1192);
        // Example: status 0 loads icon resource 130; a later change to any non-zero value, say 2,
        // loads 185; repeated polls that still read 2 do nothing.
        if (status != shownConnectionStatus)
        {
            int iconId;
            if (status == 0)
            {
                iconId = 130;
            }
            else
            {
                iconId = 185;
            }
            // 0x8000 is LR_SHARED: each icon is loaded once and its handle reused on every change.
            HICON__* icon = (HICON__*)LoadImageA(
                (HINSTANCE__*)(*(int*)((nint)AfxGetModuleState() + 12)),
                (sbyte*)(ushort)iconId, 1u, 0, 0, 0x8000u);
            // The icon goes to the status-bar pane for command 59004. CommandToIndex on the status
            // bar at offset 272 finds the pane index, and message 1039 is sent to the window
            // handle at offset 304 with that index and the icon handle.
            int index = CommandToIndex((CStatusBar*)((nint)pThis + 272), 59004u);
            SendMessageA((HWND__*)(*(int*)((nint)pThis + 304)), 1039u, (uint)index, (int)icon);
            // The cache is updated only after the message is sent, so the next poll compares
            // against what is actually shown.
            shownConnectionStatus = status;
        }
    }

    /// <summary>
    /// Opens the help file whose path is read from offset 104 of the application object, with the
    /// frame window (handle at offset 32) as owner. It differs from MainFrameOnHelpContents only in
    /// the HtmlHelp command: 2 here, 1 there.
    /// </summary>
    internal unsafe static void MainFrameOnHelpIndex(CMainFrame* pThis)
    {
        CWinApp* app = (CWinApp*)(*(int*)((nint)AfxGetModuleState() + 4));
        HtmlHelpA((HWND__*)(*(int*)((nint)pThis + 32)), (sbyte*)(*(int*)((nint)app + 104)), 2u, 0u);
    }

    internal unsafe static void MainFrameOnHelpContents(CMainFrame* pThis)
    {
        CWinApp* app = (CWinApp*)(*(int*)((nint)AfxGetModuleState() + 4));
        HtmlHelpA((HWND__*)(*(int*)((nint)pThis + 32)), (sbyte*)(*(int*)((nint)app + 104)), 1u, 0u);
    }

    /// <summary>
    /// Scans toolbar buttons in index order. The reply to message 1048 bounds the loop, each index
    /// is mapped to its command id, and message 1034 is sent for that id; the first id with a
    /// non-zero reply is returned. Returns 0 when none replies non-zero, and 0 is also the value
    /// MainFrameCheckToolButton treats as "clear".
    /// </summary>
    internal unsafe static uint MainFrameGetCheckedToolButton(CMainFrame* pThis)
    {
        CToolBar* toolBar = (CToolBar*)((nint)pThis + 868);
        CToolBarCtrl* pToolBarCtrl = (CToolBarCtrl*)toolBar;
        int buttonCount = SendMessageA((HWND__*)(*(int*)((nint)pToolBarCtrl + 32)), 1048u, 0u, 0);
        for (int i = 0; i < buttonCount; i++)
        {
            uint commandId = GetItemID(toolBar, i);
            if (SendMessageA((HWND__*)(*(int*)((nint)pToolBarCtrl + 32)), 1034u, commandId, 0) != 0)
            {
                return commandId;
            }
        }
        return 0u;
    }

    /// <summary>
    /// A non-zero nID gets message 1026 with 1, and no other button is touched. An nID of 0 walks
    /// every button as MainFrameGetCheckedToolButton does, sending 1026 with 0 to each id for which
    /// message 1034 replies non-zero. Several buttons can therefore be cleared in one call.
    /// </summary>
    internal unsafe static void MainFrameCheckToolButton(CMainFrame* pThis, uint nID)
    {
        CToolBar* toolBar = (CToolBar*)((nint)pThis + 868);
        CToolBarCtrl* pToolBarCtrl = (CToolBarCtrl*)toolBar;
        if (nID != 0u)
        {
            SendMessageA((HWND__*)(*(int*)((nint)pToolBarCtrl + 32)), 1026u, nID, 1);
            return;
        }
        int buttonCount = SendMessageA((HWND__*)(*(int*)((nint)pToolBarCtrl + 32)), 1048u, 0u, 0);
        for (int i = 0; i < buttonCount; i++)
        {
            uint commandId = GetItemID(toolBar, i);
            if (SendMessageA((HWND__*)(*(int*)((nint)pToolBarCtrl + 32)), 1034u, commandId, 0) != 0)
            {
                SendMessageA((HWND__*)(*(int*)((nint)pToolBarCtrl + 32)), 1026u, commandId, 0);
            }
        }
    }

    internal unsafe static void cot(CMainFrame* pThis)
    {
        dhm((CFrameWnd*)pThis);
    }

    /// <summary>
    /// The connection bar at offset 1088 gets dhq with 0 before the authorization dialog and dhq
    /// with 1 after it, so the dialog runs between those two calls. If AuthorizationDialog throws,
    /// the second call is skipped.
    /// </summary>
    internal unsafe static void cou(CMainFrame* pThis)
    {
        CActiveConnectionBar* connectionBar = (CActiveConnectionBar*)((nint)pThis + 1088);
        dhq(connectionBar, 0);
        AuthorizationDialog((CWnd*)pThis);
        dhq(connectionBar, 1);
    }

    internal unsafe static void cov(CMainFrame* pThis, CCmdUI* pCmdUI)
    {
    }

    /// <summary>
    /// Passes the frame's window handle (offset 32) and the message id read through
    /// __imp_uMsgUpdateMulticar to dfo. The handler's result is always 0.
    /// </summary>
    internal unsafe static int MainFrameOnUpdateMulticar(CMainFrame* pThis, uint wParam, int lParam)
    {
        dfo((HWND__*)(*(int*)((nint)pThis + 32)), (uint)(*__imp_uMsgUpdateMulticar), 0u, 1, 1, 0);
        return 0;
    }

    /// <summary>
    /// Dereferences the smart-pointer field. A null interface raises a COM error through
    /// _com_issue_error instead of returning null, and the next two methods follow the same rule
    /// for their interfaces.
    /// </summary>
    internal unsafe static WDS.IClient* GetClientPointer(hd* comPtr)
    {
        uint pointer = (uint)(*(int*)comPtr);
        if (pointer == 0u)
        {
            _com_issue_error(-2147467261);
        }
        return (WDS.IClient*)pointer;
    }

    internal unsafe static WDS.IApplication* GetApplicationPointer(gz* comPtr)
    {
        uint pointer = (uint)(*(int*)comPtr);
        if (pointer == 0u)
        {
            _com_issue_error(-2147467261);
        }
        return (WDS.IApplication*)pointer;
    }

    internal unsafe static IErrorInfo* GetErrorInfoPointer(he* comPtr)
    {
        uint pointer = (uint)(*(int*)comPtr);
        if (pointer == 0u)
        {
            _com_issue_error(-2147467261);
        }
        return (IErrorInfo*)pointer;
    }

    internal unsafe static CRuntimeClass* GetGatewayTabRuntimeClass()
    {
        return TabDialogGetThisClass();
    }

    /// <summary>
    /// Runs the base tab exchange first, then binds controls by dialog id to members at fixed
    /// offsets. Each DDV_MaxChars directly follows the DDX_Text for the same member, as MFC
    /// validation expects: the string at offset 504 (id 1103) is limited to 8 characters and the
    /// one at offset 1520 (id 1711) to 7. Id 1711 is bound both as text and as a control.
    /// </summary>
    internal unsafe static void GatewayTabDoDataExchange(CTabGateway* pThis, CDataExchange* pDX)
    {
        TabDialogDoDataExchange((CTabDialog*)pThis, pDX);
        DDX_Control(pDX, 1376, (CWnd*)((nint)pThis + 156));
        DDX_Control(pDX, 1366, (CWnd*)((nint)pThis + 272));
        DDX_Control(pDX, 1104, (CWnd*)((nint)pThis + 388));
        DDX_Control(pDX, 1105, (CWnd*)((nint)pThis + 764));
        ATL.at* editText = (ATL.at*)((nint)pThis + 504);
        DDX_Text(pDX, 1103, editText);
        DDV_MaxChars(pDX, editText, 8);
        DDX_Control(pDX, 1673, (CWnd*)((nint)pThis + 508));
        ATL.at* secondEditText = (ATL.at*)((nint)pThis + 1520);
        DDX_Text(pDX, 1711, secondEditText);
        DDV_MaxChars(pDX, secondEditText, 7);
        DDX_Control(pDX, 1711, (CWnd*)((nint)pThis + 1524));
    }

    internal unsafe static AFX_MSGMAP* GetGatewayTabMessageMap(CTabGateway* pThis)
    {
        return GatewayTabGetThisMessageMap();
    }

    /// <summary>
    /// If the int at offset 8 of g_pSystem is non-zero, it is set to 0 and the string at offset 148
    /// of this tab is emptied before djz runs with the new module name. With that int already 0,
    /// djz runs directly.
    /// </summary>
    internal unsafe static void GatewayTabOnModuleChanged(CTabGateway* pThis, ATL.at* sModule)
    {
        CSystem* system = (CSystem*)((nint)g_pSystem + 8);
        if (*(int*)system != 0)
        {
            *(int*)system = 0;
            Empty((ATL.ax*)((nint)pThis + 148));
        }
        djz((CTabDialog*)pThis, sModule);
    }

    /// <summary>
    /// Any message routed here only marks the page modified; 0 is the message result.
    /// </summary>
    internal unsafe static int GatewayTabOnModifiedMessage(CTabGateway* pThis, uint wParam, int lParam)
    {
        SetModified(1);
        return 0;
    }

    internal unsafe static int cqg(CTabGateway* pThis, uint wParam, int lParam)
    {
        cqd(pThis);
        return 0;
    }

    internal unsafe static void GatewayTabOnChange(CTabGateway* pThis)
    {
        SetModified(1);
    }

    /// <summary>
    /// Turns GetLastError into an HRESULT and throws it through AtlThrowImpl. A value that is zero
    /// or negative as an int passes through unchanged, while a positive code keeps its low 16 bits
    /// under the 0x80070000 prefix. Example: error 5 becomes 0x80070005, which is -2147024891 as an
    /// int.
    /// </summary>
    internal static void ThrowLastWin32Error()
    {
        uint error = GetLastError();
        uint hresult;
        if ((int)error <= 0)
        {
            hresult = error;
        }
        else
        {
            hresult = (error & 65535u) | 2147942400u;
        }
        AtlThrowImpl((int)hresult);
    }

    internal unsafe static void GdiplusFree(void* in_pVoid)
    {
        GdipFree(in_pVoid);
    }

    internal unsafe static void DeleteGraphics(Gdiplus.Graphics* graphics)
    {
        GdipDeleteGraphics(*(void**)graphics);
    }

    /// <summary>
    /// Draws at (x, y) using the native image pointer at offset 4 of the Image wrapper, or a null
    /// native image when image is null. A failing status is also stored at offset 4 of the Graphics
    /// wrapper as its last status; success leaves the stored value unchanged.
    /// </summary>
    internal unsafe static Gdiplus.Status DrawImage(Gdiplus.Graphics* graphics, Gdiplus.Image* image, int x, int y)
    {
        Gdiplus.GpImage* nativeImage;
        if (image != null)
        {
            nativeImage = *(Gdiplus.GpImage**)((nint)image + 4);
        }
        else
        {
            nativeImage = (Gdiplus.GpImage*)null;
        }
        Gdiplus.Status status = GdipDrawImageI(*(void**)graphics, nativeImage, x, y);
        Gdiplus.Status result;
        if (status != Gdiplus.Status.Ok)
        {
            checked
            {
                *(int*)((nint)graphics + 4) = (int)status;
            }
            result = status;
        }
        else
        {
            result = Gdiplus.Status.Ok;
        }
        return result;
    }

    /// <summary>
    /// Follows the same pattern: the native image at offset 4 is queried, and a failure is recorded
    /// at offset 8 of the Image wrapper before being returned. size is passed through as the
    /// palette buffer's byte size.
    /// </summary>
    internal unsafe static Gdiplus.Status GetImagePalette(Gdiplus.Image* image, Gdiplus.ColorPalette* palette, int size)
    {
        Gdiplus.Status status = GdipGetImagePalette(*(void**)((nint)image + 4),
            palette, size);
        Gdiplus.Status result;
        if (status != Gdiplus.Status.Ok)
        {
            checked
            {
                *(int*)((nint)image + 8) = (int)status;
            }
            result = status;
        }
        else
        {
            result = Gdiplus.Status.Ok;
        }
        return result;
    }

    /// <summary>
    /// Locks the rectangle of the native bitmap at offset 4 with the given flags and pixel format
    /// into lockedBitmapData. As with the other wrappers, a non-Ok status is written to offset 8
    /// and returned.
    /// </summary>
    internal unsafe static Gdiplus.Status LockBitmapBits(Gdiplus.Bitmap* bitmap, Gdiplus.Rect* rect, uint flags, int format,
        Gdiplus.BitmapData* lockedBitmapData)
    {
        Gdiplus.Status status = GdipBitmapLockBits(*(uint*)((nint)bitmap + 4), rect,
            flags, format, lockedBitmapData);
        Gdiplus.Status result;
        if (status != Gdiplus.Status.Ok)
        {
            checked
            {
                *(int*)((nint)bitmap + 8) = (int)status;
            }
            result = status;
        }
        else
        {
            result = Gdiplus.Status.Ok;
        }
        return result;
    }

    /// <summary>
    /// Looks through four 4-byte cache slots in order. InterlockedExchange takes a slot's DC and
    /// leaves 0 behind in one step, so two callers cannot both take the same cached DC. If all four
    /// slots are empty, a new memory DC compatible with the screen is created.
    /// </summary>
    internal unsafe static HDC__* GetCachedDC(ATL.CImage.CDCCache* cache)
    {
        ATL.CImage.CDCCache* slot = cache;
        int index = 0;
        do
        {
            HDC__* ptr = (HDC__*)InterlockedExchange((int*)slot, 0);
            if (ptr != (HDC__*)null)
            {
                return ptr;
            }
            index++;
            slot = (ATL.CImage.CDCCache*)((nint)slot + 4);
        } while (index < 4);
        return CreateCompatibleDC(null);
    }

    internal unsafe static void DestroyImage(ATL.CImage* image)
    {
        // All cached bitmap fields are reset before DeleteObject. The transparent-colour fields at
        // +32/+36 are reset to -1, which leaves the object in its empty state.
        if (*(void**)((nint)image + 4) != null)
        {
            // The handle is copied before the fields are zeroed, so DeleteObject still receives
            // it. Nothing happens when the handle at offset 4 is already null.
            void* bitmapHandle = *(void**)((nint)image + 4);
            checked
            {
                *(int*)((nint)image + 4) = 0;
                *(int*)((nint)image + 8) = 0;
                *(int*)((nint)image + 12) = 0;
                *(int*)((nint)image + 16) = 0;
                *(int*)((nint)image + 24) = 0;
                *(int*)((nint)image + 20) = 0;
                *(int*)((nint)image + 32) = -1;
                *(int*)((nint)image + 36) = -1;
                *(sbyte*)((nint)image + 29) = 0;
                *(sbyte*)((nint)image + 28) = 0;
            }
            DeleteObject(bitmapHandle);
        }
    }

    /// <summary>
    /// These four getters read fields that DestroyImage resets, so after it they return null or 0:
    /// bits at offset 8, width at 12, height at 16 and pitch at 20.
    /// </summary>
    internal unsafe static void* GetImageBits(ATL.CImage* image)
    {
        return *(void**)((nint)image + 8);
    }

    internal unsafe static int GetImageHeight(ATL.CImage* image)
    {
        return *(int*)((nint)image + 16);
    }

    internal unsafe static int GetImagePitch(ATL.CImage* image)
    {
        return *(int*)((nint)image + 20);
    }

    internal unsafe static int GetImageWidth(ATL.CImage* image)
    {
        return *(int*)((nint)image + 12);
    }

    internal unsafe static CRuntimeClass* GetLCDisplayTabRuntimeClass()
    {
        return DialogGetThisClass();
    }

    /// <summary>
    /// Runs the base exchange first, then binds controls and values. The unsigned value at offset
    /// 1484 (id 1187) must lie in 0 to 40 and the byte at offset 1608 (id 1751) in 0 to 60. Each
    /// range check sits right after its DDX_Text so that a failure points at that control. Id 1187
    /// is bound both as a control at offset 1364 and as text.
    /// </summary>
    internal unsafe static void LCDisplayTabDoDataExchange(CTabLCDisplay* pThis, CDataExchange* pDX)
    {
        TabDialogDoDataExchange((CTabDialog*)pThis, pDX);
        DDX_Control(pDX, 1066, (CWnd*)((nint)pThis + 272));
        DDX_Control(pDX, 1163, (CWnd*)((nint)pThis + 156));
        DDX_Control(pDX, 1680, (CWnd*)((nint)pThis + 428));
        DDX_Control(pDX, 1164, (CWnd*)((nint)pThis + 544));
        DDX_Control(pDX, 1166, (CWnd*)((nint)pThis + 660));
        DDX_Control(pDX, 1167, (CWnd*)((nint)pThis + 776));
        DDX_Control(pDX, 1168, (CWnd*)((nint)pThis + 892));
        DDX_Control(pDX, 1682, (CWnd*)((nint)pThis + 1124));
        DDX_Control(pDX, 1683, (CWnd*)((nint)pThis + 1240));
        DDX_Check(pDX, 1653, (int*)((nint)pThis + 1356));
        DDX_Check(pDX, 1684, (int*)((nint)pThis + 1360));
        DDX_Control(pDX, 1187, (CWnd*)((nint)pThis + 1364));
        DDX_Check(pDX, 1188, (int*)((nint)pThis + 1480));
        uint* editValue = (uint*)((nint)pThis + 1484);
        DDX_Text(pDX, 1187, editValue);
        DDV_MinMaxUInt(pDX, *editValue, 0u, 40u);
        DDX_Text(pDX, 1728, (ATL.at*)((nint)pThis + 1488));
        DDX_Control(pDX, 1687, (CWnd*)((nint)pThis + 1492));
        DDX_Control(pDX, 1165, (CWnd*)((nint)pThis + 1008));
        byte* ptr = (byte*)((nint)pThis + 1608);
        DDX_Text(pDX, 1751, ptr);
        DDV_MinMaxByte(pDX, *ptr, 0, 60);
        DDX_Control(pDX, 1752, (CWnd*)((nint)pThis + 1612));
        DDX_Check(pDX, 1750, (int*)((nint)pThis + 1728));
    }

    internal unsafe static AFX_MSGMAP* GetLCDisplayTabMessageMap(CTabLCDisplay* pThis)
    {
        return LCDisplayTabGetThisMessageMap();
    }

    /// <summary>
    /// Only scroll events from a control carry a non-null pScrollBar. Those pass the control's id
    /// to csm and mark the page modified, while window scroll bars (null) are ignored; nSBCode and
    /// nPos are not used.
    /// </summary>
    internal unsafe static void LCDisplayTabOnScroll(CTabLCDisplay* pThis, uint nSBCode, uint nPos, CScrollBar* pScrollBar)
    {
        if (pScrollBar != null)
        {
            csm(pThis, GetDlgCtrlID((CWnd*)pScrollBar));
            SetModified(1);
        }
    }

    internal unsafe static void DestroyTypedArray(ez* pThis)
    {
        DestroyObArray((CObArray*)pThis);
    }

    /// <summary>
    /// Appends an item. The reply to message 4100 from the list window (handle at offset 188)
    /// supplies the insert position, the new item is selected, and its index is returned.
    /// </summary>
    internal unsafe static int LCDisplayTabAddItem(CTabLCDisplay* pThis)
    {
        int itemCount = SendMessageA((HWND__*)(*(int*)((nint)pThis + 188)), 4100u, 0u, 0);
        CListCtrl* listCtrl = (CListCtrl*)((nint)pThis + 156);
        int item = InsertItem(listCtrl, 1u, itemCount, -1, 0u, 0u, 0, 0);
        SelectListItem(listCtrl, item);
        return item;
    }

    /// <summary>
    /// Recomputes control enablement from the list state. With 3 items and 2 selected, the control
    /// at offset 544 is off because it needs exactly one selection. Those at 660, 776 and 892 are
    /// on because items exist and message 4146 replies non-zero. The one at 1008 is on because 3 is
    /// below 10, and it turns off at 10 items.
    /// </summary>
    internal unsafe static void LCDisplayTabUpdateControls(CTabLCDisplay* pThis)
    {
        int oneSelected = (SendMessageA((HWND__*)(*(int*)((nint)pThis + 188)), 4146u, 0u, 0) == 1) ? 1 : 0;
        EnableWindow((CWnd*)((nint)pThis + 544), oneSelected);

        int anySelected;
        if (SendMessageA((HWND__*)(*(int*)((nint)pThis + 188)), 4100u, 0u, 0) != 0 &&
            (uint)SendMessageA((HWND__*)(*(int*)((nint)pThis + 188)), 4146u, 0u, 0) > 0u)
        {
            anySelected = 1;
        }
        else
        {
            anySelected = 0;
        }
        EnableWindow((CWnd*)((nint)pThis + 660), anySelected);
        EnableWindow((CWnd*)((nint)pThis + 776), anySelected);
        EnableWindow((CWnd*)((nint)pThis + 892), anySelected);
        int belowLimit = (SendMessageA((HWND__*)(*(int*)((nint)pThis + 188)), 4100u, 0u, 0) < 10) ? 1 : 0;
        EnableWindow((CWnd*)((nint)pThis + 1008), belowLimit);
        // dkl is asked about the module string at offset 148 with a null window here; its result
        // drives both the control at offset 1364 and item 1188.
        int moduleCheckPassed = dkl(g_pSystem, (ATL.at*)((nint)pThis + 148), null);
        EnableWindow((CWnd*)((nint)pThis + 1364), moduleCheckPassed);
        EnableWindow(GetDlgItem((CWnd*)pThis, 1188), moduleCheckPassed);
        // Items 1729 and 1751 follow the check state of buttons 1684 and 1750.
        int checked1684 = (int)IsDlgButtonChecked((CWnd*)pThis, 1684);
        EnableWindow(GetDlgItem((CWnd*)pThis, 1729), checked1684);
        int checked1750 = (int)IsDlgButtonChecked((CWnd*)pThis, 1750);
        EnableWindow(GetDlgItem((CWnd*)pThis, 1751), checked1750);
    }

    /// <summary>
    /// Refreshes enablement before csx runs, then sets pResult to 0.
    /// </summary>
    internal unsafe static void LCDisplayTabOnItemChanged(CTabLCDisplay* pThis, tagNMHDR* pNMHDR, int* pResult)
    {
        LCDisplayTabUpdateControls(pThis);
        csx(pThis);
        *pResult = 0;
    }

    /// <summary>
    /// Only a notification whose int at offset 12 is 0 or more triggers cst; values of -1 and below
    /// are ignored.
    /// </summary>
    internal unsafe static void LCDisplayTabOnItemActivate(CTabLCDisplay* pThis, tagNMHDR* pNMHDR, int* pResult)
    {
        if (*(int*)((nint)pNMHDR + 12) > -1)
        {
            cst(pThis);
        }
        *pResult = 0;
    }

    internal unsafe static void ctd(CTabLCDisplay* pThis)
    {
        LCDisplayTabUpdateControls(pThis);
        SetModified(1);
    }

    /// <summary>
    /// When box 1188 is checked and dkl, now given this window, returns 0, the box is unchecked
    /// again. The method then returns without marking the page modified or changing the control at
    /// offset 1364. Otherwise that control follows the check state and the page is marked modified.
    /// </summary>
    internal unsafe static void LCDisplayTabOnCheckChanged(CTabLCDisplay* pThis)
    {
        int check = (int)IsDlgButtonChecked((CWnd*)pThis, 1188);
        if (check != 0 && dkl(g_pSystem, (ATL.at*)((nint)pThis + 148), (CWnd*)pThis) == 0)
        {
            CheckDlgButton((CWnd*)pThis, 1188, 0u);
            return;
        }
        EnableWindow((CWnd*)((nint)pThis + 1364), check);
        SetModified(1);
    }

    internal unsafe static void ctj(CTabLCDisplay* pThis)
    {
        LCDisplayTabUpdateControls(pThis);
        SetModified(1);
    }

    /// <summary>
    /// Adds an 8-byte header to the request, allocates with malloc, and pushes the block onto the
    /// singly linked list whose head is the first field of _this; the new node's first field takes
    /// the old head. The caller gets the address just past the header, so a 100-byte request
    /// mallocs 108 bytes and returns node + 8. A request within 8 of uint.MaxValue goes to
    /// AtlThrowImpl, and a failed malloc returns null without changing the list.
    /// </summary>
    internal unsafe static void* AllocateSafeBuffer(ATL._ATL_SAFE_ALLOCA_IMPL.au* _this,
        uint nRequestedSize)
    {
        uint allocationSize = 0u;
        if (uint.MaxValue - nRequestedSize >= 8u)
        {
            allocationSize = nRequestedSize + 8u;
        }
        else
        {
            AtlThrowImpl(-2147024362);
        }
        ATL._ATL_SAFE_ALLOCA_IMPL.au.CAtlSafeAllocBufferNode* ptr =
            (ATL._ATL_SAFE_ALLOCA_IMPL.au.CAtlSafeAllocBufferNode*)malloc(allocationSize);
        if (ptr == null)
        {
            return null;
        }
        *(int*)ptr = *(int*)_this;
        *(int*)_this = (int)ptr;
        return (void*)((nint)ptr + 8);
    }

    /// <summary>
    /// The converter's pointer equals its inline buffer at offset 4 unless AtlConvAllocMemory moved
    /// it to the heap; only a heap buffer is freed.
    /// </summary>
    internal unsafe static void DestroyA2WBuffer(ATL.ay* converter)
    {
        char* buffer = *(char**)converter;
        if ((nint)buffer != (nint)converter + 4)
        {
            free((void*)buffer);
        }
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static fu* SetTemplate(fu* pDest, ValviDor.Windows.Forms.LCDDash.Template template)
    {
        IntPtr ptr = new IntPtr(*(void**)(pDest));
        GCHandle handle = (GCHandle)ptr;
        handle.Target = template;
        return pDest;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void FreeScreenWrapperHandle(hs* pSrc)
    {
        IntPtr ptr = new IntPtr(*(void**)(pSrc));
        GCHandle handle = (GCHandle)ptr;
        handle.Free();
        *(int*)pSrc = 0;
    }

    [SecuritySafeCritical]
    internal unsafe static LCDScreen.CLCDScreenWrapper GetScreenWrapper(hs* pSrc)
    {
        IntPtr ptr = new IntPtr(*(void**)pSrc);
        GCHandle handle = (GCHandle)ptr;
        return (LCDScreen.CLCDScreenWrapper)handle.Target;
    }

    /// <summary>
    /// Converts a narrow string in code page nCodePage into the converter's buffer, starting with
    /// the inline buffer of 128 wide characters at offset 4. length counts the terminator, so "abc"
    /// gives 4 and the terminator is converted as well. A null psz stores a null buffer pointer and
    /// converts nothing.
    /// </summary>
    internal unsafe static void InitA2WBuffer(ATL.ay* pStringOut, sbyte* psz, uint nCodePage)
    {
        if (psz == null)
        {
            *(int*)pStringOut = 0;
            return;
        }
        int length = lstrlenA(psz) + 1;
        AtlConvAllocMemory((char**)pStringOut, length, (char*)((nint)pStringOut + 4), 128);
        if (MultiByteToWideChar(nCodePage, 0u, psz, length, *(char**)pStringOut, length) == 0)
        {
            // Only last-error value 122 leads to a retry. The required length is queried with a
            // null output buffer, the buffer is resized to that length, and the conversion is
            // repeated. Any other failure, or a failed retry, throws through ThrowLastWin32Error.
            if (GetLastError() == 122u)
            {
                int requiredLength = MultiByteToWideChar(nCodePage, 0u, psz, length, null, 0);
                AtlConvAllocMemory((char**)pStringOut, requiredLength, (char*)((nint)pStringOut + 4), 128);
                if (MultiByteToWideChar(nCodePage, 0u, psz, length,
                    *(char**)pStringOut, requiredLength) != 0)
                {
                    return;
                }
            }
            ThrowLastWin32Error();
        }
    }

    /// <summary>
    /// Performs checked unsigned addition. On overflow it returns an error HRESULT and leaves
    /// *ptResult untouched; otherwise it writes the sum and returns 0. Example: tLeft = 4294967290
    /// with tRight = 10 fails, because 4294967295 - 4294967290 = 5 is less than 10.
    /// </summary>
    internal unsafe static int AtlAdd(uint* ptResult, uint tLeft, uint tRight)
    {
        if (uint.MaxValue - tLeft < tRight)
        {
            return -2147024362;
        }
        *ptResult = tLeft + tRight;
        return 0;
    }

    /// <summary>
    /// Makes *ppBuff hold at least nLength wide characters, preferring the fixed buffer. A heap
    /// buffer is either grown with _recalloc or freed in favour of the fixed buffer, while a fixed
    /// buffer is replaced by a calloc block when nLength exceeds nFixedBufferLength. Example with
    /// 128 fixed: a request for 200 from the fixed buffer callocs 400 bytes, and a later request
    /// for 50 frees that block and returns to the fixed buffer. Null arguments and negative lengths
    /// throw one error code; allocation failure throws another.
    /// </summary>
    internal unsafe static void AtlConvAllocMemory(char** ppBuff, int nLength, char* pszFixedBuffer, int nFixedBufferLength)
    {
        if (ppBuff == null)
        {
            AtlThrowImpl(-2147024809);
        }
        if (nLength < 0)
        {
            AtlThrowImpl(-2147024809);
        }
        if (pszFixedBuffer == null)
        {
            AtlThrowImpl(-2147024809);
        }
        char* current = *ppBuff;
        if (current != pszFixedBuffer)
        {
            if (nLength > nFixedBufferLength)
            {
                // _recalloc receives the old pointer, so on success the old block is not freed
                // separately.
                char* ptr = (char*)_recalloc((void*)current, (uint)nLength, 2u);
                if (ptr == null)
                {
                    AtlThrowImpl(-2147024882);
                }
                *ppBuff = ptr;
            }
            else
            {
                free((void*)current);
                *ppBuff = pszFixedBuffer;
            }
        }
        else if (nLength > nFixedBufferLength)
        {
            *ppBuff = (char*)calloc((uint)nLength, 2u);
        }
        else
        {
            *ppBuff = pszFixedBuffer;
        }
        // This check catches a failed calloc in the fixed-to-heap case, which has no check of its
        // own.
        if (*ppBuff == null)
        {
            AtlThrowImpl(-2147024882);
        }
    }

    internal unsafe static CRuntimeClass* GetTemplateSelectorFormRuntimeClass()
    {
        return DialogGetThisClass();
    }

    internal unsafe static void DestroyFormWindow(Microsoft.VisualC.MFC.hw* pThis)
    {
        DestroyWnd((CWnd*)pThis);
    }

    internal unsafe static void TemplateSelectorFormDoDataExchange(CTemplateSelectorForm* pThis, CDataExchange* pDX)
    {
    }

    internal unsafe static AFX_MSGMAP* GetTemplateSelectorFormMessageMap(CTemplateSelectorForm* pThis)
    {
        return TemplateSelectorFormGetThisMessageMap();
    }

    /// <summary>
    /// The selected template is stored in the GCHandle at offset 276 before EndDialog with 1, so it
    /// can be read after the dialog closes. The selector comes from the handle at offset 264.
    /// </summary>
    internal unsafe static void TemplateSelectorFormOnCreateClick(CTemplateSelectorForm* pThis, object sender, EventArgs e)
    {
        ValviDor.Windows.Forms.LCDDash.TemplateSelector selector = GetTemplateSelector((hu*)((nint)pThis + 264));
        SetTemplate((fu*)((nint)pThis + 276), selector.SelectedTemplate);
        EndDialog((CDialog*)pThis, 1);
    }

    /// <summary>
    /// Ends the dialog with 2 and leaves the template handle as it was.
    /// </summary>
    internal unsafe static void TemplateSelectorFormOnCloseClick(CTemplateSelectorForm* pThis, object sender, EventArgs e)
    {
        EndDialog((CDialog*)pThis, 2);
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void FreeTemplateSelectorHandle(hu* pSrc)
    {
        IntPtr ptr = new IntPtr(*(void**)(pSrc));
        GCHandle handle = (GCHandle)ptr;
        handle.Free();
        *(int*)pSrc = 0;
    }

    /// <summary>
    /// Allocates a GCHandle with a null target and stores it in pDest, as the other Init helpers
    /// do, for the ht field type.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal unsafe static ht* cup(ht* pDest)
    {
        IntPtr value = (IntPtr)GCHandle.Alloc(null);
        *(void**)pDest = value.ToPointer();
        return pDest;
    }
}
