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
    internal unsafe struct wstring { internal char* Ptr; internal ulong Size; internal ulong Res; }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal unsafe struct my { internal char* Ptr; internal ulong Size; internal ulong Res; }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal unsafe struct mr { internal char* Ptr; internal ulong Size; internal ulong Res; }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal unsafe struct mn { internal char* Ptr; internal ulong Size; internal ulong Res; }

    internal struct mv { internal struct _Bxty { } }
    internal struct mw { internal struct _Bxty { } }

    /// <summary>A vector of CSavXml.XmlItem.</summary>
    internal unsafe struct ItemVector { internal void* First; internal void* Last; internal void* End; }

    /// <summary>A vector of WaypointAttribute.</summary>
    internal unsafe struct WaypointVector { internal void* First; internal void* Last; internal void* End; }

    /// <summary>A vector of acp.</summary>
    internal unsafe struct EntryVector { internal void* First; internal void* Last; internal void* End; }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal unsafe struct acp { internal char* First; internal int Second; }

    internal unsafe struct aen { internal void* Ptr; }
    internal unsafe struct aeo { internal void* Ptr; }
    internal unsafe struct aeu { internal void* Ptr; }
    internal unsafe struct StringIterator { internal void* Ptr; }
    internal unsafe struct ConstStringIterator { internal void* Ptr; }
    internal unsafe struct ConstEntryIterator { internal void* Ptr; }
    internal unsafe struct EntryIterator { internal void* Ptr; }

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
    internal unsafe struct ReplyBuffer { internal fixed char Chars[1024]; }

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
        // Unlike the C++ operator new, which leaves new memory uninitialized, this stub always
        // returns zeroed memory and turns a request for 0 bytes into 1.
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

    internal static void* Allocate(ulong count, ulong size, bool zero)
    {
        return @new(count * size);
    }

    internal static void Deallocate(void* p, ulong count, ulong size)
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

    /// <summary>
    /// The CRT's default handler for an invalid parameter ends the process; this stub returns and
    /// lets the caller go on.
    /// </summary>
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

    /// <summary>Copies at most size - 1 chars of text to destination and ends it; returns the count copied.</summary>
    internal static int CopyString(string text, char* destination, int size)
    {
        int n = Math.Min(text.Length, size - 1);
        text.AsSpan(0, n).CopyTo(new Span<char>(destination, n));
        destination[n] = '\0';
        return n;
    }

    private static ReadOnlySpan<char> Chars(char* text) => MemoryMarshal.CreateReadOnlySpanFromNullTerminated(text);

    internal static char* wcsstr(char* text, char* find)
    {
        int i = Chars(text).IndexOf(Chars(find));
        return i < 0 ? null : text + i;
    }

    internal static char* FindFirstOf(char* text, char* set)
    {
        int i = Chars(text).IndexOfAny(Chars(set));
        return i < 0 ? null : text + i;
    }

    internal static char* FindLastChar(char* text, char c)
    {
        int i = c == '\0' ? Chars(text).Length : Chars(text).LastIndexOf(c);
        return i < 0 ? null : text + i;
    }

    internal static void UpdateBufferLength(ATL.lf* buffer)
    {
        buffer->Length = Chars(buffer->Data).Length;
    }

    /// <summary>Reads up to count - 1 chars through the newline (text mode: '\r' dropped); null at the end.</summary>
    internal static char* fgetws(char* line, int count, _iobuf* file)
    {
        System.IO.TextReader reader = (System.IO.TextReader)GCHandle.FromIntPtr(file->Reader).Target;
        int n = 0, c;
        while (n < count - 1 && (c = reader.Read()) >= 0)
        {
            if (c == '\r')
            {
                continue;
            }
            line[n++] = (char)c;
            if (c == '\n')
            {
                break;
            }
        }
        line[n] = '\0';
        return n == 0 ? null : line;
    }

    internal static uint GetFileAttributesW(char* fileName)
    {
        string path = new string(fileName);
        // Windows returns the file's actual attribute bits, such as read-only or hidden; this stub
        // gives only FILE_ATTRIBUTE_DIRECTORY (16), FILE_ATTRIBUTE_NORMAL (128) or
        // INVALID_FILE_ATTRIBUTES.
        return System.IO.Directory.Exists(path) ? 16u : System.IO.File.Exists(path) ? 128u : uint.MaxValue;
    }

    /// <summary>An INI file's lines, the line of key in section (-1 when absent) and the line after the section's last entry (-1 when no section).</summary>
    private static System.Collections.Generic.List<string> ReadIni(char* file, char* section, char* key, out int keyLine, out int sectionEnd)
    {
        string path = new string(file);
        System.Collections.Generic.List<string> lines = System.IO.File.Exists(path) ? new(System.IO.File.ReadAllLines(path)) : new();
        keyLine = sectionEnd = -1;
        bool inSection = false;
        for (int i = 0; i < lines.Count; i++)
        {
            string line = lines[i].Trim();
            int equals = line.IndexOf('=');
            if (line.StartsWith('['))
            {
                inSection = line.EndsWith(']') && line[1..^1].Trim().Equals(new string(section), StringComparison.OrdinalIgnoreCase);
                if (inSection && sectionEnd < 0)
                {
                    sectionEnd = i + 1;
                }
            }
            else if (inSection && line.Length > 0)
            {
                sectionEnd = i + 1;
                if (equals > 0 && keyLine < 0 && line[..equals].Trim().Equals(new string(key), StringComparison.OrdinalIgnoreCase))
                {
                    keyLine = i;
                }
            }
        }
        return lines;
    }

    private static string IniValue(char* section, char* key, char* file)
    {
        System.Collections.Generic.List<string> lines = ReadIni(file, section, key, out int keyLine, out _);
        return keyLine < 0 ? null : lines[keyLine][(lines[keyLine].IndexOf('=') + 1)..].Trim();
    }

    internal static uint GetPrivateProfileStringW(char* section, char* key, char* defaultValue, char* buffer, uint size, char* file)
    {
        // Windows lists all section or key names when section or key is null and strips quotes
        // around a value; this stub does neither and looks up the key literally.
        return (uint)CopyString(IniValue(section, key, file) ?? new string(defaultValue), buffer, (int)size);
    }

    /// <summary>The leading whole number of the value (0 when there is none), or the default when the key is absent.</summary>
    internal static uint GetPrivateProfileIntW(char* section, char* key, int defaultValue, char* file)
    {
        string value = IniValue(section, key, file);
        if (value == null)
        {
            return (uint)defaultValue;
        }
        int.TryParse(System.Text.RegularExpressions.Regex.Match(value, @"^-?\d+").Value, out int result);
        return (uint)result;
    }

    internal static int WritePrivateProfileStringW(char* section, char* key, char* value, char* file)
    {
        System.Collections.Generic.List<string> lines = ReadIni(file, section, key, out int keyLine, out int sectionEnd);
        // Windows deletes the key when value is null and the whole section when key is null; this
        // stub writes an entry in every case.
        string entry = new string(key) + "=" + new string(value);
        if (keyLine >= 0)
        {
            lines[keyLine] = entry;
        }
        else if (sectionEnd >= 0)
        {
            lines.Insert(sectionEnd, entry);
        }
        else
        {
            lines.Add("[" + new string(section) + "]");
            lines.Add(entry);
        }
        try
        {
            System.IO.File.WriteAllLines(new string(file), lines);
        }
        catch (Exception ex) when (ex is System.IO.IOException || ex is UnauthorizedAccessException)
        {
            return 0;
        }
        return 1;
    }

    /// <summary>Names path/(first 3 of prefix)(hex number).TMP; with unique 0 it picks an unused number and creates the file, or gives 0 when it cannot.</summary>
    internal static uint GetTempFileNameW(char* path, char* prefix, uint unique, char* tempFileName)
    {
        string start = new string(prefix), name;
        uint n = unique;
        do
        {
            if (unique == 0u)
            {
                n = (uint)Random.Shared.Next(1, 65536);
            }
            // Windows uses only the low 16 bits of a nonzero unique; this stub formats the whole
            // number.
            name = System.IO.Path.Combine(new string(path), start[..Math.Min(3, start.Length)] + n.ToString("X") + ".TMP");
        }
        while (unique == 0u && System.IO.File.Exists(name));
        try
        {
            if (unique == 0u)
            {
                System.IO.File.Create(name).Dispose();
            }
        }
        catch (Exception ex) when (ex is System.IO.IOException || ex is UnauthorizedAccessException)
        {
            return 0u;
        }
        CopyString(name, tempFileName, 260);
        return n;
    }

    internal static int MessageBoxW(HWND__* window, char* text, char* caption, uint type)
    {
        // Windows shows a dialog and returns the button the user pressed; this stub prints the
        // message and always returns 1 (IDOK), whatever buttons type asks for.
        Console.WriteLine(new string(caption) + ": " + new string(text));
        return 1;
    }

    internal static void InitializeCriticalSection(_RTL_CRITICAL_SECTION* section)
    {
        section->Lock = GCHandle.ToIntPtr(GCHandle.Alloc(new object()));
    }

    internal static void DeleteCriticalSection(_RTL_CRITICAL_SECTION* section)
    {
        GCHandle.FromIntPtr(section->Lock).Free();
        section->Lock = IntPtr.Zero;
    }

    internal static void EnterCriticalSection(_RTL_CRITICAL_SECTION* section)
    {
        System.Threading.Monitor.Enter(GCHandle.FromIntPtr(section->Lock).Target);
    }

    internal static void LeaveCriticalSection(_RTL_CRITICAL_SECTION* section)
    {
        System.Threading.Monitor.Exit(GCHandle.FromIntPtr(section->Lock).Target);
    }

    /// <summary>Assigns count chars of right from pos (as many as there are).</summary>
    internal static std.wstring* AssignSubstring(std.wstring* self, std.wstring* right, ulong pos, ulong count)
    {
        // std::wstring::assign throws out_of_range when pos is past the end; this stub clamps pos,
        // so it assigns an empty string instead.
        ulong n = Math.Min(count, right->Size - Math.Min(pos, right->Size));
        char* chars = (char*)@new((n + 1) * 2);
        Buffer.MemoryCopy(right->Ptr + pos, chars, n * 2, n * 2);
        FreeString(self, true, 0);
        self->Ptr = chars;
        self->Size = self->Res = n;
        return self;
    }

    internal static void FreeString(std.wstring* self, bool built, ulong size)
    {
        delete(self->Ptr);
        *self = default;
    }

    internal static void MoveString(std.wstring* self, std.wstring* right)
    {
        *self = *right;
        *right = default;
    }

    internal static void FreeItemVector(std.ItemVector* self)
    {
        for (CSavXml.XmlItem* item = (CSavXml.XmlItem*)self->First; item < self->Last; item++)
        {
            FreeItemStrings(item);
        }
        delete(self->First);
        *self = default;
    }

    /// <summary>Inserts a copy of val before where, growing the vector, and points result at it.</summary>
    internal static void InsertItemCopy(std.ItemVector* self, std.aen* result, std.aeo where, CSavXml.XmlItem* val)
    {
        CSavXml.XmlItem copy;
        CopyItem(&copy, val);
        CSavXml.XmlItem* first = (CSavXml.XmlItem*)self->First;
        long count = (CSavXml.XmlItem*)self->Last - first, at = (CSavXml.XmlItem*)where.Ptr - first;
        if (self->Last == self->End)
        {
            // Doubling the capacity differs from MSVC's std::vector, which grows by half its
            // capacity, so capacities here will not match the library's.
            long room = Math.Max(1, count * 2);
            CSavXml.XmlItem* grown = (CSavXml.XmlItem*)Allocate((ulong)room, 80, true);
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

    internal static CSavXml.XmlItem* CopyItems(CSavXml.XmlItem* first, CSavXml.XmlItem* last, CSavXml.XmlItem* dest, std.aey* al)
    {
        for (; first < last; first++, dest++)
        {
            CopyItem(dest, first);
        }
        return dest;
    }

    internal static char* GetCStringData(ATL.ex* self) => self->Data;

    internal static int CompareAcString(AcString* self, char* text) => string.CompareOrdinal(new string(self->Data), new string(text));

    /// <summary>Opens a text file for reading; null when it cannot be opened.</summary>
    internal static _iobuf* _wfopen(char* name, char* mode)
    {
        System.IO.TextReader reader;
        try
        {
            // The mode argument is ignored, so every file opens for reading as text; _wfopen would
            // honor write, append and binary modes.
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

    internal static void FreeWaypointVector(std.WaypointVector* vector)
    {
        NativeMemory.Free(vector->First);
        *vector = default;
    }

    internal static void FreeEntryVector(std.EntryVector* vector)
    {
        NativeMemory.Free(vector->First);
        *vector = default;
    }

    /// <summary>Moves the waypoints first..last to dest and returns the end of the copy.</summary>
    internal static WaypointAttribute* UninitializedMoveWaypoints(WaypointAttribute* first, WaypointAttribute* last, WaypointAttribute* dest, std.acg* allocator, std._General_ptr_iterator_tag tag, std._Any_tag anyTag)
    {
        return (WaypointAttribute*)MoveRange(first, last, dest);
    }

    internal static std.acp* UninitializedMoveEntries(std.acp* first, std.acp* last, std.acp* dest, std.acx* allocator)
    {
        return (std.acp*)MoveRange(first, last, dest);
    }

    /// <summary>Moves the bytes first..last to dest and returns the end of the copy.</summary>
    private static byte* MoveRange(void* first, void* last, void* dest)
    {
        ulong bytes = (ulong)((byte*)last - (byte*)first);
        memmove(dest, first, bytes);
        return (byte*)dest + bytes;
    }

    internal static int _wcsicmp(char* left, char* right)
    {
        while (*left != '\0' && char.ToLowerInvariant(*left) == char.ToLowerInvariant(*right))
        {
            left++;
            right++;
        }
        return char.ToLowerInvariant(*left) - char.ToLowerInvariant(*right);
    }

    private static char* wcstokNext;

    /// <summary>
    /// Splits text at any of the delimiter chars; a null text goes on from the context, and a null
    /// context uses a static one.
    /// </summary>
    internal static char* wcstok(char* text, char* delimiters, char** context)
    {
        if (context == null)
        {
            fixed (char** next = &wcstokNext)
            {
                return wcstok(text, delimiters, next);
            }
        }
        if (text == null)
        {
            text = *context;
        }
        while (text != null && *text != '\0' && Chars(delimiters).Contains(*text))
        {
            text++;
        }
        if (text == null || *text == '\0')
        {
            *context = text;
            return null;
        }
        char* end = text;
        while (*end != '\0' && !Chars(delimiters).Contains(*end))
        {
            end++;
        }
        if (*end != '\0')
        {
            *end++ = '\0';
        }
        *context = end;
        return text;
    }

    internal static int DeleteFileW(char* fileName)
    {
        string path = new string(fileName);
        if (!System.IO.File.Exists(path))
        {
            return 0;
        }
        // DeleteFileW returns 0 when deletion fails; here File.Delete throws instead, for example
        // when the file is in use or access is denied.
        System.IO.File.Delete(path);
        return 1;
    }

    internal static int CopyFileW(char* existingFileName, char* newFileName, int failIfExists)
    {
        try
        {
            // CopyFileW returns 0 on any failure; here only IOException, which includes a missing
            // source, gives 0, while denied access throws.
            System.IO.File.Copy(new string(existingFileName), new string(newFileName), failIfExists == 0);
            return 1;
        }
        catch (System.IO.IOException)
        {
            return 0;
        }
    }
}
