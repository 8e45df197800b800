// Stand-in for the MFC library functions that Module1 calls besides the archive, string and dialog ones
// (runtime classes, module state, DDX/DDV, collections, CWnd, CDialog, frame and control bars). They
// need the native program's windows and objects, so each throws, naming the native program.
internal partial class Module1
{
    /// <summary>
    /// This stub throws NotSupportedException, whereas MFC's AfxGetModuleState returns the current
    /// module's AFX_MODULE_STATE.
    /// </summary>
    internal unsafe static AFX_MODULE_STATE* AfxGetModuleState() => throw Native("AfxGetModuleState");

    /// <summary>
    /// MFC's AfxClassInit adds the runtime class to the module's class list; this stub throws
    /// instead.
    /// </summary>
    internal unsafe static void AfxClassInit(CRuntimeClass* pNewClass) => throw Native("AfxClassInit");

    /// <summary>
    /// MFC's DDX_ and DDV_ routines move and check dialog control values through CDataExchange;
    /// each stub here throws NotSupportedException without touching the value.
    /// </summary>
    internal unsafe static void DDX_Check(CDataExchange* pDX, int nIDC, int* value) => throw Native("DDX_Check");

    internal unsafe static void DDX_Control(CDataExchange* pDX, int nIDC, CWnd* rControl) => throw Native("DDX_Control");

    internal unsafe static void DDX_Text(CDataExchange* pDX, int nIDC, ATL.at* value) => throw Native("DDX_Text");

    internal unsafe static void DDX_Text(CDataExchange* pDX, int nIDC, int* value) => throw Native("DDX_Text");

    internal unsafe static void DDX_Text(CDataExchange* pDX, int nIDC, uint* value) => throw Native("DDX_Text");

    internal unsafe static void DDX_Text(CDataExchange* pDX, int nIDC, byte* value) => throw Native("DDX_Text");

    internal unsafe static void DDV_MaxChars(CDataExchange* pDX, ATL.at* value, int nChars) => throw Native("DDV_MaxChars");

    internal unsafe static void DDV_MinMaxUInt(CDataExchange* pDX, uint value, uint minVal, uint maxVal) => throw Native("DDV_MinMaxUInt");

    internal unsafe static void DDV_MinMaxByte(CDataExchange* pDX, byte value, byte minVal, byte maxVal) => throw Native("DDV_MinMaxByte");

    /// <summary>CObject::GetThisClass.</summary>
    internal unsafe static CRuntimeClass* ObjectGetThisClass() => throw Native("CObject::GetThisClass");

    /// <summary>CDialog::GetThisClass.</summary>
    internal unsafe static CRuntimeClass* DialogGetThisClass() => throw Native("CDialog::GetThisClass");

    /// <summary>CFrameWnd::GetThisClass.</summary>
    internal unsafe static CRuntimeClass* FrameWndGetThisClass() => throw Native("CFrameWnd::GetThisClass");

    /// <summary>CStringArray::SetAtGrow.</summary>
    internal unsafe static void SetAtGrow(CStringArray* array, int nIndex, ATL.at* newElement) => throw Native("CStringArray::SetAtGrow");

    /// <summary>CStringArray::SetSize.</summary>
    internal unsafe static void SetSize(CStringArray* array, int nNewSize, int nGrowBy) => throw Native("CStringArray::SetSize");

    /// <summary>CObArray::~CObArray.</summary>
    internal unsafe static void DestroyObArray(CObArray* array) => throw Native("CObArray::~CObArray");

    /// <summary>CObArray::SetAtGrow.</summary>
    internal unsafe static void SetAtGrow(CObArray* array, int nIndex, CObject* newElement) => throw Native("CObArray::SetAtGrow");

    /// <summary>CObList::~CObList.</summary>
    internal unsafe static void DestroyObList(CObList* list) => throw Native("CObList::~CObList");

    /// <summary>CObList::AddTail.</summary>
    internal unsafe static __POSITION* AddTail(CObList* list, CObject* newElement) => throw Native("CObList::AddTail");

