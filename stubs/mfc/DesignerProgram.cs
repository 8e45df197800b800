// Stand-in for the rest of the native LCD-dash designer program: its globals, the native constructors
// of the LCD model classes (zeroing their blocks), the CTypedPtrArray constructor and gcroot accessor
// that Module1 uses, the dialogs' OnOKClick handlers (ending the dialog with IDOK), and the licence
// authorization dialog, which always refuses. Its windows, tabs, message maps, runtime classes and the
// Ultimate Grid/Toolbox controls do not run here and throw.
using System;
using System.Runtime.InteropServices;
using ValviDor.Windows.Forms.LCDDash;

internal partial class Module1
{
    /// <summary>The version of the file being loaded, set by the program before it serializes.</summary>
    internal static uint g_uVersion;

    internal unsafe static CSystem* g_pSystem;

    internal static int shownConnectionStatus;

    internal static int modifySuspended;

    internal unsafe static int* __imp_uMsgUpdateMulticar;

    /// <summary>CLCDGauge::CLCDGauge.</summary>
    internal unsafe static CLCDGauge* ConstructGauge(CLCDGauge* p) => (CLCDGauge*)Zero(p, 328);

    /// <summary>CLCDPlot::CLCDPlot.</summary>
    internal unsafe static CLCDPlot* ConstructPlot(CLCDPlot* p) => (CLCDPlot*)Zero(p, 100);

    /// <summary>CLCDGraph::CLCDGraph.</summary>
    internal unsafe static CLCDGraph* ConstructGraph(CLCDGraph* p) => (CLCDGraph*)Zero(p, 44);

    /// <summary>CLCDRangeMarker::CLCDRangeMarker.</summary>
    internal unsafe static CLCDRangeMarker* ConstructRangeMarker(CLCDRangeMarker* p) => (CLCDRangeMarker*)Zero(p, 20);

    /// <summary>CLCDScreen::CLCDScreen.</summary>
    internal unsafe static CLCDScreen* ConstructScreen(CLCDScreen* p) => (CLCDScreen*)Zero(p, 192);

    /// <summary>CMainFrame::CMainFrame.</summary>
    internal unsafe static CMainFrame* ConstructMainFrame(CMainFrame* p) => throw Native("CMainFrame::CMainFrame");

    /// <summary>CTypedPtrArray&lt;CObArray, CLCDScreen*&gt; constructor: an empty CObArray (vptr, m_pData, m_nSize, m_nMaxSize, m_nGrowBy).</summary>
    internal unsafe static CObArray* ConstructTypedPtrArray(er* p) => (CObArray*)Zero(p, 20);

    /// <summary>gcroot&lt;TemplateSelector^&gt; get.</summary>
    internal unsafe static TemplateSelector GetTemplateSelector(hu* slot) => (TemplateSelector)((GCHandle)(IntPtr)(*(int*)slot)).Target;

    /// <summary>The module-exit destructor of the program's static objects; none are held here.</summary>
    internal static void byz()
    {
    }

    /// <summary>The unwind delete of a CMainFrame block.</summary>
    internal unsafe static void bzw(void* p) => delete(p);

    /// <summary>CLCDDesignerForm::OnOKClick.</summary>
    internal unsafe static void DesignerFormOnOKClick(CLCDDesignerForm* form, object sender, EventArgs e) => EndDialog((CDialog*)form, 1);

    /// <summary>CLCDWarningLEDDesigner::OnOKClick.</summary>
    internal unsafe static void WarningLEDDesignerOnOKClick(CLCDWarningLEDDesigner* form, object sender, EventArgs e) => EndDialog((CDialog*)form, 1);

    /// <summary>The licence authorization dialog: always refuses.</summary>
    internal unsafe static int AuthorizationDialog(CWnd* pParent) => 0;

    internal static void SetModified(int bModified) => throw Native("SetModified");

    /// <summary>
    /// Like every GetThisMessageMap stub here, this throws NotSupportedException, whereas MFC's
    /// GetThisMessageMap returns the class's static message map.
    /// </summary>
    internal unsafe static AFX_MSGMAP* WinFormsDialogLCDDesignerGetThisMessageMap() => throw Native("CWinFormsDialog<LCDDesigner>::GetThisMessageMap");

    internal unsafe static AFX_MSGMAP* WinFormsDialogShiftLightTesterGetThisMessageMap() => throw Native("CWinFormsDialog<ShiftLightTester>::GetThisMessageMap");

    internal unsafe static AFX_MSGMAP* WinFormsDialogWarningLightDesignerGetThisMessageMap() => throw Native("CWinFormsDialog<WarningLightDesigner>::GetThisMessageMap");

    internal unsafe static AFX_MSGMAP* AlarmDlgGetThisMessageMap() => throw Native("CLCDAlarmDlg::GetThisMessageMap");

    internal unsafe static AFX_MSGMAP* DesignerFormGetThisMessageMap() => throw Native("CLCDDesignerForm::GetThisMessageMap");

    internal unsafe static AFX_MSGMAP* ShiftLightsTabGetThisMessageMap() => throw Native("CTabLCDShiftLights::GetThisMessageMap");

