// Stand-in for MFC's CArchive (over a System.IO.Stream), its value operators << and >>, the CString
// archive format (AfxWriteStringLength, operator>>(CArchive&, CString&)), CObArray::Serialize and the
// ATL/MFC CString (ATL.at, base ATL.ax). Values are little-endian as on x86. A native CString is one
// 4-byte pointer; here its 4-byte slot holds an index into a table of byte strings (0 = empty), so a
// string lives in any slot of a zeroed native block.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>The archive block: the stream's GCHandle at +0 and m_nMode at +24 (bit 0 = loading).</summary>
[StructLayout(LayoutKind.Explicit, Size = 28)]
internal unsafe struct CArchive
{
    internal const int store = 0;
    internal const int load = 1;

    [FieldOffset(0)] private int stream;
    [FieldOffset(24)] internal int m_nMode;

    internal CArchive(Stream file, int nMode)
    {
        stream = (int)(IntPtr)GCHandle.Alloc(file);
        m_nMode = nMode;
    }

    internal void Close()
    {
        ((GCHandle)(IntPtr)stream).Free();
        stream = 0;
    }

    private Stream File => (Stream)((GCHandle)(IntPtr)stream).Target;

    internal void Write(void* p, uint count)
    {
        byte[] bytes = new byte[count];
        Marshal.Copy((IntPtr)p, bytes, 0, (int)count);
        File.Write(bytes, 0, bytes.Length);
    }

    /// <summary>Reads exactly count bytes; a file that ends first throws, as CArchiveException::endOfFile.</summary>
    internal void Read(void* p, uint count)
    {
        byte[] bytes = new byte[count];
        for (int done = 0, n; done < count; done += n)
        {
            if ((n = File.Read(bytes, done, (int)count - done)) == 0)
            {
                throw new EndOfStreamException("Attempted to read beyond the end of the archive.");
            }
        }

        Marshal.Copy(bytes, 0, (IntPtr)p, (int)count);
    }
}

internal partial class Module1
{
    private unsafe static CArchive* Put<T>(CArchive* ar, T value) where T : unmanaged
    {
        ar->Write(&value, (uint)sizeof(T));
        return ar;
    }

    private unsafe static CArchive* Get<T>(CArchive* ar, T* value) where T : unmanaged
    {
        ar->Read(value, (uint)sizeof(T));
        return ar;
    }

    /// <summary>CArchive::Write.</summary>
    internal unsafe static void Write(CArchive* ar, void* lpBuf, uint nMax) => ar->Write(lpBuf, nMax);

    /// <summary>CArchive::operator&lt;&lt;: DWORD and UINT both store through the uint overload.</summary>
    internal unsafe static CArchive* ArchiveWrite(CArchive* ar, int value) => Put(ar, value);

    internal unsafe static CArchive* ArchiveWrite(CArchive* ar, uint value) => Put(ar, value);

    internal unsafe static CArchive* ArchiveWrite(CArchive* ar, float value) => Put(ar, value);

    internal unsafe static CArchive* ArchiveWrite(CArchive* ar, short value) => Put(ar, value);

    internal unsafe static CArchive* ArchiveWrite(CArchive* ar, byte value) => Put(ar, value);

    /// <summary>CArchive::operator&gt;&gt;.</summary>
    internal unsafe static CArchive* ArchiveRead(CArchive* ar, int* value) => Get(ar, value);

    internal unsafe static CArchive* ArchiveRead(CArchive* ar, uint* value) => Get(ar, value);

    internal unsafe static CArchive* ArchiveRead(CArchive* ar, float* value) => Get(ar, value);

    internal unsafe static CArchive* ArchiveRead(CArchive* ar, ushort* value) => Get(ar, value);

    internal unsafe static CArchive* ArchiveRead(CArchive* ar, byte* value) => Get(ar, value);

    /// <summary>
    /// The MFC string-length prefix: a Unicode string starts with 0xFF 0xFFFE; a length below 255 is one
    /// byte, below 0xFFFE an 0xFF and a WORD, else 0xFF 0xFFFF and a DWORD.
    /// </summary>
    internal unsafe static void AfxWriteStringLength(CArchive* ar, uint nLength, int bUnicode)
    {
        if (bUnicode != 0)
        {
            Put(Put(ar, (byte)0xFF), (ushort)0xFFFE);
        }

        if (nLength < 255)
        {
            Put(ar, (byte)nLength);
        }
        else if (nLength < 0xFFFE)
        {
            Put(Put(ar, (byte)0xFF), (ushort)nLength);
        }
        else
        {
            Put(Put(Put(ar, (byte)0xFF), (ushort)0xFFFF), nLength);
        }
    }

