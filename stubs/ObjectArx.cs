// Stand-in for the CAD host's native API (the aced…/acdb… calls, the AcDb…/AcRx… types and
// AcArray): a plain stand-in over an in-memory drawing, so that the plug-in's code runs without
// the host. Prompts write to Console.Out and read their reply from Console.In.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Acad
{
    internal enum ErrorStatus
    {
        eOk = 0,
        eKeyNotFound,
        eDuplicateRecordName,
    }
}

namespace AcDb
{
    internal enum OpenMode
    {
        kForRead,
        kForWrite,
        kForNotify,
    }
}

namespace AcRx
{
    /// <summary>The host's messages to the plug-in, 0 to 13.</summary>
    internal enum AppMsgCode
    {
        kInitAppMsg = 0,
        kUnloadAppMsg = 1,
    }

    internal enum AppRetCode
    {
        kRetOK = 0,
    }
}

/// <summary>A drawing object's id.</summary>
internal unsafe struct AcDbObjectId
{
    internal AcDbStub* Stub;
}

internal struct AcDbStub { }

internal unsafe struct AcRxClass
{
    internal char* Name;
    internal char* DxfName;
    internal AcRxClass* Parent;
}

// AcArray-shaped holders: the elements, the count allocated, the count in use and the growth step.
internal unsafe struct WideStringArray { internal void* Data; internal int Physical; internal int Logical; internal int Grow; }
internal unsafe struct XmlAttributeArray { internal void* Data; internal int Physical; internal int Logical; internal int Grow; }
internal unsafe struct PlotPropertyArray { internal void* Data; internal int Physical; internal int Logical; internal int Grow; }
internal unsafe struct PointerArray { internal void* Data; internal int Physical; internal int Logical; internal int Grow; }
internal unsafe struct ObjectIdArray { internal void* Data; internal int Physical; internal int Logical; internal int Grow; }
internal unsafe struct KernelDescriptorArray { internal void* Data; internal int Physical; internal int Logical; internal int Grow; }
internal unsafe struct AcGsKernelDescriptor { internal void* Data; internal int Physical; internal int Logical; internal int Grow; }
internal unsafe struct AcGiKernelDescriptor { internal void* Data; internal int Physical; internal int Logical; internal int Grow; }

