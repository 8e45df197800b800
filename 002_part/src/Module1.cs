/*
 * Static helpers let managed code drive native MFC-style objects of an LCD dashboard editor by
 * reading and writing their fields at fixed byte offsets. They provide bounds-checked element
 * access for pointer, string and byte arrays, and temporary buffers that live either inline or on
 * the heap. They also provide factory and class-registration pairs for the gauge, plot, graph,
 * range-marker and screen objects, and versioned archive serialization that checks the global
 * g_uVersion to decide which fields a stored file holds. The alarm dialog, the shift-lights tab
 * and two dialogs hosting WinForms controls are handled here; the hosting dialogs keep managed
 * objects in GCHandle slots inside native memory, and each slot must be set up by its Init method
 * before Set or Get, while Free releases the handle and zeroes the slot. Each serializer's store
 * and load branches must keep the same field order, because the archive stores raw values one
 * after another.
 */
using ValviDor.Windows.Forms.LCDDash;
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>
    /// Every path through this method ends in a throw call, including hr 0, so pass only failure
    /// codes.
    /// </summary>
    internal static void ThrowComError(int hr)
    {
        // -2147024882 is the value the temp-buffer allocators pass when malloc returns null, and
        // it becomes a memory exception. Any other code becomes an OLE exception carrying hr.
        if (hr == -2147024882)
        {
            AfxThrowMemoryException();
        }

        AfxThrowOleException(hr);
    }

    internal unsafe static void DestroyComBstr(ATL.CComBSTR* bstr)
    {
        // The string pointer is read from the first 4 bytes of the wrapper and handed to
        // SysFreeString. The wrapper's own storage is left to its owner.
        SysFreeString(*(int*)bstr);
    }

    internal unsafe static void RegisterAtExit()
    {
        _atexit_m((delegate*<void>)(&byz));
    }

    internal unsafe static int AddString(CStringArray* array, ATL.at* newElement)
    {
        // The word at offset 8 of an MFC array is its element count, which the bounds checks below
        // also compare against. Appending therefore uses the current count as the new index: with
        // 3 strings the new one goes to index 3, SetAtGrow extends the array to 4, and 3 is
        // returned.
        int index = *(int*)((nint)array + 8);
        SetAtGrow(array, index, newElement);
        return index;
    }

    internal unsafe static int GetObArraySize(CObArray* array)
    {
        return *(int*)((nint)array + 8);
    }

    internal unsafe static ATL.at* GetStringAt(CStringArray* array, int nIndex)
    {
        if (nIndex >= 0 && nIndex < *(int*)((nint)array + 8))
        {
            // Offset 4 holds the pointer to element storage and each element is 4 bytes wide.
            // Index 2 with storage at 0x1000 yields 0x1008. The result points into the array's
            // storage, so it stays valid only until the array is resized.
            return (ATL.at*)(nIndex * 4 + *(int*)((nint)array + 4));
        }

        // Negative or too-large indexes go to the invalid-argument exception; on an empty array
        // every index does. The null return is reached only if that call comes back.
        AfxThrowInvalidArgException();
        return null;
    }

    internal unsafe static void LowLevelDelete(void* p)
    {
        delete(p);
    }

    internal unsafe static void* LowLevelNew(uint nSize)
    {
        return @new(nSize);
    }

    internal unsafe static CWinApp* AfxGetApp()
    {
        // The application object is the word at offset 4 of the module state.
        return (CWinApp*)*(int*)((nint)AfxGetModuleState() + 4);
    }

    internal unsafe static void DestroyTypedArray(el* array)
    {
        DestroyObArray((CObArray*)array);
    }

    internal unsafe static void DestroyTypedArray(em* array)
    {
        DestroyObArray((CObArray*)array);
    }

    internal unsafe static CRuntimeClass* GetAlarmDlgRuntimeClass()
    {
        return dby();
    }

    internal unsafe static void AlarmDlgDoDataExchange(CLCDAlarmDlg* alarmDlg, CDataExchange* pDX)
    {
        // The base alarm-dialog exchange runs first. The entries after it bind to fields of the
        // object whose address is stored at offset 1296, not to fields of the dialog itself.
        dbg((CAlarmDlg*)alarmDlg, pDX);
        DDX_Check(pDX, 1653, (int*)(*(int*)((nint)alarmDlg + 1296) + 60));
        DDX_Check(pDX, 1687, (int*)(*(int*)((nint)alarmDlg + 1296) + 4));
        DDX_Check(pDX, 1686, (int*)(*(int*)((nint)alarmDlg + 1296) + 56));
        // Control 1722 is subclassed into the window member at offset 1300 and is also exchanged
        // as text with the string at offset 64 of that data object; the control binding comes
        // first on each pass.
        DDX_Control(pDX, 1722, (CWnd*)((nint)alarmDlg + 1300));
        DDX_Text(pDX, 1722, (ATL.at*)(*(int*)((nint)alarmDlg + 1296) + 64));
        DDX_Check(pDX, 1723, (int*)(*(int*)((nint)alarmDlg + 1296) + 72));
    }

    internal unsafe static AFX_MSGMAP* GetAlarmDlgMessageMap(CLCDAlarmDlg* alarmDlg)
    {
        return AlarmDlgGetThisMessageMap();
    }

    internal unsafe static void AlarmDlgNotifyChange(CLCDAlarmDlg* alarmDlg)
    {
        dbo((CAlarmDlg*)alarmDlg);
    }

    internal unsafe static void AlarmDlgNotifyEditChange(CLCDAlarmDlg* alarmDlg)
    {
        dbo((CAlarmDlg*)alarmDlg);
    }

    internal unsafe static int AlarmDlgIsModified(CLCDAlarmDlg* alarmDlg)
    {
        int anyChecked;
        // The base state is computed before the checkbox test, so it is evaluated on every call.
        int baseModified = dbn((CAlarmDlg*)alarmDlg);
        if (IsDlgButtonChecked((CWnd*)alarmDlg, 1687) == 0u && IsDlgButtonChecked((CWnd*)alarmDlg, 1653) == 0u && IsDlgButtonChecked((CWnd*)alarmDlg, 1686) == 0u)
        {
            anyChecked = 0;
        }
        else
        {
            anyChecked = 1;
        }

        // Checking any one of the three checkboxes 1687, 1653 and 1686 marks the dialog modified
        // whatever the base says. Base 0 with only 1686 checked gives 0 | 1 = 1; base 0 with none
        // checked gives 0.
        return anyChecked | baseModified;
    }

    internal unsafe static void AlarmDlgOnActionCheckChanged(CLCDAlarmDlg* alarmDlg)
    {
        // Message 240 goes to the window handle stored at offset 968. Only a reply of exactly 1
        // enables control 1723; any other reply disables it before dbj runs.
        int enable = SendMessageA(*(int*)((nint)alarmDlg + 968), 240u, 0u, 0) == 1 ? 1 : 0;
        EnableWindow(GetDlgItem((CWnd*)alarmDlg, 1723), enable);
        dbj((CAlarmDlg*)alarmDlg);
    }

    internal unsafe static void AlarmDlgOnDefaultBitmapChanged(CLCDAlarmDlg* alarmDlg)
    {
        // Control 1724 is the inverse of checkbox 1723: unchecked enables it, checked disables it.
        int enable = IsDlgButtonChecked((CWnd*)alarmDlg, 1723) == 0u ? 1 : 0;
        EnableWindow(GetDlgItem((CWnd*)alarmDlg, 1724), enable);
        // Each of the four bitmap handlers here ends with cbm, after its enable-state change or
        // base bitmap operation.
        cbm(alarmDlg);
    }

    internal unsafe static void AlarmDlgOnBitmapLoad(CLCDAlarmDlg* alarmDlg)
    {
        dbi((CAlarmDlg*)alarmDlg);
        cbm(alarmDlg);
    }

    internal unsafe static void AlarmDlgOnBitmapClear(CLCDAlarmDlg* alarmDlg)
    {
        dbm((CAlarmDlg*)alarmDlg);
        cbm(alarmDlg);
    }

    internal unsafe static void AlarmDlgOnBitmapRecall(CLCDAlarmDlg* alarmDlg)
    {
        dbl((CAlarmDlg*)alarmDlg);
        cbm(alarmDlg);
    }

    internal unsafe static void DestroyTempBufferA(ATL.av* buffer)
    {
        // The first word points either at the inline storage starting 4 bytes into the buffer
        // object or at a malloc block. Only a malloc block is freed, so destroying a buffer that
        // never left its inline storage does nothing.
        if (!(*(int*)buffer == (nint)buffer + 4))
        {
            FreeTempBufferA(buffer);
        }
    }

    internal unsafe static void DestroyTempBufferW(ATL.aw* buffer)
    {
        // Same rule as the narrow buffer: only a pointer that differs from the inline address is
        // freed.
        if (!(*(int*)buffer == (nint)buffer + 4))
        {
            FreeTempBufferW(buffer);
        }
    }

    internal unsafe static void FreeTempBufferA(ATL.av* buffer)
    {
        free(*(int*)buffer);
    }

    internal unsafe static void FreeTempBufferW(ATL.aw* buffer)
    {
        free(*(int*)buffer);
    }

    internal unsafe static void AllocateTempBufferA(ATL.av* buffer, uint nBytes)
    {
        // nBytes goes straight to malloc, so it is a byte count, not a character count.
        sbyte* memory = (sbyte*)malloc(nBytes);
        if (memory == null)
        {
            // On failure the memory-exception code is raised. On success the block's address is
            // stored in the first word; it no longer equals the inline address, so
            // DestroyTempBufferA will free it.
            ThrowComError(-2147024882);
        }

        *(int*)buffer = (int)memory;
    }

    internal unsafe static void AllocateTempBufferW(ATL.aw* buffer, uint nBytes)
    {
        // This is also a byte count; each wide char takes 2 bytes.
        char* memory = (char*)malloc(nBytes);
        if (memory == null)
        {
            ThrowComError(-2147024882);
        }

        *(int*)buffer = (int)memory;
    }

    /// <summary>
    /// Writes the length prefix and then the raw characters. The reading side (ReadString) must consume
    /// this same layout.
    /// </summary>
    internal unsafe static CArchive* WriteString(CArchive* ar, ATL.at* str)
    {
        AfxWriteStringLength(ar, (uint)GetLength((ATL.ax*)str), 0);
        Write(ar, (void*)GetString((ATL.ax*)str), (uint)GetLength((ATL.ax*)str));
        return ar;
    }

    internal unsafe static int ShowMessageBox(CWnd* wnd, sbyte* lpszText, sbyte* lpszCaption, uint nType)
    {
        return MessageBox(wnd, lpszText, lpszCaption, nType);
    }

    internal unsafe static void FreeControlCreationHandle(Microsoft.VisualC.MFC.CControlCreationInfoEx* info)
    {
        // The GCHandle value sits at offset 4 of the creation info. After it is freed the field is
        // set to 0, so it no longer holds a released handle value.
        GCHandle handle = (GCHandle)(IntPtr)(*(int*)((nint)info + 4));
        handle.Free();
        *(int*)((nint)info + 4) = 0;
    }

    internal unsafe static CRuntimeClass* GetDesignerFormRuntimeClass()
    {
        return DialogGetThisClass();
    }

    internal unsafe static void DestroyFormWindow(Microsoft.VisualC.MFC.fr* form)
    {
        DestroyWnd((CWnd*)form);
    }

    internal unsafe static void DesignerFormDoDataExchange(CLCDDesignerForm* form, CDataExchange* pDX)
    {
    }

    internal unsafe static AFX_MSGMAP* GetDesignerFormMessageMap(CLCDDesignerForm* form)
    {
        return DesignerFormGetThisMessageMap();
    }

    internal unsafe static int DesignerFormOnInitDialog(CLCDDesignerForm* form)
    {
        // Base initialisation runs first, then UpdateData with 0 pushes member values into the
        // controls. Only after that is the hosted designer taken from the GCHandle slot at offset
        // 264.
        OnInitDialog((Microsoft.VisualC.MFC.fq*)form);
        UpdateData((CWnd*)form, 0);
        LCDDesigner designer = GetDesigner((fs*)((nint)form + 264));
        // The proxy slot is at offset 272 (268 plus 4) and the template slot at offset 276. The
        // proxy routes the WinForms button clicks back to this native form.
        fv* proxyHandle = (fv*)((nint)form + 268 + 4);
        // The proxy is created on first need and stored in the slot, so both buttons share one
        // proxy instance; the second null check finds it already set.
        if (GetDesignerProxy(proxyHandle) == null)
        {
            SetDesignerProxy(proxyHandle, new CLCDDesignerForm.delegate_proxy_type(form));
        }

        CLCDDesignerForm.delegate_proxy_type cancelProxy;
        CLCDDesignerForm.delegate_proxy_type okProxy = GetDesignerProxy(proxyHandle);
        designer.uxOK.Click += new EventHandler(okProxy.OnOKClick);
        if (GetDesignerProxy(proxyHandle) == null)
        {
            SetDesignerProxy(proxyHandle, new CLCDDesignerForm.delegate_proxy_type(form));
        }

        cancelProxy = GetDesignerProxy(proxyHandle);
        designer.uxCancel.Click += new EventHandler(cancelProxy.OnCancelClick);
        // EditTemplate receives the Template held in the slot at offset 276. If that slot still
        // has the null target set by InitTemplateHandle, it receives null.
        designer.EditTemplate(GetTemplate((fu*)((nint)form + 276)));
        // Returning 1 tells MFC the focus was not set explicitly, so the default focus rules
        // apply.
        return 1;
    }

    internal unsafe static void DesignerFormOnCancelClick(CLCDDesignerForm* form, object sender, EventArgs e)
    {
        // Ends the modal dialog with result 2; sender and e are not used.
        EndDialog((CDialog*)form, 2);
    }

    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal unsafe static void FreeDesignerHandle(fs* slot)
    {
        // The 32-bit slot value is turned back into a GCHandle, freed, and the slot zeroed. Each
        // InitDesignerHandle should be matched by exactly one call here.
        IntPtr pointer = new IntPtr(*(int*)slot);
        GCHandle handle = (GCHandle)pointer;
        handle.Free();
        *(int*)slot = 0;
    }

    [System.Security.SecuritySafeCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal unsafe static fu* InitTemplateHandle(fu* slot)
    {
        // A handle with a null target is allocated, so the slot holds a valid handle before any
        // Template is stored. GetTemplate on a fresh slot therefore returns null.
        IntPtr pointer = (IntPtr)GCHandle.Alloc((object)null);
        *(int*)slot = (int)pointer.ToPointer();
        return slot;
    }

    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal unsafe static void FreeTemplateHandle(fu* slot)
    {
        IntPtr pointer = new IntPtr(*(int*)slot);
        GCHandle handle = (GCHandle)pointer;
        handle.Free();
        *(int*)slot = 0;
    }

    [System.Security.SecuritySafeCritical]
    internal unsafe static Template GetTemplate(fu* slot)
    {
        IntPtr pointer = new IntPtr(*(int*)slot);
        GCHandle handle = (GCHandle)pointer;
        // GetTemplate and GetTemplateTarget read the slot the same way; a null target passes
        // through the cast as null.
        return (Template)handle.Target;
    }

    [System.Security.SecuritySafeCritical]
    internal unsafe static Template GetTemplateTarget(fu* slot)
    {
        IntPtr pointer = new IntPtr(*(int*)slot);
        GCHandle handle = (GCHandle)pointer;
        return (Template)handle.Target;
    }

    [System.Security.SecuritySafeCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal unsafe static fv* InitDesignerProxyHandle(fv* slot)
    {
        IntPtr pointer = (IntPtr)GCHandle.Alloc((object)null);
        *(int*)slot = (int)pointer.ToPointer();
        return slot;
    }

    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal unsafe static void FreeDesignerProxyHandle(fv* slot)
    {
        IntPtr pointer = new IntPtr(*(int*)slot);
        GCHandle handle = (GCHandle)pointer;
        handle.Free();
        *(int*)slot = 0;
    }

    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal unsafe static fv* SetDesignerProxy(fv* slot, CLCDDesignerForm.delegate_proxy_type proxy)
    {
        IntPtr pointer = new IntPtr(*(int*)slot);
        GCHandle handle = (GCHandle)pointer;
        // Only the target changes; the handle value in the slot stays the same. The slot must
        // already hold a handle from InitDesignerProxyHandle.
        handle.Target = (object)proxy;
        return slot;
    }

    [System.Security.SecuritySafeCritical]
    internal unsafe static CLCDDesignerForm.delegate_proxy_type GetDesignerProxy(fv* slot)
    {
        IntPtr pointer = new IntPtr(*(int*)slot);
        GCHandle handle = (GCHandle)pointer;
        return (CLCDDesignerForm.delegate_proxy_type)handle.Target;
    }

    [System.Security.SecuritySafeCritical]
    internal unsafe static CLCDDesignerForm.delegate_proxy_type GetDesignerProxyTarget(fv* slot)
    {
        IntPtr pointer = new IntPtr(*(int*)slot);
        GCHandle handle = (GCHandle)pointer;
        return (CLCDDesignerForm.delegate_proxy_type)handle.Target;
    }

    internal unsafe static AFX_MSGMAP* GetDesignerFormBaseMessageMap(Microsoft.VisualC.MFC.fq* form)
    {
        return WinFormsDialogLCDDesignerGetThisMessageMap();
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecuritySafeCritical]
    internal unsafe static fs* InitDesignerHandle(fs* slot)
    {
        IntPtr pointer = (IntPtr)GCHandle.Alloc((object)null);
        *(int*)slot = (int)pointer.ToPointer();
        return slot;
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal unsafe static fs* SetDesigner(fs* slot, LCDDesigner designer)
    {
        IntPtr pointer = new IntPtr(*(int*)slot);
        GCHandle handle = (GCHandle)pointer;
        // As with the proxy slot, SetDesigner swaps the target of the handle created by
        // InitDesignerHandle and leaves the slot word unchanged.
        handle.Target = (object)designer;
        return slot;
    }

    [System.Security.SecuritySafeCritical]
    internal unsafe static LCDDesigner GetDesigner(fs* slot)
    {
        IntPtr pointer = new IntPtr(*(int*)slot);
        GCHandle handle = (GCHandle)pointer;
        return (LCDDesigner)handle.Target;
    }

    internal unsafe static CObject* CreateGauge()
    {
        // Raw memory from @new, 328 bytes for a gauge, is handed to the constructor. If the
        // constructor throws, constructed stays false, and the finally block passes the block to
        // LowLevelDelete through the unwind helper so it is released.
        CLCDGauge* memory = (CLCDGauge*)@new(328u);
        bool constructed = false;
        CLCDGauge* gauge;
        try
        {
            // A null allocation skips construction and the factory returns null. constructed is
            // still set to true, so nothing is deleted.
            gauge = memory != null ? ConstructGauge(memory) : null;
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&LowLevelDelete), (void*)memory);
            }
        }

        return (CObject*)gauge;
    }

    internal unsafe static CRuntimeClass* GetGaugeBaseClass()
    {
        return ObjectGetThisClass();
    }

    internal unsafe static void InitGaugeClass()
    {
        AfxClassInit(GaugeGetThisClass());
    }

    internal unsafe static CRuntimeClass* GetSharedItemBaseClass()
    {
        return ObjectGetThisClass();
    }

    internal unsafe static void InitSharedItemClass()
    {
        AfxClassInit(ceb());
    }

    internal unsafe static CObject* CreatePlot()
    {
        // Same allocate, construct and delete-on-throw pattern as CreateGauge, with a 100-byte
        // block.
        CLCDPlot* memory = (CLCDPlot*)@new(100u);
        bool constructed = false;
        CLCDPlot* plot;
        try
        {
            plot = memory != null ? ConstructPlot(memory) : null;
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&LowLevelDelete), (void*)memory);
            }
        }

        return (CObject*)plot;
    }

    internal unsafe static CRuntimeClass* GetPlotBaseClass()
    {
        return ObjectGetThisClass();
    }

    internal unsafe static void InitPlotClass()
    {
        AfxClassInit(PlotGetThisClass());
    }

    internal unsafe static CObject* CreateGraph()
    {
        // Same pattern with a 44-byte block.
        CLCDGraph* memory = (CLCDGraph*)@new(44u);
        bool constructed = false;
        CLCDGraph* graph;
        try
        {
            graph = memory != null ? ConstructGraph(memory) : null;
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&LowLevelDelete), (void*)memory);
            }
        }

        return (CObject*)graph;
    }

    internal unsafe static CRuntimeClass* GetGraphBaseClass()
    {
        return ObjectGetThisClass();
    }

    internal unsafe static void InitGraphClass()
    {
        AfxClassInit(GraphGetThisClass());
    }

    internal unsafe static void SerializeGraph(CLCDGraph* graph, CArchive* ar)
    {
        // Bit CArchive.load of the mode word at offset 24 picks the branch: clear means storing,
        // set means loading.
        if ((*(int*)((nint)ar + 24) & CArchive.load) == 0)
        {
            ArchiveWrite(ar, (uint)(*(int*)((nint)graph + 4)));
            WriteString(ar, (ATL.at*)((nint)graph + 8));
            WriteString(ar, (ATL.at*)((nint)graph + 12));
            WriteString(ar, (ATL.at*)((nint)graph + 16));
            // The string at offset 24 is written before the one at 20, and the load branch reads
            // them in the same order. Changing either side alone would shift every later field.
            WriteString(ar, (ATL.at*)((nint)graph + 24));
            WriteString(ar, (ATL.at*)((nint)graph + 20));
            ArchiveWrite(ar, *(int*)((nint)graph + 28));
            ArchiveWrite(ar, (uint)(*(int*)((nint)graph + 32)));
            ArchiveWrite(ar, *(float*)((nint)graph + 36));
            ArchiveWrite(ar, *(float*)((nint)graph + 40));
        }
        else
        {
            ArchiveRead(ar, (uint*)((nint)graph + 4));
            ReadString(ar, (ATL.at*)((nint)graph + 8));
            ReadString(ar, (ATL.at*)((nint)graph + 12));
            ReadString(ar, (ATL.at*)((nint)graph + 16));
            ReadString(ar, (ATL.at*)((nint)graph + 24));
            ReadString(ar, (ATL.at*)((nint)graph + 20));
            ArchiveRead(ar, (int*)((nint)graph + 28));
            ArchiveRead(ar, (uint*)((nint)graph + 32));
            // For archives of version 88 or older, the load stops before the two floats, and those
            // floats keep their current values. With g_uVersion 89 both are read; the store branch
            // always writes them.
            if (g_uVersion > 88u)
            {
                ArchiveRead(ar, (float*)((nint)graph + 36));
                ArchiveRead(ar, (float*)((nint)graph + 40));
            }
        }
    }

    internal unsafe static CObject* CreateRangeMarker()
    {
        // Same pattern with a 20-byte block.
        CLCDRangeMarker* memory = (CLCDRangeMarker*)@new(20u);
        bool constructed = false;
        CLCDRangeMarker* marker;
        try
        {
            marker = memory != null ? ConstructRangeMarker(memory) : null;
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&LowLevelDelete), (void*)memory);
            }
        }

        return (CObject*)marker;
    }

    internal unsafe static CRuntimeClass* GetRangeMarkerBaseClass()
    {
        return ObjectGetThisClass();
    }

    internal unsafe static void InitRangeMarkerClass()
    {
        AfxClassInit(RangeMarkerGetThisClass());
    }

    internal unsafe static void SerializeRangeMarker(CLCDRangeMarker* marker, CArchive* ar)
    {
        // A range marker has four fixed fields and no version checks, so the load order must match
        // the store order exactly.
        if ((*(int*)((nint)ar + 24) & CArchive.load) == 0)
        {
            ArchiveWrite(ar, (uint)(*(int*)((nint)marker + 4)));
            ArchiveWrite(ar, *(int*)((nint)marker + 8));
            ArchiveWrite(ar, *(float*)((nint)marker + 12));
            ArchiveWrite(ar, *(float*)((nint)marker + 16));
        }
        else
        {
            ArchiveRead(ar, (uint*)((nint)marker + 4));
            ArchiveRead(ar, (int*)((nint)marker + 8));
            ArchiveRead(ar, (float*)((nint)marker + 12));
            ArchiveRead(ar, (float*)((nint)marker + 16));
        }
    }

    internal unsafe static CObject* CreateScreen()
    {
        // Same pattern with a 192-byte block.
        CLCDScreen* memory = (CLCDScreen*)@new(192u);
        bool constructed = false;
        CLCDScreen* screen;
        try
        {
            screen = memory != null ? ConstructScreen(memory) : null;
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&LowLevelDelete), (void*)memory);
            }
        }

        return (CObject*)screen;
    }

    internal unsafe static CRuntimeClass* GetScreenBaseClass()
    {
        return ObjectGetThisClass();
    }

    internal unsafe static void InitScreenClass()
    {
        AfxClassInit(ScreenGetThisClass());
    }

    internal unsafe static void DestroyTypedArray(ev* array)
    {
        DestroyObArray((CObArray*)array);
    }

    internal unsafe static void DestroyTypedArray(ew* array)
    {
        DestroyObArray((CObArray*)array);
    }

    internal unsafe static void DestroyTypedArray(ex* array)
    {
        DestroyObArray((CObArray*)array);
    }

    internal unsafe static void DestroyTypedArray(ey* array)
    {
        DestroyObArray((CObArray*)array);
    }

    internal unsafe static void SerializeScreenArray(CLCDScreenArray* screens, CArchive* ar)
    {
        // The base array serialization runs first in both directions, so the screen-array settings
        // follow the element data in the archive.
        Serialize((CObArray*)screens, ar);
        if ((*(int*)((nint)ar + 24) & CArchive.load) == 0)
        {
            ArchiveWrite(ar, *(int*)((nint)screens + 20));
            ArchiveWrite(ar, *(int*)((nint)screens + 24));
            ArchiveWrite(ar, *(int*)((nint)screens + 28));
            ArchiveWrite(ar, *(int*)((nint)screens + 32));
            ArchiveWrite(ar, (uint)(*(int*)((nint)screens + 36)));
            ArchiveWrite(ar, *(int*)((nint)screens + 40));
            WriteString(ar, (ATL.at*)((nint)screens + 44));
            // The short at 48 and the byte at 56 are written at their own sizes, matching the
            // ushort and byte reads on load.
            ArchiveWrite(ar, *(short*)((nint)screens + 48));
            ArchiveWrite(ar, *(int*)((nint)screens + 52));
            ArchiveWrite(ar, *(byte*)((nint)screens + 56));
        }
        else if (g_uVersion >= 50u)
        {
            // Archives older than version 50 carry none of these settings, and all of them keep
            // their current values; for a freshly constructed array those are the defaults from
            // ConstructScreenArray.
            ArchiveRead(ar, (int*)((nint)screens + 20));
            ArchiveRead(ar, (int*)((nint)screens + 24));
            ArchiveRead(ar, (int*)((nint)screens + 28));
            ArchiveRead(ar, (int*)((nint)screens + 32));
            // Each later gate adds fields in archive order. For example, g_uVersion 60 reads the
            // ints at 20 to 32 and at 36 and 40, but not the string at 44, the short at 48 or the
            // fields at 52 and 56.
            if (g_uVersion > 54u)
            {
                ArchiveRead(ar, (int*)((nint)screens + 36));
                ArchiveRead(ar, (int*)((nint)screens + 40));
            }

            if (g_uVersion > 65u)
            {
                ReadString(ar, (ATL.at*)((nint)screens + 44));
            }

            if (g_uVersion > 68u)
            {
                ArchiveRead(ar, (ushort*)((nint)screens + 48));
            }

            // Only versions above 90 carry the last int and byte; the store branch writes every
            // field unconditionally, in the same order as these reads.
            if (g_uVersion > 90u)
            {
                ArchiveRead(ar, (int*)((nint)screens + 52));
                ArchiveRead(ar, (byte*)((nint)screens + 56));
            }
        }
    }

    internal unsafe static void ConstructScreenArray(CLCDScreenArray* screens)
    {
        // Base pointer-array construction comes first. The settings then get fixed defaults, and
        // the string at offset 44 starts empty.
        ConstructTypedPtrArray((er*)screens);
        *(int*)((nint)screens + 20) = 1;
        *(int*)((nint)screens + 24) = 0;
        *(int*)((nint)screens + 28) = 80;
        *(int*)((nint)screens + 32) = 50;
        *(int*)((nint)screens + 36) = 8;
        *(int*)((nint)screens + 40) = 1;
        Empty((ATL.ax*)((nint)screens + 44));
        *(short*)((nint)screens + 48) = 10;
        *(int*)((nint)screens + 52) = 0;
        *(sbyte*)((nint)screens + 56) = 5;
    }

    internal unsafe static CLCDGauge** GetGaugeAt(ev* array, int nIndex)
    {
        // Gauge, plot, graph and alarm-item arrays share the layout of GetStringAt. The count is
        // at offset 8, and 4-byte pointer slots start at the storage pointer held at offset 4. Any
        // index outside 0 to count minus 1 raises the invalid-argument exception.
        if (nIndex >= 0 && nIndex < *(int*)((nint)array + 8))
        {
            return (CLCDGauge**)(nIndex * 4 + *(int*)((nint)array + 4));
        }

        AfxThrowInvalidArgException();
        return null;
    }

    internal unsafe static void DestroyTypedList(eu* list)
    {
        DestroyObList((CObList*)list);
    }

    internal unsafe static void DestroyTypedList(fa* list)
    {
        DestroyObList((CObList*)list);
    }

    internal unsafe static CLCDPlot** GetPlotAt(ew* array, int nIndex)
    {
        if (nIndex >= 0 && nIndex < *(int*)((nint)array + 8))
        {
            return (CLCDPlot**)(nIndex * 4 + *(int*)((nint)array + 4));
        }

        AfxThrowInvalidArgException();
        return null;
    }

    internal unsafe static CLCDGraph** GetGraphAt(ex* array, int nIndex)
    {
        if (nIndex >= 0 && nIndex < *(int*)((nint)array + 8))
        {
            return (CLCDGraph**)(nIndex * 4 + *(int*)((nint)array + 4));
        }

        AfxThrowInvalidArgException();
        return null;
    }

    /// <summary>
    /// X fills the first 4 bytes and Y the next 4.
    /// </summary>
    internal unsafe static void MakePoint(CPoint* point, int X, int Y)
    {
        *(int*)point = X;
        *(int*)((nint)point + 4) = Y;
    }

    internal unsafe static int GetObArrayCount(CObArray* array)
    {
        return *(int*)((nint)array + 8);
    }

    /// <summary>
    /// SetSize to 0 clears the whole array; a grow-by of -1 keeps the current one.
    /// </summary>
    internal unsafe static void RemoveAllStrings(CStringArray* array)
    {
        SetSize(array, 0, -1);
    }

    internal unsafe static void SetMapValue(CMapStringToString* map, sbyte* key, sbyte* newValue)
    {
        StringAssign(MapStringToStringAt(map, key), newValue);
    }

    internal unsafe static void SetScreenBitmap(CLCDScreen* screen, HBITMAP__* hBitmap)
    {
        // Offset 188 holds the screen's bitmap handle. A non-zero old handle is deleted before the
        // new one is stored, so the screen owns whatever handle it is given; passing null just
        // releases the old one.
        uint oldBitmap = (uint)(*(int*)((nint)screen + 188));
        if (oldBitmap != 0u)
        {
            DeleteObject(oldBitmap);
        }

        *(int*)((nint)screen + 188) = (int)hBitmap;
    }

    internal unsafe static __POSITION* AddGaugeRange(en* list, CLCDGaugeRange* newElement)
    {
        return AddTail((CObList*)list, (CObject*)newElement);
    }

    internal unsafe static int AddGauge(ev* array, CLCDGauge* newElement)
    {
        // Appends at the current count, as AddString does: with an empty array the gauge lands at
        // index 0 and 0 is returned.
        int index = *(int*)((nint)array + 8);
        SetAtGrow((CObArray*)array, index, (CObject*)newElement);
        return index;
    }

    internal unsafe static CLCDAlarmItem** GetAlarmItemAt(ez* array, int nIndex)
    {
        if (nIndex >= 0 && nIndex < *(int*)((nint)array + 8))
        {
            return (CLCDAlarmItem**)(nIndex * 4 + *(int*)((nint)array + 4));
        }

        AfxThrowInvalidArgException();
        return null;
    }

    /// <summary>
    /// Clears the global modifySuspended flag. The suspend object itself is not used.
    /// </summary>
    internal unsafe static void EndSuspendModify(CSuspendModify* suspend)
    {
        // The flag is set to 0 outright rather than counted down.
        modifySuspended = 0;
    }

    internal unsafe static CRuntimeClass* GetShiftLightsTabRuntimeClass()
    {
        return TabDialogGetThisClass();
    }

    internal unsafe static void ShiftLightsTabDoDataExchange(CTabLCDShiftLights* tab, CDataExchange* pDX)
    {
        TabDialogDoDataExchange((CTabDialog*)tab, pDX);
        // After the base tab exchange, five controls are subclassed into members at offsets 156,
        // 272, 2360, 2476 and 2796.
        DDX_Control(pDX, 1739, (CWnd*)((nint)tab + 156));
        DDX_Control(pDX, 1697, (CWnd*)((nint)tab + 272));
        DDX_Control(pDX, 1702, (CWnd*)((nint)tab + 2360));
        DDX_Control(pDX, 1708, (CWnd*)((nint)tab + 2476));
        DDX_Control(pDX, 1709, (CWnd*)((nint)tab + 2796));
        // Controls 1709 and 1708 are also exchanged as integers with offsets 3116 and 2356.
        // OnMaxRpmChanged reads the maximum from 2356 and may write a clamped value into 3116.
        DDX_Text(pDX, 1709, (int*)((nint)tab + 3116));
        DDX_Text(pDX, 1708, (int*)((nint)tab + 2356));
        DDX_Check(pDX, 1740, (int*)((nint)tab + 3120));
    }

    internal unsafe static AFX_MSGMAP* GetShiftLightsTabMessageMap(CTabLCDShiftLights* tab)
    {
        return ShiftLightsTabGetThisMessageMap();
    }

    internal unsafe static int ShiftLightsTabOnInitDialog(CTabLCDShiftLights* tab)
    {
        OnInitDialog((CDialog*)tab);
        // Both static controls get the background of system color index 5.
        SetBkColor((COXStatic*)((nint)tab + 2476), GetSysColor(5), 1);
        SetBkColor((COXStatic*)((nint)tab + 2796), GetSysColor(5), 1);
        // The grid object at offset 392 is attached to the existing dialog control 1695 rather
        // than created.
        AttachGrid((CUGCtrl*)((nint)tab + 392), (CWnd*)tab, 1695u);
        // The handles at offsets 304 and 2392 lie 32 bytes into the controls bound at 272 and
        // 2360, the same offset read as a window handle elsewhere in this class. Each control gets
        // message 1125 with lParam 65546, which puts 10 in the low word and 1 in the high word,
        // the layout OnMaxRpmChanged also builds.
        SendMessageA(*(int*)((nint)tab + 304), 1125u, 0u, 65546);
        SendMessageA(*(int*)((nint)tab + 2392), 1125u, 0u, 65546);
        return 1;
    }

    internal unsafe static void ShiftLightsTabOnCheckChanged(CTabLCDShiftLights* tab)
    {
        int enable;
        // All three conditions must hold: checkbox 1653 enabled, 1653 checked and 1740 checked. If
        // 1653 is disabled, the dependent controls are disabled whatever its check state.
        if (IsWindowEnabled(GetDlgItem((CWnd*)tab, 1653)) != 0 && IsDlgButtonChecked((CWnd*)tab, 1653) != 0u && IsDlgButtonChecked((CWnd*)tab, 1740) != 0u)
        {
            enable = 1;
        }
        else
        {
            enable = 0;
        }

        EnableWindow((CWnd*)((nint)tab + 272), enable);
        EnableWindow(GetDlgItem((CWnd*)tab, 1698), enable);
        EnableWindow(GetDlgItem((CWnd*)tab, 1699), enable);
        EnableWindow((CWnd*)((nint)tab + 2796), enable);
        // Every handler on this tab ends with SetModified(1), which takes no tab pointer.
        SetModified(1);
    }

    internal unsafe static void ShiftLightsTabOnSortGrid(CTabLCDShiftLights* tab)
    {
        // dei runs on the grid at offset 392 before the change is marked.
        dei((CRpmBandGrid*)((nint)tab + 392));
        SetModified(1);
    }

    internal unsafe static void ShiftLightsTabOnMaxRpmChanged(CTabLCDShiftLights* tab)
    {
        // The grid receives the maximum from offset 2356 first. The control at 272 is then asked
        // for its position with message 1128.
        deh((CRpmBandGrid*)((nint)tab + 392), *(int*)((nint)tab + 2356), 1);
        int position = SendMessageA(*(int*)((nint)tab + 304), 1128u, 0u, 0);
        int maxRpm = *(int*)((nint)tab + 2356);
        if (position > maxRpm)
        {
            // A position above the new maximum is pulled down to it with message 1127, and the
            // same value is stored at offset 3116: maximum 8000 with position 9000 gives position
            // 8000. A position at or below the maximum is left alone.
            SendMessageA(*(int*)((nint)tab + 304), 1127u, 0u, (ushort)maxRpm);
            maxRpm = *(int*)((nint)tab + 2356);
            *(int*)((nint)tab + 3116) = maxRpm;
        }

        // The maximum goes into the low 16 bits and 1 into the high 16 bits, so 8000 gives 8000 |
        // 65536 = 73536. The ushort cast keeps only the low 16 bits, so 70000 would be sent as
        // 4464.
        SendMessageA(*(int*)((nint)tab + 304), 1125u, 0u, (ushort)maxRpm | 65536);
        SetModified(1);
    }

    internal unsafe static void ShiftLightsTabOnChange(CTabLCDShiftLights* tab)
    {
        SetModified(1);
    }

    internal unsafe static CRuntimeClass* GetShiftLightTestFormRuntimeClass()
    {
        return DialogGetThisClass();
    }

    internal unsafe static void DestroyFormWindow(Microsoft.VisualC.MFC.gg* form)
    {
        DestroyWnd((CWnd*)form);
    }

    internal unsafe static void ShiftLightTestFormDoDataExchange(CLCDShiftLightTestForm* form, CDataExchange* pDX)
    {
    }

    internal unsafe static AFX_MSGMAP* GetShiftLightTestFormMessageMap(CLCDShiftLightTestForm* form)
    {
        return ShiftLightTestFormGetThisMessageMap();
    }

    internal unsafe static int ShiftLightTestFormOnInitDialog(CLCDShiftLightTestForm* form)
    {
        OnInitDialog((Microsoft.VisualC.MFC.gf*)form);
        UpdateData((CWnd*)form, 0);
        ShiftLightTester tester = GetTester((ge*)((nint)form + 264));
        // The layout matches the designer form: tester slot at 264 and proxy slot at 272, with the
        // proxy created on first use and kept for later calls.
        msclr.delegate_map.@internal.gc* proxyHandle = (msclr.delegate_map.@internal.gc*)((nint)form + 268 + 4);
        if (GetTestFormProxy((gd*)proxyHandle) == null)
        {
            SetTestFormProxy((gd*)proxyHandle, new CLCDShiftLightTestForm.delegate_proxy_type(form));
        }

        CLCDShiftLightTestForm.delegate_proxy_type closeProxy = GetTestFormProxy((gd*)proxyHandle);
        tester.uxClose.Click += new EventHandler(closeProxy.OnCloseClick);
        return 1;
    }

    internal unsafe static void ShiftLightTestFormOnCloseClick(CLCDShiftLightTestForm* form, object sender, EventArgs e)
    {
        // Ends the modal dialog with result 1, whereas the designer form's cancel handler uses 2.
        EndDialog((CDialog*)form, 1);
    }

    internal unsafe static int ShiftLightTestFormPreTranslateMessage(CLCDShiftLightTestForm* form, tagMSG* pMsg)
    {
        // Offsets 4 and 8 of the MSG are its message and wParam fields. A message of 256 with
        // wParam 13 is consumed here.
        if (*(int*)((nint)pMsg + 4) == 256 && *(int*)((nint)pMsg + 8) == 13)
        {
            // Message 40 goes to the window handle at offset 32 of the form. Returning 1 keeps the
            // original message from being dispatched further.
            SendMessageA(*(int*)((nint)form + 32), 40u, 0u, 0);
            return 1;
        }

        // Every other message gets the normal dialog pre-translation.
        return PreTranslateMessage((CDialog*)form, pMsg);
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal unsafe static void FreeTesterHandle(ge* slot)
    {
        IntPtr pointer = new IntPtr(*(int*)slot);
        GCHandle handle = (GCHandle)pointer;
        handle.Free();
        *(int*)slot = 0;
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecuritySafeCritical]
    internal unsafe static gd* InitTestFormProxyHandle(gd* slot)
    {
        IntPtr pointer = (IntPtr)GCHandle.Alloc((object)null);
        *(int*)slot = (int)pointer.ToPointer();
        return slot;
    }

    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal unsafe static void FreeTestFormProxyHandle(gd* slot)
    {
        IntPtr pointer = new IntPtr(*(int*)slot);
        GCHandle handle = (GCHandle)pointer;
        handle.Free();
        *(int*)slot = 0;
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal unsafe static gd* SetTestFormProxy(gd* slot, CLCDShiftLightTestForm.delegate_proxy_type proxy)
    {
        IntPtr pointer = new IntPtr(*(int*)slot);
        GCHandle handle = (GCHandle)pointer;
        handle.Target = (object)proxy;
        return slot;
    }

    [System.Security.SecuritySafeCritical]
    internal unsafe static CLCDShiftLightTestForm.delegate_proxy_type GetTestFormProxy(gd* slot)
    {
        IntPtr pointer = new IntPtr(*(int*)slot);
        GCHandle handle = (GCHandle)pointer;
        return (CLCDShiftLightTestForm.delegate_proxy_type)handle.Target;
    }

    [System.Security.SecuritySafeCritical]
    internal unsafe static CLCDShiftLightTestForm.delegate_proxy_type GetTestFormProxyTarget(gd* slot)
    {
        IntPtr pointer = new IntPtr(*(int*)slot);
        GCHandle handle = (GCHandle)pointer;
        return (CLCDShiftLightTestForm.delegate_proxy_type)handle.Target;
    }

    internal unsafe static AFX_MSGMAP* GetShiftLightTestFormBaseMessageMap(Microsoft.VisualC.MFC.gf* form)
    {
        return WinFormsDialogShiftLightTesterGetThisMessageMap();
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecuritySafeCritical]
    internal unsafe static ge* InitTesterHandle(ge* slot)
    {
        IntPtr pointer = (IntPtr)GCHandle.Alloc((object)null);
        *(int*)slot = (int)pointer.ToPointer();
        return slot;
    }

    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal unsafe static ge* SetTester(ge* slot, ShiftLightTester tester)
    {
        IntPtr pointer = new IntPtr(*(int*)slot);
        GCHandle handle = (GCHandle)pointer;
        handle.Target = (object)tester;
        return slot;
    }

    [System.Security.SecuritySafeCritical]
    internal unsafe static ShiftLightTester GetTester(ge* slot)
    {
        IntPtr pointer = new IntPtr(*(int*)slot);
        GCHandle handle = (GCHandle)pointer;
        return (ShiftLightTester)handle.Target;
    }

    internal unsafe static void RemoveAllBytes(CByteArray* array)
    {
        // Like RemoveAllStrings: size 0 empties the array and grow-by -1 leaves the growth setting
        // as it is.
        SetSize(array, 0, -1);
    }

    internal unsafe static int AddByte(CByteArray* array, byte newElement)
    {
        // Same append-at-count rule as AddString, for single bytes.
        int index = *(int*)((nint)array + 8);
        SetAtGrow(array, index, newElement);
        return index;
    }

    internal unsafe static byte* GetByteAt(CByteArray* array, int nIndex)
    {
        if (nIndex >= 0 && nIndex < *(int*)((nint)array + 8))
        {
            // Byte elements are 1 byte wide, so the address is the storage pointer plus nIndex,
            // with no multiply by 4 as in the pointer arrays; index 5 gives storage plus 5.
            return (byte*)(*(int*)((nint)array + 4) + nIndex);
        }

        AfxThrowInvalidArgException();
        return null;
    }

    internal unsafe static CRuntimeClass* GetFormViewRuntimeClass()
    {
        return DialogGetThisClass();
    }

    internal unsafe static void DestroyFormWindow(Microsoft.VisualC.MFC.fe* form)
    {
        DestroyWnd((CWnd*)form);
    }
}