    /// <summary>operator&gt;&gt;(CArchive&amp;, CString&amp;): reads the prefix above, then the characters.</summary>
    internal unsafe static CArchive* ReadString(CArchive* ar, ATL.at* str)
    {
        byte b;
        ushort w;
        uint length;
        bool unicode = false;
        Get(ar, &b);
        length = b;
        if (b == 0xFF)
        {
            Get(ar, &w);
            if (w == 0xFFFE)
            {
                unicode = true;
                Get(ar, &b);
                length = b;
                if (b == 0xFF)
                {
                    Get(ar, &w);
                }
            }

            if (b == 0xFF)
            {
                length = w;
                if (w == 0xFFFF)
                {
                    Get(ar, &length);
                }
            }
        }

        byte[] text = new byte[unicode ? length * 2 : length];
        fixed (byte* p = text)
        {
            if (text.Length != 0)
            {
                ar->Read(p, (uint)text.Length);
            }
        }

        SetString(str, unicode ? Encoding.Default.GetBytes(Encoding.Unicode.GetString(text)) : text);
        return ar;
    }

    /// <summary>
    /// CObArray::Serialize: the element count (a WORD, or 0xFFFF and a DWORD). Storing or loading the
    /// elements themselves needs their runtime classes and Serialize, which are the native program's.
    /// </summary>
    internal unsafe static void Serialize(CObArray* array, CArchive* ar)
    {
        uint count = (uint)*(int*)((nint)array + 8);
        if ((*(int*)((nint)ar + 24) & CArchive.load) == 0)
        {
            if (count < 0xFFFF)
            {
                Put(ar, (ushort)count);
            }
            else
            {
                Put(Put(ar, (ushort)0xFFFF), count);
            }
        }
        else
        {
            ushort w;
            Get(ar, &w);
            count = w;
            if (w == 0xFFFF)
            {
                Get(ar, &count);
            }
        }

        if (count != 0)
        {
            throw Native("CObArray::Serialize of the screens");
        }
    }

    /// <summary>The string table: pinned, 0-terminated byte strings; entry 0 is the empty string.</summary>
    private static readonly List<GCHandle> strings = new List<GCHandle> { GCHandle.Alloc(new byte[1], GCHandleType.Pinned) };

    /// <summary>Stores the bytes (plus a terminating 0) in the string's table entry, creating one if needed.</summary>
    private unsafe static void SetString(ATL.at* str, byte[] text)
    {
        byte[] terminated = new byte[text.Length + 1];
        Array.Copy(text, terminated, text.Length);
        GCHandle pinned = GCHandle.Alloc(terminated, GCHandleType.Pinned);
        int index = *(int*)str;
        if (index == 0)
        {
            *(int*)str = strings.Count;
            strings.Add(pinned);
        }
        else
        {
            strings[index].Free();
            strings[index] = pinned;
        }
    }

    /// <summary>CSimpleStringT::GetLength.</summary>
    internal unsafe static int GetLength(ATL.ax* str) => ((byte[])strings[*(int*)str].Target).Length - 1;

    /// <summary>CSimpleStringT::GetString.</summary>
    internal unsafe static sbyte* GetString(ATL.ax* str) => (sbyte*)strings[*(int*)str].AddrOfPinnedObject();

    /// <summary>CSimpleStringT::Empty.</summary>
    internal unsafe static void Empty(ATL.ax* str)
    {
        if (*(int*)str != 0)
        {
            SetString((ATL.at*)str, new byte[0]);
        }
    }

    /// <summary>CStringT::operator=(LPCSTR).</summary>
    internal unsafe static ATL.at* StringAssign(ATL.at* str, sbyte* psz)
    {
        byte[] text = new byte[lstrlenA(psz)];
        Marshal.Copy((IntPtr)psz, text, 0, text.Length);
        SetString(str, text);
        return str;
    }
}