    /// <summary>CByteArray::SetSize.</summary>
    internal unsafe static void SetSize(CByteArray* array, int nNewSize, int nGrowBy) => throw Native("CByteArray::SetSize");

    /// <summary>CByteArray::SetAtGrow.</summary>
    internal unsafe static void SetAtGrow(CByteArray* array, int nIndex, byte newElement) => throw Native("CByteArray::SetAtGrow");

    /// <summary>CMapStringToString::operator[].</summary>
    internal unsafe static ATL.at* MapStringToStringAt(CMapStringToString* map, sbyte* key) => throw Native("CMapStringToString::operator[]");

    /// <summary>CWnd::GetDlgItem.</summary>
    internal unsafe static CWnd* GetDlgItem(CWnd* wnd, int nID) => throw Native("CWnd::GetDlgItem");

    /// <summary>CWnd::EnableWindow.</summary>
    internal unsafe static int EnableWindow(CWnd* wnd, int bEnable) => throw Native("CWnd::EnableWindow");

    /// <summary>CWnd::CheckDlgButton.</summary>
    internal unsafe static void CheckDlgButton(CWnd* wnd, int nIDButton, uint nCheck) => throw Native("CWnd::CheckDlgButton");

    /// <summary>CWnd::IsDlgButtonChecked.</summary>
    internal unsafe static uint IsDlgButtonChecked(CWnd* wnd, int nIDButton) => throw Native("CWnd::IsDlgButtonChecked");

    /// <summary>CWnd::IsWindowEnabled.</summary>
    internal unsafe static int IsWindowEnabled(CWnd* wnd) => throw Native("CWnd::IsWindowEnabled");

    /// <summary>CWnd::GetDlgCtrlID.</summary>
    internal unsafe static int GetDlgCtrlID(CWnd* wnd) => throw Native("CWnd::GetDlgCtrlID");

    /// <summary>CWnd::MessageBox.</summary>
    internal unsafe static int MessageBox(CWnd* wnd, sbyte* lpszText, sbyte* lpszCaption, uint nType) => throw Native("CWnd::MessageBox");

    /// <summary>CWnd::~CWnd.</summary>
    internal unsafe static void DestroyWnd(CWnd* wnd) => throw Native("CWnd::~CWnd");

    /// <summary>CDialog::OnInitDialog.</summary>
    internal unsafe static int OnInitDialog(CDialog* dialog) => throw Native("CDialog::OnInitDialog");

    /// <summary>CDialog::PreTranslateMessage.</summary>
    internal unsafe static int PreTranslateMessage(CDialog* dialog, tagMSG* pMsg) => throw Native("CDialog::PreTranslateMessage");

    /// <summary>CFrameWnd::PreCreateWindow.</summary>
    internal unsafe static int PreCreateWindow(CFrameWnd* frame, tagCREATESTRUCTA* cs) => throw Native("CFrameWnd::PreCreateWindow");

    internal unsafe static void dhm(CFrameWnd* frame) => throw Native("CFrameWnd");

    /// <summary>CToolBar::GetItemID.</summary>
    internal unsafe static uint GetItemID(CToolBar* toolBar, int nIndex) => throw Native("CToolBar::GetItemID");

    /// <summary>CStatusBar::CommandToIndex.</summary>
    internal unsafe static int CommandToIndex(CStatusBar* statusBar, uint nIDFind) => throw Native("CStatusBar::CommandToIndex");

    /// <summary>CControlBar::~CControlBar.</summary>
    internal unsafe static void DestroyControlBar(CControlBar* bar) => throw Native("CControlBar::~CControlBar");

    /// <summary>CListCtrl::InsertItem.</summary>
    internal unsafe static int InsertItem(CListCtrl* list, uint nMask, int nItem, int lpszItem, uint nState, uint nStateMask, int nImage, int lParam) =>
        throw Native("CListCtrl::InsertItem");
}
