// Stand-in for the Win32 (user32, gdi32, kernel32, hhctrl), COM (oleaut32, comsupp) and GDI+ flat API
// functions that Module1 calls. Only the interlocked and string-length helpers do their work here; the
// window, GDI, help, COM and GDI+ calls belong to the native designer program's windows and throw.
using System.Threading;

internal partial class Module1
{
    internal static int SendMessageA(int hWnd, uint msg, uint wParam, int lParam) => throw Native("SendMessageA");

    internal unsafe static int SendMessageA(HWND__* hWnd, uint msg, uint wParam, int lParam) => throw Native("SendMessageA");

    internal static uint GetSysColor(int index) => throw Native("GetSysColor");

    internal static int DeleteObject(uint handle) => throw Native("DeleteObject");

    internal unsafe static int DeleteObject(void* handle) => throw Native("DeleteObject");

    internal unsafe static HDC__* CreateCompatibleDC(HDC__* hdc) => throw Native("CreateCompatibleDC");

    internal unsafe static void* LoadImageA(HINSTANCE__* hInst, sbyte* name, uint type, int cx, int cy, uint fuLoad) =>
        throw Native("LoadImageA");

    internal unsafe static HWND__* HtmlHelpA(HWND__* hwndCaller, sbyte* file, uint command, uint data) => throw Native("HtmlHelpA");

    /// <summary>
    /// This throws here; in Win32 GetLastError returns the calling thread's last error code.
    /// </summary>
    internal static uint GetLastError() => throw Native("GetLastError");

    internal unsafe static int InterlockedDecrement(int* addend) => Interlocked.Decrement(ref *addend);

    internal unsafe static int InterlockedExchange(int* target, int value) => Interlocked.Exchange(ref *target, value);

    internal unsafe static int lstrlenA(sbyte* s)
    {
        int length = 0;
        while (s != null && s[length] != 0)
        {
            length++;
        }

        return length;
    }

    internal unsafe static int MultiByteToWideChar(uint codePage, uint flags, sbyte* src, int srcLength, char* dest, int destLength) =>
        throw Native("MultiByteToWideChar");

    internal static void SysFreeString(int bstr) => throw Native("SysFreeString");

    internal static void SysFreeString(uint bstr) => throw Native("SysFreeString");

    /// <summary>_com_util::ConvertStringToBSTR.</summary>
    internal unsafe static char* ConvertStringToBSTR(sbyte* s) => throw Native("_com_util::ConvertStringToBSTR");

    internal unsafe static void GdipFree(void* p) => throw Native("GdipFree");

    internal unsafe static Gdiplus.Status GdipDeleteGraphics(void* graphics) => throw Native("GdipDeleteGraphics");

    internal unsafe static Gdiplus.Status GdipDrawImageI(void* graphics, Gdiplus.GpImage* image, int x, int y) =>
        throw Native("GdipDrawImageI");

    internal unsafe static Gdiplus.Status GdipGetImagePalette(void* image, Gdiplus.ColorPalette* palette, int size) =>
        throw Native("GdipGetImagePalette");

    internal unsafe static Gdiplus.Status GdipBitmapLockBits(uint bitmap, Gdiplus.Rect* rect, uint flags, int format, Gdiplus.BitmapData* data) =>
        throw Native("GdipBitmapLockBits");
}
