/*
 * Exercises Module7 through xUnit facts on raw pointers. The areas covered are angle rounding and
 * bearings, bit and flag helpers, arc and line distances, intrusive linked lists, corridor
 * alignment copies, lane lookup, roundabout arm traversal, listing CAD objects from the host, and
 * analytics logging. The builder helpers allocate polyline vertices with the module's own
 * allocator and chain them with AppendLListItem, so the vertex lists have the same shape the
 * module produces. Most facts keep their state on the stack. The listing fact publishes a database
 * and document into host statics first, and the analytics fact must run the entry point before it
 * logs.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Xunit;

/// <summary>
/// Marked unsafe because the facts pass addresses of stack structs and heap blocks straight into
/// Module7.
/// </summary>
public unsafe class Module7Tests
{
    /// <summary>
    /// Multiplier from degrees to radians, so expected angles can be written in degrees.
    /// </summary>
    private const double Deg = Math.PI / 180d;

    private static sPoint P(double x, double y, double z = 0d) => new sPoint { x = x, y = y, z = z };

    /// <summary>
    /// Allocates on the module heap rather than the stack, so the vertex outlives this call and can
    /// sit in lists that Module7 copies or tears down.
    /// </summary>
    private static sPLineVertex* Vertex(double x, double y, double bulge = 0d)
    {
        sPLineVertex* v = (sPLineVertex*)Module7.@new((ulong)sizeof(sPLineVertex));
        v->Point = P(x, y);
        v->Bulge = bulge;
        return v;
    }

    /// <summary>
    /// The xy values are read in pairs, so an odd length throws on xy[i + 1]. Each pair is appended
    /// in order, which makes the first pair the list's First vertex.
    /// </summary>
    private static DwgEntityPLine PLine(long id, params double[] xy)
    {
        DwgEntityPLine pline = default;
        pline.ID.Id = id;
        for (int i = 0; i < xy.Length; i += 2)
        {
            Module7.AppendLListItem(&pline.PLine.Vertices, &Vertex(xy[i], xy[i + 1])->Header);
        }
        return pline;
    }

    [Fact]
    public void AnglesRoundConvertAndSplit()
    {
        // Each rounding snaps to the nearest multiple, the same way for negative angles. For
        // example, 50° with a 30° step goes to 60° because 60 is closer than 30.
        Assert.Equal(90d * Deg, Module7.RoundAngleTo90Degrees(100d * Deg), 9);
        Assert.Equal(45d * Deg, Module7.RoundAngleTo45Degrees(50d * Deg), 9);
        Assert.Equal(60d * Deg, Module7.RoundAngleTo30Degrees(50d * Deg), 9);
        Assert.Equal(-90d * Deg, Module7.RoundAngleTo90Degrees(-100d * Deg), 9);
        Assert.Equal(-45d * Deg, Module7.RoundAngleTo45Degrees(-50d * Deg), 9);
        Assert.Equal(-60d * Deg, Module7.RoundAngleTo30Degrees(-50d * Deg), 9);
        // R2WCB maps 0 radians to 90° and π to 270°, and WCB2R reverses that mapping.
        Assert.Equal(90d, Module7.R2WCB(0d), 9);
        Assert.Equal(270d, Module7.R2WCB(Math.PI), 9);
        Assert.Equal(0d, Module7.WCB2R(90d), 9);
        Assert.Equal(Math.PI / 2d, Module7.WCB2R(0d), 9);
        // WCB2R does not wrap into 0..2π, so -2 comes back as -2 rather than as 2π - 2.
        Assert.Equal(-2d, Module7.WCB2R(Module7.R2WCB(-2d)), 9);
        Assert.Equal(Math.PI / 2d, Module7.modAngle(-1.5d * Math.PI), 9);
        // The two angles straddle ±180°, so the mid angle may come out as π or -π, and Abs accepts
        // either.
        Assert.Equal(Math.PI, Math.Abs(Module7.MidAngle(170d * Deg, -170d * Deg)), 9);
        Assert.Equal(Math.PI / 2d, Module7.ClockWiseAngleBetween(0d, Math.PI / 2d), 9);
        // The result wraps into 0..2π, so swapping the arguments gives 2π minus the first result.
        Assert.Equal(1.5d * Math.PI, Module7.ClockWiseAngleBetween(Math.PI / 2d, 0d), 9);
        Assert.Equal(Math.PI / 4d, Module7.ClockWiseMidAngle(0d, Math.PI / 2d), 9);
        Assert.Equal(1, Module7.ClockWiseAngleInside(0d, Math.PI / 2d, Math.PI / 4d));
        Assert.Equal(0, Module7.ClockWiseAngleInside(0d, Math.PI / 2d, Math.PI));
        // With start and end swapped the sweep is the complementary one, which contains π.
        Assert.Equal(1, Module7.ClockWiseAngleInside(Math.PI / 2d, 0d, Math.PI));
        sPoint centre = P(1d, 1d), p1 = P(2d, 1d), p2 = P(1d, 2d);
        Assert.Equal(Math.PI / 2d, Module7.CalcIncludedAngleWithCenter(&p1, &p2, &centre), 9);
        sPoint q1 = P(1d + Math.Cos(170d * Deg), 1d + Math.Sin(170d * Deg)), q2 = P(1d + Math.Cos(-170d * Deg), 1d + Math.Sin(-170d * Deg));
        // The points sit at 170° and -170° around the centre. The included angle is the 20° gap
        // across ±180°, not 340°.
        Assert.Equal(20d * Deg, Module7.CalcIncludedAngleWithCenter(&q1, &q2, &centre), 9);
    }

    [Fact]
    public void BitsAndFlags()
    {
        Assert.Equal(0x80000000u, Module7.GetBit(31u));
        // A C# shift masks its count to five bits, so 1u << 32 would be 1. These asserts expect an
        // out-of-range bit to give 0 instead.
        Assert.Equal(0u, Module7.GetBit(32u));
        // 5 is binary 101: bit 2 is set and bit 1 is clear.
        Assert.Equal(1u, Module7.TestBit(5u, 2u));
        Assert.Equal(0u, Module7.TestBit(5u, 1u));
        uint value = 0u;
        Module7.SetBit(&value, 3u, 1);
        Module7.SetBit(&value, 0u, 1);
        Module7.SetBit(&value, 3u, 0);
        Assert.Equal(1u, value);
        // The value goes from 1 to 1|6 = 7. Clearing 2 then leaves 5, which fails the all-of-7
        // test but still passes the any-of-6 test through bit 2.
        Module7.SetFlags(&value, 6u, 1);
        Assert.Equal(1u, Module7.TestAllFlags(value, 7u));
        Module7.ClearFlags(&value, 2u);
        Assert.Equal(0u, Module7.TestAllFlags(value, 7u));
        Assert.Equal(1u, Module7.TestFlags(value, 6u));
        Assert.Equal(0u, Module7.TestFlags(value, 2u));
        // Bit 15 is the sign bit of a short, hence short.MinValue. Bit 16 is out of range and
        // gives 0.
        Assert.Equal(short.MinValue, Module7.GetShortBit(15));
        Assert.Equal((short)0, Module7.GetShortBit(16));
        Assert.Equal(0u, Module7.TestShortBit(0xFFFF, 16));
        short s = 0;
        Module7.SetShortBit(&s, 2, 1);
        Module7.SetShortFlags(&s, 9, 1);
        Module7.ClearShortBit(&s, 0);
        // Trace: setting bit 2 gives 4, OR-ing 9 gives 13, and clearing bit 0 gives 12.
        Assert.Equal((short)12, s);
        Assert.Equal(3, Module7.ToothRoot(5));
        Assert.Equal(0, Module7.ToothRoot(-1));
        // Only truthiness is compared: 2 and 0 differ, while 2 and 3 are both non-zero.
        Assert.Equal(1, Module7.LogicalNotEqual(2, 0));
        Assert.Equal(0, Module7.LogicalNotEqual(2, 3));
        Assert.Equal(-1, Module7.fsign(-0.5d));
        Assert.Equal(0, Module7.fsign(0d));
        // Zero counts as sharing a sign with -3.
        Assert.Equal(1, Module7.fsamesign(0d, -3d));
        Assert.Equal(0, Module7.fsamesign(1d, -1d));
    }

    [Fact]
    public void ArcEndsAndLineDistances()
    {
        sPoint centre = P(1d, 1d, 4d), end;
        Module7.ArcVectorEnd(&centre, 2d, 0d, 0, Math.PI, &end);
        // The end point keeps the centre's z of 4. Direction flags 0 and 1 land on opposite sides
        // of the centre for the same sweep.
        Assert.Equal((1d, 3d, 4d), (Math.Round(end.x, 9), Math.Round(end.y, 9), end.z));
        Module7.ArcVectorEnd(&centre, 2d, 0d, 1, Math.PI, &end);
        Assert.Equal((1d, -1d), (Math.Round(end.x, 9), Math.Round(end.y, 9)));
        Module7.ArcVectorEnd(&centre, 0d, 0d, 0, 5d, &end);
        // With zero radius the end is the centre, whatever the sweep.
        Assert.Equal((1d, 1d), (end.x, end.y));

        sPoint a = P(0d, 0d), b = P(10d, 0d), beside = P(5d, 3d, 9d), past = P(13d, 4d);
        // The 2D distance ignores beside.z = 9, while the 3D distance counts it: √(3² + 9²) = √90.
        Assert.Equal(3d, Module7.DistanceToLine2D(&beside, &a, &b), 9);
        // past lies beyond b, so the distance is measured to endpoint b, √(3² + 4²) = 5, not to
        // the infinite line, which would give 4.
        Assert.Equal(5d, Module7.DistanceToLine2D(&past, &a, &b), 9);
        Assert.Equal(Math.Sqrt(90d), Module7.DistanceToLine3D(&beside, &a, &b), 9);
        Assert.Equal(5d, Module7.DistanceToLine3D(&past, &a, &b), 9);
        // A degenerate segment b..b gives the plain distance to b.
        Assert.Equal(5d, Module7.DistanceToLine2D(&past, &b, &b), 9);
    }

    [Fact]
    public void LinkedLists()
    {
        LinkedList list;
        // Dummy values prove that InitLinkedList overwrites both ends instead of relying on zeroed
        // memory.
        list.First = (StructHeader*)1;
        list.Last = (StructHeader*)1;
        Assert.True(Module7.InitLinkedList(&list) == &list);
        Assert.True(list.First == null && list.Last == null);
        Assert.True(Module7.InitLinkedList(null) == null);
        Assert.Equal(0, Module7.CountListElements(&list));
        // The arms stay uninitialised. Only their headers are written by the appends.
        JunctionArm arm1, arm2, arm3;
        Module7.AppendLListItem(&list, &arm1.Header);
        Module7.AppendLListItem(&list, &arm2.Header);
        Module7.AppendLListItem(&list, &arm3.Header);
        Assert.Equal(3, Module7.CountListElements(&list));
        Assert.Equal(0, Module7.CountListElements(null));
        Assert.True(Module7.FirstJunctionArm(&list) == &arm1);
        Assert.True(Module7.FirstJunctionArm(null) == null);
    }

    [Fact]
    public void CorridorAlignmentsRangesAndLanes()
    {
        cCorridorData data = default;
        CADObjectIdentifier id = new CADObjectIdentifier { Id = 41 };
        DwgEntityPLine source = PLine(41, 0d, 0d, 10d, 0d, 10d, 5d);
        cCorridorAlignment* added = Module7.AddAlignmentWithRange(&data, &id, &source, 3, 10d, 20d);
        Assert.True(added != null);
        Assert.Equal((10d, 20d, 3, 41L), (added->BaseLine.StartDistance, added->BaseLine.EndDistance, added->Type, added->ID.Id));
        Assert.Equal(3, Module7.CountListElements(&added->Alignment.PLine.Vertices));
        // A different First pointer shows the vertices were copied, not shared with the source.
        Assert.True(added->Alignment.PLine.Vertices.First != source.PLine.Vertices.First);
        // Type 10 and a null polyline both return null and add nothing, as the count of 1
        // confirms.
        Assert.True(Module7.AddAlignmentWithRange(&data, &id, &source, 10, 1d, 2d) == null);
        Assert.True(Module7.AddAlignmentWithRange(&data, &id, null, 3, 1d, 2d) == null);
        Assert.Equal(1, Module7.CountListElements(&data.Alignments));

        CADObjectIdentifier id2 = new CADObjectIdentifier { Id = 42 };
        DwgEntityPLine other = PLine(42, 1d, 1d, 2d, 2d);
        cBaseLine* baseLine = Module7.SetAlignmentAndRange(added, &id2, &other, 5d, 6d);
        Assert.True(baseLine == &added->BaseLine);
        // SetAlignmentAndRange replaces the id and the vertices and keeps Type. It returns the
        // embedded BaseLine.
        Assert.Equal((5d, 6d, 3, 42L), (baseLine->StartDistance, baseLine->EndDistance, added->Type, added->ID.Id));
        Assert.Equal(2, Module7.CountListElements(&added->Alignment.PLine.Vertices));
        Module7.SetAlignmentAndRange(added, &id, null, 7d, 8d);
        // With a null polyline only the range changes, and the id stays 42 even though id 41 was
        // passed.
        Assert.Equal((7d, 8d, 42L), (baseLine->StartDistance, baseLine->EndDistance, added->ID.Id));
        Module7.DestroyBaseLine(baseLine);
        Assert.Equal((0d, 0d), (baseLine->StartDistance, baseLine->EndDistance));

        DwgEntityPLine dest = PLine(1, 9d, 9d);
        // dest starts with one vertex. The copy replaces it with the source's three and takes the
        // source id.
        Assert.Equal(1, Module7.CopyPLine(&dest, &source));
        Assert.Equal((41L, 3), (dest.ID.Id, Module7.CountListElements(&dest.PLine.Vertices)));
        sPLineVertex* copied = (sPLineVertex*)dest.PLine.Vertices.First->Next->Next;
        Assert.Equal((10d, 5d), (copied->Point.x, copied->Point.y));
        // Copying onto itself still succeeds and leaves the three vertices intact.
        Assert.Equal((1, 3), (Module7.CopyPLine(&dest, &dest), Module7.CountListElements(&dest.PLine.Vertices)));
        Assert.Equal(-1, Module7.CopyPLine(&dest, null));
        Assert.Equal(-1, Module7.CopyPLine(null, &source));

        sPLine* lines = stackalloc sPLine[3];
        double* offsets = stackalloc double[] { 0d, 3.5d, 7d };
        // The offsets mark lane edges 0, 3.5 and 7, which gives two lanes between three lines.
        cFeatureLineArray lanes = new cFeatureLineArray { Count = 3u, Lines = lines, Offsets = offsets };
        sPLine* offside, nearside;
        // Lane i takes nearside lines[i - 1] and offside lines[i], so only 1..Count-1 succeed.
        Assert.True(Module7.GetPreviousLaneLines(&lanes, 1u, &offside, &nearside));
        Assert.True(nearside == &lines[0] && offside == &lines[1]);
        Assert.True(Module7.GetPreviousLaneLines(&lanes, 2u, &offside, &nearside));
        Assert.True(nearside == &lines[1] && offside == &lines[2]);
        Assert.False(Module7.GetPreviousLaneLines(&lanes, 3u, &offside, &nearside));
        Assert.False(Module7.GetPreviousLaneLines(&lanes, 0u, &offside, &nearside));
        sPoint basePoint = P(0d, 0d), point = P(0d, 4d), onLine = P(3.5d, 0d), inside = P(1d, 0d);
        // The point lies 4 from the base, between 3.5 and 7, so it is in lane 1.
        Assert.Equal(1u, Module7.LaneIndexAtPoint(&lanes, &basePoint, &point));
        // A point exactly on the 3.5 edge counts as the outer lane, 1.
        Assert.Equal(1u, Module7.LaneIndexAtPoint(&lanes, &basePoint, &onLine));
        Assert.Equal(0u, Module7.LaneIndexAtPoint(&lanes, &basePoint, &inside));

        cDalvirioPath path = default;
        // Points come from the module heap because DestroyDalvirioPath releases them.
        Module7.AppendLListItem(&path.Points, (StructHeader*)Module7.@new((ulong)sizeof(PathPoint)));
        Module7.AppendLListItem(&path.Points, (StructHeader*)Module7.@new((ulong)sizeof(PathPoint)));
        Module7.DestroyDalvirioPath(&path);
        Assert.True(path.Points.First == null && path.Points.Last == null);
    }

    [Fact]
    public void RoundaboutArmsFlagsAndHeader()
    {
        JunctionRoundabout roundabout = default;
        JunctionArm a, b, c, stray;
        Module7.AppendLListItem(&roundabout.Junction.Arms, &a.Header);
        Module7.AppendLListItem(&roundabout.Junction.Arms, &b.Header);
        Module7.AppendLListItem(&roundabout.Junction.Arms, &c.Header);
        Assert.True(Module7.NextRoundaboutArm(&a, &roundabout) == &b);
        // Both directions wrap: after the last arm comes the first, and before the first comes the
        // last.
        Assert.True(Module7.NextRoundaboutArm(&c, &roundabout) == &a);
        Assert.True(Module7.PreviousRoundaboutArm(&b, &roundabout) == &a);
        Assert.True(Module7.PreviousRoundaboutArm(&a, &roundabout) == &c);
        // An arm that is not in the list gives null rather than a neighbour.
        Assert.True(Module7.NextRoundaboutArm(&stray, &roundabout) == null);
        Assert.True(Module7.PreviousRoundaboutArm(&stray, &roundabout) == null);
        Assert.True(Module7.NextRoundaboutArm(null, &roundabout) == null);
        Assert.True(Module7.PreviousRoundaboutArm(&a, null) == null);
        // With 0 as the last argument, stepping past either end returns null instead of wrapping.
        Assert.True(Module7.GetNextArm(&roundabout.Junction, &c, 0) == null);
        Assert.True(Module7.GetPreviousArm(&roundabout.Junction, &a, 0) == null);

        JunctionSurfaceLineConfig config = new JunctionSurfaceLineConfig { Flags = 256 | 4 | 1 };
        Assert.True(Module7.IsSurfaceLineOption8Active(&config) && Module7.IsSurfaceLineOption2Active(&config));
        Assert.True(Module7.IsSurfaceLineActive(&config) && !Module7.IsSurfaceLineSuppressed(&config));
        // Adding 8 makes the line suppressed. That masks the option and active checks, while
        // IsSurfaceLineOption0Set still reports bit 1.
        config.Flags |= 8;
        Assert.False(Module7.IsSurfaceLineOption8Active(&config) || Module7.IsSurfaceLineOption2Active(&config));
        Assert.True(!Module7.IsSurfaceLineActive(&config) && Module7.IsSurfaceLineSuppressed(&config));
        Assert.True(Module7.IsSurfaceLineOption0Set(&config));

        DalvirioHeader header = new DalvirioHeader { Version = 7 };
        Assert.Equal((short)7, Module7.GetHeaderVersion(&header));
        // A null header reads as version 0.
        Assert.Equal((short)0, Module7.GetHeaderVersion(null));
    }

    [Fact]
    public void CadObjectListing()
    {
        // An in-memory database with two surfaces, a corridor and an assembly. It is published as
        // the working database and the active civil document, which the module reads.
        Database db = new Database();
        ObjectId eg = db.Add(new Surface { Name = "EG" });
        ObjectId fg = db.Add(new Surface { Name = "FG" });
        ObjectId road = db.Add(new Corridor { Name = "Road" });
        db.Add(new Assembly { Name = "Lane" });
        HostApplicationServices.WorkingDatabase = db;
        CivilApplication.ActiveDocument = new CivilDocument(db);
        Assert.Equal(1, Module7.HostSupportsCadObjectsOfType(300));
        // Type 300 is supported, while 600 returns -11.
        Assert.Equal(-11, Module7.HostSupportsCadObjectsOfType(600));

        LinkedList list = default;
        Assert.Equal(-1, Module7._impListCadObjectsOfType(null, 100, &list));
        // The second identical call still leaves two entries, so each call replaces the list
        // contents instead of appending.
        Assert.Equal(-1, Module7._impListCadObjectsOfType(null, 100, &list));
        Assert.Equal(2, Module7.CountListElements(&list));
        NamedCadObject* first = (NamedCadObject*)list.First;
        NamedCadObject* second = (NamedCadObject*)first->Header.Next;
        // Names are copied into the entry's char buffer, ids match the database ObjectIds, and
        // order follows insertion.
        Assert.Equal(("EG", (long)eg.Value), (new string(first->Name), first->ID.Id));
        Assert.Equal(("FG", (long)fg.Value), (new string(second->Name), second->ID.Id));

        Assert.Equal(1, Module7._impListCadObjectsOfType(null, 400, &list));
        Assert.Equal(1, Module7.CountListElements(&list));
        Assert.Equal(("Road", (long)road.Value), (new string(((NamedCadObject*)list.First)->Name), ((NamedCadObject*)list.First)->ID.Id));
        Assert.Equal(1, Module7._impListCadObjectsOfType(null, 500, &list));
        Assert.Equal("Lane", new string(((NamedCadObject*)list.First)->Name));
        // Type 200 returns -11, as an unsupported type does.
        Assert.Equal(-11, Module7._impListCadObjectsOfType(null, 200, &list));
    }

    [Fact]
    public void AnalyticsCommandEndsAndShutdown()
    {
        // Initialisation must come before logging, which is rejected after shutdown.
        Module7.acrxEntryPoint(AcRx.AppMsgCode.kInitAppMsg, null);
        // An id of -1 is rejected.
        Assert.Equal(-1, Module7._impLogDesktopAnalyticsCommandEnd(-1));
        Assert.Equal(1, Module7._impLogDesktopAnalyticsCommandEnd(7));
        Assert.Equal(7, Module7.AnalyticsCommandEnds[^1]);
        Assert.Equal(1, Module7._impShutdownDesktopAnalytics());
        // Shutdown succeeds only once, and a second call returns -1.
        Assert.Equal(-1, Module7._impShutdownDesktopAnalytics());
        Assert.Equal(-1, Module7._impLogDesktopAnalyticsCommandEnd(7));
    }
}
