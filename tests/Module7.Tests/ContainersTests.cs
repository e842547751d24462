/*
 * Drives the module's vehicle-path, buffer-copy, drawing-table, string and host helpers through
 * their unsafe entry points, and checks the results against hand-worked numbers. DriveAndTakePath
 * feeds a reply script through Console.In into _impDriveVehicle and returns the path appended to
 * the current drawing's path list. Each drive test therefore depends on that shared list and on
 * the replies being read in order. PointAt and AssertAt walk a path's point list and compare
 * positions and angles to nine decimal places. The other tests build small tables, arrays and
 * buffers on the stack or with Module7.@new and read them back.
 */
using System;
using System.IO;
using Xunit;

public unsafe class ContainersTests
{
    /// <summary>
    /// The list's last element is saved before the drive and compared afterwards, so a null result
    /// means no path was appended, while a failed drive that did append one still returns it. Only
    /// Wheelbase is set on the vehicle, and the replies are newline-separated lines consumed as the
    /// prompts ask for them.
    /// </summary>
    private static PathHeader* DriveAndTakePath(int subCommand, double wheelbase, string replies, out int result)
    {
        ObjectMapEntry* vehicle = (ObjectMapEntry*)Module7.@new((ulong)sizeof(ObjectMapEntry));
        vehicle->Wheelbase = wheelbase;
        LinkedList* paths = &Module7.CurrentDrawingSettingsPtr()->Paths;
        StructHeader* last = paths->Last;
        Console.SetIn(new StringReader(replies));
        result = Module7._impDriveVehicle(subCommand, vehicle);
        return paths->Last == last ? null : (PathHeader*)paths->Last;
    }

    /// <summary>
    /// Steps index links from the first point with no bounds check, so index must be below the
    /// path's point count.
    /// </summary>
    private static PathPoint* PointAt(PathHeader* path, int index)
    {
        StructHeader* item = path->Points.First;
        while (index-- > 0)
        {
            item = item->Next;
        }
        return (PathPoint*)item;
    }

    /// <summary>
    /// Precision 9 compares values rounded to nine decimals, which absorbs floating error from the
    /// trigonometry in the expected values.
    /// </summary>
    private static void AssertAt(PathPoint* point, double x, double y, double angle)
    {
        Assert.Equal(x, point->Point.x, 9);
        Assert.Equal(y, point->Point.y, 9);
        Assert.Equal(angle, point->Angle, 9);
    }

    [Fact]
    public void ClassicDriveFollowsTheCircleRule()
    {
        // Wheelbase 6, start 0,0,90, a straight 10,0, then arcs 5,30 and 5,-30, ended by blank
        // lines. The asserts fit a stored angle of 90 degrees minus the entered heading, so 90
        // becomes 0.
        PathHeader* path = DriveAndTakePath(1102, 6d, "1,2\n0,0,90\n10,0\n5,30\n5,-30\n\n\n", out int result);
        Assert.Equal(1, result);
        Assert.Equal((1102, 6d, 4), (path->CommandID, path->Vehicle->Wheelbase, Module7.CountListElements(&path->Points)));
        // Turning radius is wheelbase over tan(steer), 6 / tan 30° ≈ 10.392, and a 5-unit arc
        // turns 5 / 10.392 ≈ 0.481 rad, about 27.6°.
        double radius = 6d / Math.Tan(30d * Math.PI / 180d), turn = 5d / radius;
        AssertAt(PointAt(path, 0), 0d, 0d, 0d);
        AssertAt(PointAt(path, 1), 10d, 0d, 0d);
        // The arc leaves (10,0) heading east, so x = 10 + R sin θ ≈ 14.81, y = R(1 − cos θ) ≈
        // 1.18, and the heading becomes θ.
        AssertAt(PointAt(path, 2), 10d + radius * Math.Sin(turn), radius * (1d - Math.Cos(turn)), turn);
        // Steering -30 over the same distance turns back by the same angle, so the heading returns
        // to 0 and both offsets double, to about (19.62, 2.36).
        AssertAt(PointAt(path, 3), 10d + 2d * radius * Math.Sin(turn), 2d * radius * (1d - Math.Cos(turn)), 0d);
    }