[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct AcDMMWideString { }

[StructLayout(LayoutKind.Sequential, Size = 32)]
internal unsafe struct AcDMMXMLAttribute
{
    internal char* Name;
    internal char* Value;
}

[StructLayout(LayoutKind.Sequential, Size = 64)]
internal unsafe struct AcDMMEPlotProperty
{
    internal char* Name;
    internal char* Value;
}

internal struct AcUniqueString { }

internal unsafe struct AcString
{
    internal char* Data;
}

internal unsafe struct AcDbSymbolTableRecord
{
    internal fixed char Name[64];
    internal AcDbObjectId Id;
}

internal unsafe struct AcDbSymbolTable
{
    internal AcDbSymbolTableRecord* Records;
    internal int Count;
    internal int Capacity;
}

internal unsafe struct AcDbLayerTableRecord
{
    internal fixed char Name[64];
    internal AcDbObjectId Id;
}

internal unsafe struct AcDbViewportTableRecord
{
    internal fixed char Name[64];
    internal AcDbObjectId Id;
}

internal unsafe struct AcDbLayerTable
{
    internal AcDbSymbolTableRecord* Records;
    internal int Count;
    internal int Capacity;
}

internal unsafe struct AcDbLinetypeTable
{
    internal AcDbSymbolTableRecord* Records;
    internal int Count;
    internal int Capacity;
}

internal unsafe struct AcDbViewportTable
{
    internal AcDbSymbolTableRecord* Records;
    internal int Count;
    internal int Capacity;
}

internal unsafe struct AcDbSymbolTableIterator
{
    internal AcDbSymbolTable* Table;
    internal int Index;
}

internal unsafe struct AcDbBlockTableIterator
{
    internal AcDbSymbolTable* Table;
    internal int Index;
}

internal unsafe struct AcDbLayerTableIterator
{
    internal AcDbSymbolTable* Table;
    internal int Index;
}

/// <summary>A block (model space among them): its record and the entities in it.</summary>
internal unsafe struct AcDbBlockTableRecord
{
    internal AcDbSymbolTableRecord Record;
    internal AcDbEntity** Entities;
    internal int Count;
    internal int Capacity;
}

/// <summary>The block table: its records hold their entities.</summary>
internal unsafe struct AcDbBlockTable
{
    internal AcDbBlockTableRecord* Records;
    internal int Count;
    internal int Capacity;
}

internal unsafe struct AcDbDatabase
{
    internal AcDbLinetypeTable* LinetypeTable;
}

internal struct AcDbEntity
{
    internal int Colour;
}

internal unsafe struct AcDbText
{
    internal AcDbEntity Entity;
    internal fixed char Text[256];
    internal sPoint Position;
    internal sPoint Normal;
    internal double Height;
    internal double WidthFactor;
    internal double Rotation;
}

internal unsafe struct resbuf
{
    internal resbuf* Next;
}

internal unsafe struct ViewportTableHolder
{
    internal AcDbViewportTable* Table;
}

internal unsafe struct ViewportTablePointer
{
    internal AcDbViewportTable* Table;
}

internal struct HWND__ { }
internal struct AcRxObject { }
internal struct AcRxEventReactor { }
internal struct AcEditorReactor { }
internal struct AcDbObjectReactor { }
internal struct AcRxDbxApp { }
internal struct CAcExtensionModule { }
internal struct CRuntimeClass { }
internal struct COleObjectFactory { }
internal struct CSimpleList { }

/// <summary>A view: the point looked at, the direction from it to the eye, and the field's size.</summary>
internal struct AcDbViewTableRecord
{
    internal sPoint Target;
    internal sPoint ViewDirection;
    internal double Height;
    internal double Width;
}

/// <summary>A polyline of the drawing, as the host's entity pick finds it.</summary>
internal class DrawingPolyline : Autodesk.AutoCAD.DatabaseServices.DBObject
{
    internal sPoint[] Vertices;
}

/// <summary>A block reference of the drawing: the name of its block.</summary>
internal class DrawingBlockReference : Autodesk.AutoCAD.DatabaseServices.DBObject
{
    internal string Name;
}

internal unsafe partial class Module7
{
    /// <summary>The host's current view.</summary>
    internal static AcDbViewTableRecord CurrentView;

    internal static Acad.ErrorStatus acedSetCurrentView(AcDbViewTableRecord* view)
    {
        CurrentView = *view;
        return Acad.ErrorStatus.eOk;
    }

    internal static void InitArray(WideStringArray* array, int unused)
    {
        *array = new WideStringArray { Grow = 8 };
    }

    internal static void InitArray(PlotPropertyArray* array, int unused)
    {
        *array = new PlotPropertyArray { Grow = 8 };
    }

    /// <summary>Frees an AcArray-shaped holder's elements and empties it.</summary>
    private static void FreeArray(WideStringArray* array)
    {
        delete(array->Data);
        array->Data = null;
        array->Physical = array->Logical = 0;
    }

    internal static void ClearArray(WideStringArray* array, int unused) => FreeArray(array);

    internal static void ClearArray(XmlAttributeArray* array, int unused) => FreeArray((WideStringArray*)array);

    internal static void ClearArray(PlotPropertyArray* array, int unused) => FreeArray((WideStringArray*)array);

    internal static void ClearArray(KernelDescriptorArray* array, int unused) => FreeArray((WideStringArray*)array);

    /// <summary>Replaces the elements of array with a copy of those of source (32 bytes each), each with its own Name and Value.</summary>
    internal static void CopyArray(XmlAttributeArray* array, XmlAttributeArray* source)
    {
        FreeArray((WideStringArray*)array);
        ulong bytes = (ulong)source->Logical * 32ul;
        array->Data = @new(bytes);
        memmove(array->Data, source->Data, bytes);
        array->Physical = array->Logical = source->Logical;
        for (AcDMMXMLAttribute* item = (AcDMMXMLAttribute*)array->Data; item < (AcDMMXMLAttribute*)array->Data + array->Logical; item++)
        {
            item->Name = CopyOf(item->Name);
            item->Value = CopyOf(item->Value);
        }
    }

    /// <summary>A new copy of a string, or null for null.</summary>
    private static char* CopyOf(char* text)
    {
        if (text == null)
        {
            return null;
        }
        ulong bytes = ((ulong)Chars(text).Length + 1ul) * 2ul;
        return (char*)memmove(@new(bytes), text, bytes);
    }

    internal static void FreeXmlAttributeStrings(AcDMMXMLAttribute* attribute)
    {
        delete(attribute->Name);
        delete(attribute->Value);
        attribute->Name = attribute->Value = null;
    }

    internal static void FreePlotPropertyStrings(AcDMMEPlotProperty* property)
    {
        delete(property->Name);
        delete(property->Value);
        property->Name = property->Value = null;
    }

    internal static void CloseViewportTable(ViewportTablePointer* pointer)
    {
        pointer->Table = null;
    }

    internal static Acad.ErrorStatus GetViewportTableRecordAt(AcDbSymbolTable* table, char* name, AcDbViewportTableRecord** record, AcDb.OpenMode openMode, bool openErased)
    {
        AcDbSymbolTableRecord* found = FindSymbolTableRecord(table, name);
        if (found == null)
        {
            return Acad.ErrorStatus.eKeyNotFound;
        }
        *record = (AcDbViewportTableRecord*)found;
        return Acad.ErrorStatus.eOk;
    }

    /// <summary>Appends the entity to the block, growing its list.</summary>
    internal static void AppendEntity(AcDbBlockTableRecord* block, AcDbEntity* entity)
    {
        if (block->Count == block->Capacity)
        {
            block->Capacity = System.Math.Max(8, block->Capacity * 2);
            block->Entities = (AcDbEntity**)NativeMemory.Realloc(block->Entities, (nuint)(block->Capacity * sizeof(AcDbEntity*)));
        }
        block->Entities[block->Count++] = entity;
    }

    /// <summary>The prompt status codes: a reply, an empty reply, the end of input.</summary>
    internal const int RTNORM = 5100, RTNONE = 5000, RTCAN = -5002;

    /// <summary>The host's open undo groups, its display updates and its temporary graphics.</summary>
    internal static int OpenUndoGroups, DisplayUpdates, TempGraphics;

    private static string lastReply = "";

    internal static int acedGetKword(char* prompt, char* buf, ulong len) => ReadReply(prompt, buf, len, true);

    internal static int acedGetString(int cronly, char* prompt, char* buf, ulong len) => ReadReply(prompt, buf, len, cronly == 0);

    /// <summary>The last reply again.</summary>
    internal static int acedGetInput(char* buf, ulong len) => CopyReply(lastReply, buf, len);

    /// <summary>Writes the prompt and reads a reply line, which ends at its first space when asked.</summary>
    private static int ReadReply(char* prompt, char* buf, ulong len, bool toSpace)
    {
        System.Console.Write(new string(prompt));
        string reply = System.Console.In.ReadLine()?.Trim();
        if (reply == null)
        {
            *buf = '\0';
            return RTCAN;
        }
        lastReply = toSpace ? reply.Split(' ')[0] : reply;
        return CopyReply(lastReply, buf, len);
    }

    private static int CopyReply(string reply, char* buf, ulong len)
    {
        return CopyString(reply, buf, (int)len) == 0 ? RTNONE : RTNORM;
    }

    /// <summary>Mode 0 on no entity redraws the whole view, which clears the temporary graphics.</summary>
    internal static int acedRedraw(long* ent, int mode)
    {
        if (ent == null && mode == 0)
        {
            TempGraphics = 0;
        }
        return RTNORM;
    }

    internal static void BeginHostUndoGroup() => OpenUndoGroups++;

    internal static void EndHostUndoGroup() => OpenUndoGroups--;

    internal static void UpdateHostDisplay() => DisplayUpdates++;

    /// <summary>The host's entity pick: the drawing object whose handle (its id in hex) the text is, or null.</summary>
    internal static Autodesk.AutoCAD.DatabaseServices.DBObject PickEntity(char* handle)
    {
        long.TryParse(new string(handle), System.Globalization.NumberStyles.HexNumber, null, out long id);
        return System.Linq.Enumerable.FirstOrDefault(Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase.Objects, o => (long)o.ObjectId.Value == id);
    }

    /// <summary>The host's pick-first set: the ids of the objects picked before a command.</summary>
    internal static readonly List<long> PickFirstSet = new List<long>();

    private static HWND__* documentWindow;

    internal static char* GetDxfName(AcRxClass* rxClass)
    {
        return rxClass->DxfName;
    }

    internal static char* GetClassName(AcRxClass* rxClass)
    {
        return rxClass->Name;
    }

    internal static AcRxClass* GetParentClass(AcRxClass* rxClass)
    {
        return rxClass->Parent;
    }

    internal static void ClearArray(PointerArray* array, int unused) => FreeArray((WideStringArray*)array);

    internal static void ClearArray(ObjectIdArray* array, int unused) => FreeArray((WideStringArray*)array);

    internal static Acad.ErrorStatus GetIteratorRecord(AcDbSymbolTableIterator* iterator, AcDbSymbolTableRecord** record, AcDb.OpenMode mode, bool openErased)
    {
        if (iterator->Index >= iterator->Table->Count)
        {
            return Acad.ErrorStatus.eKeyNotFound;
        }
        *record = &iterator->Table->Records[iterator->Index];
        return Acad.ErrorStatus.eOk;
    }

    /// <summary>The iterator of a block table: its Table is the AcDbBlockTable.</summary>
    internal static Acad.ErrorStatus GetBlockIteratorRecord(AcDbSymbolTableIterator* iterator, AcDbBlockTableRecord** record, AcDb.OpenMode mode, bool openErased)
    {
        AcDbBlockTable* table = (AcDbBlockTable*)iterator->Table;
        if (iterator->Index >= table->Count)
        {
            return Acad.ErrorStatus.eKeyNotFound;
        }
        *record = &table->Records[iterator->Index];
        return Acad.ErrorStatus.eOk;
    }

    internal static Acad.ErrorStatus GetLayerIteratorRecord(AcDbSymbolTableIterator* iterator, AcDbLayerTableRecord** record, AcDb.OpenMode mode, bool openErased)
    {
        return GetIteratorRecord(iterator, (AcDbSymbolTableRecord**)record, mode, openErased);
    }

    /// <summary>The record of that name, matched case-insensitively, or null.</summary>
    internal static AcDbSymbolTableRecord* FindSymbolTableRecord(AcDbSymbolTable* table, char* name)
    {
        for (int i = 0; i < table->Count; i++)
        {
            if (_wcsicmp(table->Records[i].Name, name) == 0)
            {
                return &table->Records[i];
            }
        }
        return null;
    }

    internal static Acad.ErrorStatus GetRecordIdAt(AcDbSymbolTable* table, char* name, AcDbObjectId* id, bool getErased)
    {
        AcDbSymbolTableRecord* record = FindSymbolTableRecord(table, name);
        if (record == null)
        {
            return Acad.ErrorStatus.eKeyNotFound;
        }
        *id = record->Id;
        return Acad.ErrorStatus.eOk;
    }

    internal static Acad.ErrorStatus OpenLinetypeTable(AcDbDatabase* database, AcDbLinetypeTable** table, AcDb.OpenMode mode)
    {
        *table = database->LinetypeTable;
        return Acad.ErrorStatus.eOk;
    }

    /// <summary>Adds a copy of the record, unless the table holds its name already.</summary>
    internal static Acad.ErrorStatus AddRecord(AcDbSymbolTable* table, AcDbSymbolTableRecord* record)
    {
        if (FindSymbolTableRecord(table, record->Name) != null)
        {
            return Acad.ErrorStatus.eDuplicateRecordName;
        }
        if (table->Count == table->Capacity)
        {
            table->Capacity += 8;
            table->Records = (AcDbSymbolTableRecord*)NativeMemory.Realloc(table->Records, (nuint)(table->Capacity * sizeof(AcDbSymbolTableRecord)));
        }
        table->Records[table->Count++] = *record;
        return Acad.ErrorStatus.eOk;
    }

    /// <summary>The plug-in only ever empties the pick-first set.</summary>
    internal static int acedSSSetFirst(long* pickSet, long* unhighlight)
    {
        PickFirstSet.Clear();
        return RTNORM;
    }

    internal static int acedPostCommandPrompt()
    {
        Console.Write("Command: ");
        return RTNORM;
    }

    internal static HWND__* adsw_acadDocWnd()
    {
        if (documentWindow == null)
        {
            documentWindow = (HWND__*)@new((ulong)sizeof(HWND__));
        }
        return documentWindow;
    }
}
