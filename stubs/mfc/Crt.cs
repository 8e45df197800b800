// Stand-in for the C/C++ runtime that the native designer program links (operator new/delete, malloc,
// free, calloc, memcpy_s, _atexit_m, the C++ unwind helper) and the ATL/MFC/COM exception raisers.
// Memory comes from the process heap through Marshal (malloc/free on Mono), cleared by operator new and
// calloc; the raisers throw the matching .NET exception.
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
    internal unsafe static void* @new(uint size) => Zero(malloc(size), size);

    internal unsafe static void delete(void* p) => Marshal.FreeHGlobal((IntPtr)p);

    internal unsafe static void czx(uint p) => Marshal.FreeHGlobal((IntPtr)p);

    internal unsafe static void* malloc(uint size) => (void*)Marshal.AllocHGlobal((IntPtr)size);

    internal unsafe static void* calloc(uint count, uint size) => Zero(malloc(count * size), count * size);

    /// <summary>Clears a block, as the native constructors and calloc do.</summary>
    internal unsafe static void* Zero(void* block, uint size)
    {
        for (uint i = 0; i < size; i++)
        {
            ((byte*)block)[i] = 0;
        }

        return block;
    }

    internal unsafe static void* _recalloc(void* p, uint count, uint size) => throw Native("_recalloc");

    internal static void free(int p) => Marshal.FreeHGlobal((IntPtr)p);

    internal unsafe static void free(void* p) => Marshal.FreeHGlobal((IntPtr)p);

    /// <summary>Returns 0, 22 (EINVAL) for a null pointer or 34 (ERANGE) when the source is too long.</summary>
    internal unsafe static int memcpy_s(void* dest, uint destSize, void* src, uint count)
    {
        if (dest == null || src == null)
        {
            return 22;
        }

        if (count > destSize)
        {
            return 34;
        }

        Buffer.MemoryCopy(src, dest, destSize, count);
        return 0;
    }

    internal unsafe static int _atexit_m(delegate*<void> function)
    {
        IntPtr address = (IntPtr)function;
        AppDomain.CurrentDomain.ProcessExit += (sender, e) => ((delegate*<void>)address)();
        return 0;
    }

    internal unsafe static void ___CxxCallUnwindDelDtor(delegate*<void*, void> function, void* p) => function(p);

    internal static void AfxThrowMemoryException() => throw new OutOfMemoryException();

    internal static void AfxThrowOleException(int hr) => throw new COMException("OLE exception", hr);

    internal static void AfxThrowInvalidArgException() => throw new ArgumentException("Invalid argument.");

    internal static void _com_issue_error(int hr) => throw new COMException("COM error", hr);

    /// <summary>ATL::AtlThrowImpl.</summary>
    internal static void AtlThrowImpl(int hr) => throw new COMException("ATL error", hr);

    /// <summary>The exception thrown by the stand-ins of what only the native program can do.</summary>
    internal static NotSupportedException Native(string function) =>
        new NotSupportedException(function + " belongs to the native MFC LCD-dash designer program (MFC/Win32), which does not run here.");
}