    internal unsafe static AFX_MSGMAP* ShiftLightTestFormGetThisMessageMap() => throw Native("CLCDShiftLightTestForm::GetThisMessageMap");

    internal unsafe static AFX_MSGMAP* WarningLEDDesignerGetThisMessageMap() => throw Native("CLCDWarningLEDDesigner::GetThisMessageMap");

    internal unsafe static AFX_MSGMAP* MainFrameGetThisMessageMap() => throw Native("CMainFrame::GetThisMessageMap");

    internal unsafe static AFX_MSGMAP* GatewayTabGetThisMessageMap() => throw Native("CTabGateway::GetThisMessageMap");

    internal unsafe static AFX_MSGMAP* LCDisplayTabGetThisMessageMap() => throw Native("CTabLCDisplay::GetThisMessageMap");

    internal unsafe static AFX_MSGMAP* TemplateSelectorFormGetThisMessageMap() => throw Native("CTemplateSelectorForm::GetThisMessageMap");

    /// <summary>
    /// These GetThisClass stubs throw NotSupportedException, whereas MFC's GetThisClass returns the
    /// class's CRuntimeClass.
    /// </summary>
    internal unsafe static CRuntimeClass* dby() => throw Native("CAlarmDlg::GetThisClass");

    internal unsafe static CRuntimeClass* TabDialogGetThisClass() => throw Native("CTabDialog::GetThisClass");

    internal unsafe static CRuntimeClass* GaugeGetThisClass() => throw Native("CLCDGauge::GetThisClass");

    internal unsafe static CRuntimeClass* ceb() => throw Native("GetThisClass");

    internal unsafe static CRuntimeClass* PlotGetThisClass() => throw Native("CLCDPlot::GetThisClass");

    internal unsafe static CRuntimeClass* GraphGetThisClass() => throw Native("CLCDGraph::GetThisClass");

    internal unsafe static CRuntimeClass* RangeMarkerGetThisClass() => throw Native("CLCDRangeMarker::GetThisClass");

    internal unsafe static CRuntimeClass* ScreenGetThisClass() => throw Native("CLCDScreen::GetThisClass");

    internal unsafe static void dbg(CAlarmDlg* dlg, CDataExchange* pDX) => throw Native("CAlarmDlg::DoDataExchange");

    internal unsafe static void dbi(CAlarmDlg* dlg) => throw Native("CAlarmDlg");

    internal unsafe static void dbj(CAlarmDlg* dlg) => throw Native("CAlarmDlg");

    internal unsafe static void dbl(CAlarmDlg* dlg) => throw Native("CAlarmDlg");

    internal unsafe static void dbm(CAlarmDlg* dlg) => throw Native("CAlarmDlg");

    internal unsafe static int dbn(CAlarmDlg* dlg) => throw Native("CAlarmDlg");

    internal unsafe static void dbo(CAlarmDlg* dlg) => throw Native("CAlarmDlg");

    internal unsafe static void cbm(CLCDAlarmDlg* dlg) => throw Native("CLCDAlarmDlg");

    internal unsafe static void TabDialogDoDataExchange(CTabDialog* tab, CDataExchange* pDX) => throw Native("CTabDialog::DoDataExchange");

    internal unsafe static void djz(CTabDialog* tab, ATL.at* sModule) => throw Native("CTabDialog");

    internal unsafe static void deh(CRpmBandGrid* grid, int maxRpm, int redraw) => throw Native("CRpmBandGrid");

    internal unsafe static void dei(CRpmBandGrid* grid) => throw Native("CRpmBandGrid");

    internal unsafe static void cqd(CTabGateway* tab) => throw Native("CTabGateway");

    internal unsafe static void csm(CTabLCDisplay* tab, int nID) => throw Native("CTabLCDisplay");

    internal unsafe static void cst(CTabLCDisplay* tab) => throw Native("CTabLCDisplay");

    internal unsafe static void csx(CTabLCDisplay* tab) => throw Native("CTabLCDisplay");

    internal unsafe static void SelectListItem(CListCtrl* list, int nItem) => throw Native("SelectListItem");

    internal unsafe static int dkl(CSystem* system, ATL.at* sModule, CWnd* pParent) => throw Native("CSystem");

    internal unsafe static void dhq(CActiveConnectionBar* bar, int bEnable) => throw Native("CActiveConnectionBar");

    internal unsafe static int dfo(HWND__* hWnd, uint msg, uint wParam, int lParam, int a, int b) => throw Native("the multicar broadcast");

    internal unsafe static void din(CNetChatWnd* wnd) => throw Native("CNetChatWnd::~CNetChatWnd");

    internal unsafe static void dgw(CColorEdit* edit) => throw Native("CColorEdit::~CColorEdit");

    /// <summary>Ultimate Toolbox COXStatic::SetBkColor.</summary>
    internal unsafe static int SetBkColor(COXStatic* control, uint crColor, int bRedraw) => throw Native("COXStatic::SetBkColor");

    /// <summary>Ultimate Grid CUGCtrl::AttachGrid.</summary>
    internal unsafe static int AttachGrid(CUGCtrl* grid, CWnd* pParent, uint nID) => throw Native("CUGCtrl::AttachGrid");
}