    [Fact]
    public void DriveLoopEndsParksDragsAndRefuses()
    {
        // Empty input and a lone blank line both end before a start point, so -1 is returned and
        // no path is appended.
        Assert.True(DriveAndTakePath(1102, 6d, "", out int result) == null);
        Assert.Equal(-1, result);
        Assert.True(DriveAndTakePath(1102, 6d, "\n", out result) == null);
        Assert.Equal(-1, result);

        // Wheelbase 4, and start 0,0,0 gives angle pi/2. Each later entered point gets a stored
        // point one wheelbase behind it. (0,10) gives (0,6), and (3,10) gives (0.6,6.8), since
        // (2.4, 3.2) has length 4 and direction atan2(4,3).
        PathHeader* path = DriveAndTakePath(1112, 4d, "0,0,0\n1100\n0,10\n3,10\n\n\n", out result);
        Assert.Equal((1, 1112, 3), (result, path->CommandID, Module7.CountListElements(&path->Points)));
        AssertAt(PointAt(path, 0), 0d, 0d, Math.PI / 2d);
        AssertAt(PointAt(path, 1), 0d, 6d, Math.PI / 2d);
        AssertAt(PointAt(path, 2), 0.6d, 6.8d, Math.Atan2(4d, 3d));

        // A start point followed by the reply 999 returns -1, yet the appended path keeps its
        // single start point.
        path = DriveAndTakePath(1112, 4d, "1,1,180\n999\n", out result);
        Assert.Equal(-1, result);
        Assert.Equal(1, Module7.CountListElements(&path->Points));
        // Command 1110 with no input fails without appending a path.
        Assert.True(DriveAndTakePath(1110, 4d, "", out result) == null);
        Assert.Equal(-1, result);
    }

    [Fact]
    public void PlacementFailuresPassBack()
    {
        // With no input, each drive routine called directly returns -1 and leaves the null path
        // slot untouched.
        ObjectMapEntry vehicle = new ObjectMapEntry { Wheelbase = 5d };
        PathHeader* path = null;
        Console.SetIn(new StringReader(""));
        Assert.Equal(-1, Module7.ClassicDrive(&path, &vehicle));
        Assert.Equal(-1, Module7.DragDrive(&path, &vehicle, 1100));
        Assert.Equal(-1, Module7.ParkDrive(&path, &vehicle));
        Assert.True(path == null);
        // One placement reply makes ParkDrive return 1 with a one-point path. The second call,
        // with input exhausted, also returns 1 and adds no point.
        Console.SetIn(new StringReader("2,3,45\n"));
        Assert.Equal(1, Module7.ParkDrive(&path, &vehicle));
        Assert.Equal(1, Module7.ParkDrive(&path, &vehicle));
        Assert.Equal(1, Module7.CountListElements(&path->Points));
    }

    [Fact]
    public void CheckedCopies()
    {
        // Eight-byte longs serve as the pointer-sized elements for every buffer kind below.
        long* a = stackalloc long[] { 1, 2, 3, 4 };
        long* b = stackalloc long[4];
        // A source count of 0 copies nothing, so b[0] stays 0. A count of 3 copies a[0..2] and
        // leaves b[3] at 0.
        Module7.CopyPointerBuffer((void**)b, 4ul, (void**)a, 0ul, false);
        Assert.Equal(0L, b[0]);
        Module7.CopyPointerBuffer((void**)b, 4ul, (void**)a, 3ul, false);
        Assert.Equal((1L, 3L, 0L), (b[0], b[2], b[3]));
        // Destination one element above source: the result 1,1,2,3 shows an overlap-aware copy,
        // with each source read before it is overwritten.
        Module7.CopyUniqueStringBuffer((AcUniqueString**)(a + 1), 3ul, (AcUniqueString**)a, 3ul, true);
        Assert.Equal((1L, 1L, 2L, 3L), (a[0], a[1], a[2], a[3]));
        // Destination capacity 2 below source count 3 sets errno to 34 (ERANGE), and b[2] keeps
        // its earlier 3, so the third element is not copied.
        Module7.CopyObjectIdBuffer((AcDbObjectId*)b, 2ul, (AcDbObjectId*)a, 3ul, false);
        Assert.Equal((34, 1L, 3L), (*Module7._errno(), b[0], b[2]));
        Module7.CopyObjectIdBuffer((AcDbObjectId*)b, 4ul, (AcDbObjectId*)a, 4ul, true);
        Assert.Equal(3L, b[3]);
        // The checked moves return an errno value. They give 22 (EINVAL) for a null pointer with
        // nonzero size, 34 (ERANGE) when destination size 8 is below source size 16, and 0 for a
        // zero-size move even with null pointers.
        Assert.Equal(22, Module7.MoveMemoryChecked(null, 8ul, a, 8ul));
        Assert.Equal(22, Module7.MoveObjectIdMemoryChecked(b, 8ul, null, 8ul));
        Assert.Equal(34, Module7.MoveObjectIdMemoryChecked(b, 8ul, a, 16ul));
        Assert.Equal(0, Module7.MoveObjectIdMemoryChecked(null, 0ul, null, 0ul));

        char* text = stackalloc char[] { 'a', 'b', 'c', 'd', '\0' };
        // wmemmove counts characters and returns the destination, so moving 'ab' one place right
        // in 'abcd' gives 'aabd'.
        Assert.True(Module7.wmemmove(text + 1, text, 2ul) == text + 1);
        Assert.Equal("aabd", new string(text));
        Assert.True(Module7.MoveChars(text, text + 2, 0ul) == text);
        // Copying the two characters 'bd' from text+2 over the first two gives 'bdbd'. A count of
        // 0 just returns the destination.
        Module7.MoveChars(text, text + 2, 2ul);
        Assert.Equal("bdbd", new string(text));
    }

