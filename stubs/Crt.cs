// Stand-in for the C runtime, the C++ standard library, ATL and the Windows API that the
// plug-in links against on Windows: managed replacements that do the real work (memory, wide
// strings, files, INI files, locks). Native memory comes from the unmanaged heap, so pointers
// stay valid.
using System;
using System.Runtime.InteropServices;

namespace std
{
    internal struct _Any_tag { }
    internal struct _Container_base0 { }
    internal struct _General_ptr_iterator_tag { }
    internal struct _Nil { }
    internal struct _Trivially_copyable_ptr_iterator_tag { }
    internal struct acf { }
    internal struct bf { }

    /// <summary>A wide string: its chars, their count and the room allocated.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal unsafe struct jw { internal char* Ptr; internal ulong Size; internal ulong Res; }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal unsafe struct my { internal char* Ptr; internal ulong Size; internal ulong Res; }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal unsafe struct mr { internal char* Ptr; internal ulong Size; internal ulong Res; }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal unsafe struct mn { internal char* Ptr; internal ulong Size; internal ulong Res; }

    internal struct mv { internal struct _Bxty { } }
    internal struct mw { internal struct _Bxty { } }

    /// <summary>A vector of CSavXml.XmlItem.</summary>
    internal unsafe struct aev { internal void* First; internal void* Last; internal void* End; }

    /// <summary>A vector of WaypointAttribute.</summary>
    internal unsafe struct du { internal void* First; internal void* Last; internal void* End; }

    /// <summary>A vector of acp.</summary>
    internal unsafe struct acr { internal void* First; internal void* Last; internal void* End; }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal unsafe struct acp { internal char* First; internal int Second; }

    internal unsafe struct aen { internal void* Ptr; }
    internal unsafe struct aeo { internal void* Ptr; }
    internal unsafe struct aeu { internal void* Ptr; }
    internal unsafe struct aes { internal void* Ptr; }
    internal unsafe struct aet { internal void* Ptr; }
    internal unsafe struct acm { internal void* Ptr; }
    internal unsafe struct acq { internal void* Ptr; }

    internal struct acg { }
    internal struct aci { }
    internal struct acu { }
    internal struct acv { }
    internal struct acw { }
    internal struct acx { }
    internal struct acz { }
    internal struct ada { }
    internal struct aew { }
    internal struct aex { }
    internal struct aey { }
    internal struct afa { }
    internal struct afc { }
    internal struct aff { }
    internal struct dx { }
    internal struct dy { }
    internal struct dz { }
    internal struct ni { }
    internal struct nl { }
    internal struct nm { }
}

namespace ATL
{
    /// <summary>A string buffer.</summary>
    internal unsafe struct lf { internal char* Data; internal int Length; }

    /// <summary>A CString.</summary>
    internal unsafe struct ex { internal char* Data; internal int Length; }

    /// <summary>A CString, read as <see cref="ex"/>.</summary>
    internal unsafe struct ew { internal char* Data; internal int Length; }

    // The trace categories.
    internal struct nv { }
    internal struct nx { }
    internal struct nz { }
    internal struct ob { }
    internal struct od { }
    internal struct of { }
    internal struct oh { }
    internal struct oj { }
    internal struct ol { }
    internal struct oo { }
    internal struct oq { }
    internal struct ot { }
    internal struct ov { }
    internal struct ox { }
    internal struct oz { }
    internal struct pc { }
    internal struct pe { }
    internal struct pg { }
    internal struct pi { }
    internal struct pk { }
    internal struct pm { }
    internal struct po { }
    internal struct pr { }
}

namespace e
{
    // The wide-char array types of string literals.
    internal struct aq { }
    internal struct aw { }
    internal struct cl { }
    internal struct co { }
    internal struct ct { }
    internal struct cv { }
    internal struct fr { }
    internal struct wy { }
}

namespace i
{
    /// <summary>A reply buffer.</summary>
    internal unsafe struct dt { internal fixed char Chars[1024]; }

    internal unsafe struct afr { internal void* Ptr; }
    internal unsafe struct afs { internal void* Ptr; }
    internal struct aft { }
}

/// <summary>An open text file: a GCHandle to its TextReader.</summary>
internal struct _iobuf
{
    internal IntPtr Reader;
}

/// <summary>A GCHandle to the lock object.</summary>
[StructLayout(LayoutKind.Sequential, Size = 40)]
internal struct _RTL_CRITICAL_SECTION
{
    internal IntPtr Lock;
}

internal unsafe partial class Module7
{
    internal static void* @new(ulong size)
    {
        return NativeMemory.AllocZeroed((nuint)Math.Max(size, 1ul));
    }

