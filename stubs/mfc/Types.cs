// Stand-in for the native types that Module1 reaches through raw pointers: MFC, ATL, Win32, GDI+, COM,
// the afxwinforms/msclr/MFC-collection template instances and the native LCD-dash designer program's own
// classes. Module1 only points at them and reads fixed 32-bit offsets, so each is an empty struct.
#pragma warning disable CS8981

internal struct AFX_MSGMAP { }
internal struct AFX_MODULE_STATE { }
internal struct CActiveConnectionBar { }
internal struct CAlarmDlg { }
internal struct CByteArray { }
internal struct CCmdUI { }
internal struct CColorEdit { }
internal struct CControlBar { }
internal struct CDataExchange { }
internal struct CDialog { }
internal struct CFrameWnd { }
internal struct CLCDAlarmDlg { }
internal struct CLCDAlarmItem { }
internal partial struct CLCDDesignerForm { }
internal struct CLCDGauge { }
internal struct CLCDGaugeRange { }
internal struct CLCDGraph { }
internal struct CLCDPlot { }
internal struct CLCDRangeMarker { }
internal struct CLCDScreen { }
internal struct CLCDScreenArray { }
internal partial struct CLCDShiftLightTestForm { }
internal partial struct CLCDWarningLEDDesigner { }
internal struct CListCtrl { }
internal struct CMainFrame { }
internal struct CMapStringToString { }
internal struct CNetChatWnd { }
internal struct COXStatic { }
internal struct CObArray { }
internal struct CObList { }
internal struct CObject { }
internal struct CPoint { }
internal struct CReBar { }
internal struct CRpmBandGrid { }
internal struct CRuntimeClass { }
internal struct CScrollBar { }
internal struct CStatusBar { }
internal struct CStringArray { }
internal struct CSuspendModify { }
internal struct CSystem { }
internal struct CTabDialog { }
internal struct CTabGateway { }
internal struct CTabLCDShiftLights { }
internal struct CTabLCDisplay { }
internal struct CTemplateSelectorForm { }
internal struct CToolBar { }
internal struct CToolBarCtrl { }
internal struct CUGCtrl { }
internal struct CWinApp { }
internal struct CWnd { }
internal struct HBITMAP__ { }
internal struct HDC__ { }
internal struct HICON__ { }
internal struct HINSTANCE__ { }
internal struct HWND__ { }
internal struct IErrorInfo { }
internal struct __POSITION { }
/// <summary>
/// Empty here, whereas the real _bstr_t is a class holding one pointer to its reference-counted
/// Data_t.
/// </summary>
internal struct _bstr_t
{
    internal struct Data_t { }
}
internal struct _com_error { }
internal struct el { }
internal struct em { }
internal struct en { }
internal struct er { }
internal struct eu { }
internal struct ev { }
internal struct ew { }
internal struct ex { }
internal struct ey { }
internal struct ez { }
internal struct fa { }
internal struct fb { }
internal struct fc { }
internal struct fs { }
internal struct fu { }
internal struct fv { }
internal struct gd { }
internal struct ge { }
internal struct gz { }
internal struct ha { }
internal struct hb { }
internal struct hd { }
internal struct he { }
internal struct hs { }
internal struct ht { }
internal struct hu { }
internal struct tagCREATESTRUCTA { }
internal struct tagMSG { }
internal struct tagNMHDR { }

namespace ATL
{
    internal struct CComBSTR { }
    internal struct CImage
    {
        internal struct CDCCache { }
    }
    internal struct at { }
    internal struct av { }
    internal struct aw { }
    internal struct ax { }
    internal struct ay { }
}

namespace ATL._ATL_SAFE_ALLOCA_IMPL
{
    internal struct au
    {
        internal struct CAtlSafeAllocBufferNode { }
    }
}

namespace Gdiplus
{
    internal struct Bitmap { }
    internal struct BitmapData { }
    internal struct ColorPalette { }
    internal struct GpImage { }
    internal struct Graphics { }
    internal struct Image { }
    internal struct Rect { }
    /// <summary>
    /// Only Ok is defined here, whereas GDI+'s Status enumeration also carries the failure codes,
    /// such as GenericError and InvalidParameter, that the flat API functions return.
    /// </summary>
    internal enum Status { Ok }
}

namespace Microsoft.VisualC.MFC
{
    internal struct CControlCreationInfoEx { }
    internal struct fd { }
    internal struct fe { }
    internal struct fq { }
    internal struct fr { }
    internal struct gf { }
    internal struct gg { }
    internal struct hw { }
}

namespace WDS
{
    internal struct IApplication { }
    internal struct IClient { }
}

namespace msclr.delegate_map.@internal
{
    internal struct gc { }
}