    [Fact]
    public void DrawingTables()
    {
        // Names are fixed 64-character buffers filled by copying spans, and the stub values act
        // only as distinct identifiers for the asserts.
        AcDbLayerTable layers = default;
        AcDbLayerTableRecord record = default;
        "Roads".AsSpan().CopyTo(new Span<char>(record.Name, 64));
        record.Id.Stub = (AcDbStub*)7;
        Assert.Equal(Acad.ErrorStatus.eOk, Module7.AddLayerTableRecord(&layers, &record));
        "ROADS".AsSpan().CopyTo(new Span<char>(record.Name, 64));
        // The duplicate check ignores case, so ROADS is refused after Roads. Index 0 still reads
        // Roads below although the record's name was overwritten, so the table keeps its own copy
        // of each added record.
        Assert.Equal(Acad.ErrorStatus.eDuplicateRecordName, Module7.AddLayerTableRecord(&layers, &record));
        "Kerbs".AsSpan().CopyTo(new Span<char>(record.Name, 64));
        record.Id.Stub = (AcDbStub*)8;
        Assert.Equal(Acad.ErrorStatus.eOk, Module7.AddLayerTableRecord(&layers, &record));

        // An iterator's Index picks the record position directly, here 1 for Kerbs.
        AcDbLayerTableIterator layerIt = new AcDbLayerTableIterator { Table = (AcDbSymbolTable*)&layers, Index = 1 };
        AcDbLayerTableRecord* layer;
        Assert.Equal(Acad.ErrorStatus.eOk, Module7.GetLayerTableRecord(&layerIt, &layer, AcDb.OpenMode.kForRead, false));
        Assert.Equal("Kerbs", new string(layer->Name));
        AcDbSymbolTableIterator it = new AcDbSymbolTableIterator { Table = (AcDbSymbolTable*)&layers, Index = 0 };
        AcDbSymbolTableRecord* symbol;
        Assert.Equal(Acad.ErrorStatus.eOk, Module7.GetSymbolTableRecord(&it, &symbol, AcDb.OpenMode.kForRead, false));
        Assert.Equal("Roads", new string(symbol->Name));

        AcDbBlockTableRecord* blocks = stackalloc AcDbBlockTableRecord[2];
        // The identity assert shows GetBlockTableRecord returns a pointer into the caller's
        // Records array, not a copy.
        blocks[1].Count = 3;
        AcDbBlockTable blockTable = new AcDbBlockTable { Records = blocks, Count = 2 };
        AcDbBlockTableIterator blockIt = new AcDbBlockTableIterator { Table = (AcDbSymbolTable*)&blockTable, Index = 1 };
        AcDbBlockTableRecord* block;
        Assert.Equal(Acad.ErrorStatus.eOk, Module7.GetBlockTableRecord(&blockIt, &block, AcDb.OpenMode.kForRead, false));
        Assert.True(block == &blocks[1]);

        // The layer table is cast to act as the linetype table, so the lookup searches the layer
        // records. It ignores case, finding Kerbs from kerbs with stub 8, and gives eKeyNotFound
        // for an absent name.
        AcDbDatabase database = new AcDbDatabase { LinetypeTable = (AcDbLinetypeTable*)&layers };
        AcDbLinetypeTable* linetypes;
        Assert.Equal(Acad.ErrorStatus.eOk, Module7.GetLinetypeTable(&database, &linetypes, AcDb.OpenMode.kForRead));
        AcDbObjectId id;
        fixed (char* kerbs = "kerbs", dashed = "Dashed")
        {
            Assert.Equal(Acad.ErrorStatus.eOk, Module7.GetLinetypeId(linetypes, kerbs, &id, false));
            Assert.True(id.Stub == (AcDbStub*)8);
            Assert.Equal(Acad.ErrorStatus.eKeyNotFound, Module7.GetLinetypeId(linetypes, dashed, &id, false));
        }
        Assert.True(Module7.InitObjectId(&id, (AcDbStub*)9)->Stub == (AcDbStub*)9);
        Assert.True(Module7.SetObjectIdStub(&id, null)->Stub == null);

        // Element 3 lies 24 bytes in, so elements are 8 bytes wide. Clearing frees the buffer and
        // zeroes the pointer and counts.
        PointerArray pointers = new PointerArray { Data = Module7.@new(32ul), Physical = 4, Logical = 4 };
        Assert.True(Module7.PointerArrayElementAt(&pointers, 3) == (byte*)pointers.Data + 24);
        Module7.ClearPointerArray(&pointers);
        ObjectIdArray ids = new ObjectIdArray { Data = Module7.@new(16ul), Physical = 2, Logical = 2 };
        Module7.ClearObjectIdArray(&ids);
        Assert.True(pointers.Data == null && pointers.Logical == 0 && ids.Data == null && ids.Physical == 0);
    }