    internal static void delete(void* p)
    {
        NativeMemory.Free(p);
    }

    internal static void delete(void* p, ulong size)
    {
        NativeMemory.Free(p);
    }

    /// <summary>Placement delete: the memory belongs to the caller, so nothing is freed.</summary>
    internal static void delete(void* p, void* place)
    {
    }

    internal static void* igq(ulong count, ulong size, bool zero)
    {
        return @new(count * size);
    }

    internal static void igr(void* p, ulong count, ulong size)
    {
        NativeMemory.Free(p);
    }

    internal static void* memmove(void* destination, void* source, ulong count)
    {
        Buffer.MemoryCopy(source, destination, count, count);
        return destination;
    }

    [ThreadStatic]
    private static int* errnoSlot;

    internal static int* _errno()
    {
        if (errnoSlot == null)
        {
            errnoSlot = (int*)@new(sizeof(int));
        }
        return errnoSlot;
    }

    internal static void _invalid_parameter_noinfo()
    {
    }

    internal static char* lstrcpyW(char* destination, char* source)
    {
        char* d = destination;
        while ((*d++ = *source++) != '\0')
        {
        }
        return destination;
    }

    internal static char* lstrcatW(char* destination, char* source)
    {
        char* d = destination;
        while (*d != '\0')
        {
            d++;
        }
        lstrcpyW(d, source);
        return destination;
    }

    /// <summary>Assigns count chars of right from pos (as many as there are).</summary>
    internal static std.jw* jkv(std.jw* self, std.jw* right, ulong pos, ulong count)
    {
        ulong n = Math.Min(count, right->Size - Math.Min(pos, right->Size));
        char* chars = (char*)@new((n + 1) * 2);
        Buffer.MemoryCopy(right->Ptr + pos, chars, n * 2, n * 2);
        jmr(self, true, 0);
        self->Ptr = chars;
        self->Size = self->Res = n;
        return self;
    }

    internal static void jmr(std.jw* self, bool built, ulong size)
    {
        delete(self->Ptr);
        *self = default;
    }

    internal static void jus(std.jw* self, std.jw* right)
    {
        *self = *right;
        *right = default;
    }

    internal static void jqb(std.aev* self)
    {
        for (CSavXml.XmlItem* item = (CSavXml.XmlItem*)self->First; item < self->Last; item++)
        {
            joo(item);
        }
        delete(self->First);
        *self = default;
    }

    /// <summary>Inserts a copy of val before where, growing the vector, and points result at it.</summary>
    internal static void jro(std.aev* self, std.aen* result, std.aeo where, CSavXml.XmlItem* val)
    {
        CSavXml.XmlItem copy;
        joj(&copy, val);
        CSavXml.XmlItem* first = (CSavXml.XmlItem*)self->First;
        long count = (CSavXml.XmlItem*)self->Last - first, at = (CSavXml.XmlItem*)where.Ptr - first;
        if (self->Last == self->End)
        {
            long room = Math.Max(1, count * 2);
            CSavXml.XmlItem* grown = (CSavXml.XmlItem*)igq((ulong)room, 80, true);
            memmove(grown, first, (ulong)count * 80);
            delete(first);
            self->First = first = grown;
            self->End = grown + room;
        }
        memmove(first + at + 1, first + at, (ulong)(count - at) * 80);
        first[at] = copy;
        self->Last = first + count + 1;
        result->Ptr = first + at;
    }

    internal static CSavXml.XmlItem* jtl(CSavXml.XmlItem* first, CSavXml.XmlItem* last, CSavXml.XmlItem* dest, std.aey* al)
    {
        for (; first < last; first++, dest++)
        {
            joj(dest, first);
        }
        return dest;
    }

    internal static char* kce(ATL.ex* self) => self->Data;

    internal static int jvh(AcString* self, char* text) => string.CompareOrdinal(new string(self->Data), new string(text));

    /// <summary>Opens a text file for reading; null when it cannot be opened.</summary>
    internal static _iobuf* _wfopen(char* name, char* mode)
    {
        System.IO.TextReader reader;
        try
        {
            reader = System.IO.File.OpenText(new string(name));
        }
        catch (Exception)
        {
            return null;
        }
        _iobuf* file = (_iobuf*)@new((ulong)sizeof(_iobuf));
        file->Reader = GCHandle.ToIntPtr(GCHandle.Alloc(reader));
        return file;
    }

    internal static int fclose(_iobuf* file)
    {
        GCHandle handle = GCHandle.FromIntPtr(file->Reader);
        ((System.IO.TextReader)handle.Target).Dispose();
        handle.Free();
        delete(file);
        return 0;
    }
}