    [Fact]
    public void EntityClassNamesUpTheParentChain()
    {
        fixed (char* entity = "AcDbEntity", curve = "AcDbCurve", polyline = "AcDbPolyline", dxf = "LWPOLYLINE", lower = "lwpolyline", upper = "ACDBENTITY", line = "LINE")
        {
            // The class chain is AcDbPolyline, then AcDbCurve, then AcDbEntity, with a DXF name
            // only on the leaf.
            AcRxClass root = new AcRxClass { Name = entity };
            AcRxClass middle = new AcRxClass { Name = curve, Parent = &root };
            AcRxClass leaf = new AcRxClass { Name = polyline, DxfName = dxf, Parent = &middle };
            // A match is either the first name against the class's DXF name ignoring case
            // (lwpolyline), or the second against a class name up the parent chain ignoring case
            // (ACDBENTITY). The middle class has neither, so it gets -1, as do a null class and
            // two null names.
            Assert.Equal(1, Module7.IsEntityAutoCadNamedDXFEntity(&leaf, lower, null));
            Assert.Equal(1, Module7.IsEntityAutoCadNamedDXFEntity(&leaf, line, upper));
            Assert.Equal(-1, Module7.IsEntityAutoCadNamedDXFEntity(&middle, lower, line));
            Assert.Equal(-1, Module7.IsEntityAutoCadNamedDXFEntity(null, lower, upper));
            Assert.Equal(-1, Module7.IsEntityAutoCadNamedDXFEntity(&leaf, null, null));
        }
    }

    [Fact]
    public void WaypointAndEntryStorage()
    {
        // Constructing into a null slot is skipped.
        WaypointAttribute* items = Module7.AllocateWaypoints(null, 3ul);
        fixed (char* key = "Speed", value = "30", longKey = "AKeyThatIsMuchLongerThanThirtyOneChars")
        {
            char* valuePointer = value;
            Module7.ConstructWaypoint(null, items, (e.cl*)key, &valuePointer);
            Module7.ConstructWaypointFromReferences(null, items + 1, (e.aq*)longKey, (e.aw*)value);
            Module7.ConstructWaypoint(null, null, (e.cl*)key, &valuePointer);
        }
        Assert.Equal(("Speed", "30"), (new string(items[0].Key), new string(items[0].Value)));
        // A key longer than the buffer is cut to 31 characters.
        Assert.Equal("AKeyThatIsMuchLongerThanThirtyO", new string(items[1].Key));
        // Moving [items, items+2) to start at items+1 handles the overlap and returns the
        // destination end, items+3. Slot 1 then holds the Speed waypoint from slot 0.
        Assert.True(Module7.MoveWaypointRange(null, items, items + 2, items + 1) == items + 3);
        Assert.Equal("Speed", new string(items[1].Key));
        // Tidy frees the storage and nulls all three vector pointers.
        std.WaypointVector vector = new std.WaypointVector { First = items, Last = items + 3, End = items + 3 };
        Module7.TidyWaypointVector(&vector);
        Assert.True(vector.First == null && vector.Last == null && vector.End == null);

        std.acp* entries = Module7.AllocateEntries(null, 3ul);
        entries[0].Second = 5;
        std.EntryIterator cursor = default;
        Module7.InitEntryIterator(&cursor, entries, null);
        // Advancing once moves the target from entries to entries+1.
        Assert.True(Module7.EntryIteratorTarget(Module7.AdvanceEntryIterator(&cursor)) == entries + 1);
        // Shifting the first entry to entries+2 returns the end, entries+3, and its Second value 5
        // arrives there.
        Assert.True(Module7.MoveEntryRange(null, entries, entries + 1, entries + 2) == entries + 3);
        Assert.Equal(5, entries[2].Second);
        std.EntryVector entryVector = new std.EntryVector { First = entries, Last = entries + 3, End = entries + 3 };
        Module7.TidyEntryVector(&entryVector);
        Assert.True(entryVector.First == null);

        // (char*)1 and (char*)2 serve only as distinguishable values to show the swap.
        char* left = (char*)1, right = (char*)2;
        int one = 1, two = 2;
        Module7.SwapStrings(&left, &right);
        Module7.SwapInts(&one, &two);
        Assert.True(left == (char*)2 && right == (char*)1 && one == 2 && two == 1);
    }

    [Fact]
    public void HostSessionAndFiles()
    {
        // Console.Out is redirected so the flushed text can be seen to be non-empty.
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        Assert.Equal(1, Module7._impFlushCADDisplayTextBuffer());
        Assert.NotEqual("", output.ToString());
        // Dropping the selection empties the shared PickFirstSet, and the host window call returns
        // the same non-null value each time.
        Module7.PickFirstSet.Add(12L);
        Assert.Equal(1, Module7._impDropCurrentSelectionSet(false));
        Assert.Empty(Module7.PickFirstSet);
        Assert.True(Module7._impGetHostDocumentWindow() != null && Module7._impGetHostDocumentWindow() == Module7._impGetHostDocumentWindow());

        string folder = Directory.CreateTempSubdirectory().FullName;
        string source = Path.Combine(folder, "a.txt"), copy = Path.Combine(folder, "b.txt");
        File.WriteAllText(source, "one");
        // A third argument of 1 refuses an existing destination, returning 0 and leaving the old
        // 'one', while 0 overwrites it. Success is any nonzero result, and deleting a missing file
        // returns 0.
        fixed (char* a = source, b = copy)
        {
            Assert.NotEqual(0, Module7.CopyFile(a, b, 1));
            File.WriteAllText(source, "two");
            Assert.Equal(0, Module7.CopyFile(a, b, 1));
            Assert.Equal("one", File.ReadAllText(copy));
            Assert.NotEqual(0, Module7.CopyFile(a, b, 0));
            Assert.Equal("two", File.ReadAllText(copy));
            Assert.NotEqual(0, Module7.DeleteFile(b));
            Assert.Equal(0, Module7.DeleteFile(b));
            Assert.False(File.Exists(copy));
        }

        // wcstok skips leading delimiters and runs of them, so ',10, 20,,x' yields 10, 20 and x. A
        // null string continues from the saved position, and null marks the end.
        char* line = stackalloc char[16];
        ",10, 20,,x".AsSpan().CopyTo(new Span<char>(line, 16));
        fixed (char* delimiters = ", ")
        {
            Assert.Equal("10", new string(Module7.wcstok(line, delimiters)));
            Assert.Equal("20", new string(Module7.wcstok(null, delimiters)));
            Assert.Equal("x", new string(Module7.wcstok(null, delimiters)));
            Assert.True(Module7.wcstok(null, delimiters) == null);
        }
    }

    [Fact]
    public void WideStringPlumbing()
    {
        // Four chars are filled with abc and a terminator, then copied into slot as a pointer. A
        // null slot is skipped.
        char* chars = Module7.AllocateChars((std.nm*)null, 4ul);
        "abc\0".AsSpan().CopyTo(new Span<char>(chars, 4));
        char* slot = null;
        Module7.ConstructCharPointer((std.nm*)null, &slot, &chars);
        Module7.ConstructCharPointer((std.nm*)null, null, &chars);
        Assert.Equal("abc", new string(slot));
        Module7.DeallocateChars((std.nm*)null, chars, 4ul);
        Assert.Equal(9223372036854775806ul, Module7.StringMaxSize((std.wstring*)null));
    }
}
