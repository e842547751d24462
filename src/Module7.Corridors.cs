/*
 * Provides point geometry in the plane and in 3D, an intrusive singly linked list of heap items,
 * corridor alignment records, lane and junction-arm lookups, and lists of Civil 3D objects. Each
 * list item is allocated with @new, linked through its Header by AppendLListItem, and released
 * with delete in FreeLListItems. The casts from StructHeader* back to item types rely on Header
 * being at the start of each item. AddAlignment fills a new record through SetAlignment, which
 * uses DeepCopyPLine so that each alignment owns its own vertices. The surface, corridor and
 * assembly lists are filled by AppendNamedCadObjects inside one read transaction.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;

internal unsafe partial class Module7
{
    /// <summary>
    /// The analytics session handle, above 0 while a session is open.
    /// </summary>
    internal static int DesktopAnalyticsSession;

    internal static void VectorEnd(sPoint* start, double length, double angle, sPoint* end)
    {
        // The angle is in radians, counter-clockwise from the x axis, and z is carried over.
        // Example: start (1,2), length 2, angle π/2 gives (1,4).
        end->x = start->x + length * Math.Cos(angle);
        end->y = start->y + length * Math.Sin(angle);
        end->z = start->z;
    }

    internal static double CalcAngle(sPoint* from, sPoint* to)
    {
        // Atan2 returns a value in (-π, π], and identical points give 0.
        return Math.Atan2(to->y - from->y, to->x - from->x);
    }

    internal static double Distance2D(sPoint* a, sPoint* b)
    {
        double dx = b->x - a->x;
        double dy = b->y - a->y;
        return Math.Sqrt(dx * dx + dy * dy);
    }

    internal static double DistanceToLine2DSQRD(sPoint* start, sPoint* end, int segment, sPoint* pt)
    {
        sPoint start2D = *start;
        sPoint end2D = *end;
        sPoint pt2D = *pt;
        // Only the local copies are flattened, so the caller's points keep their z.
        start2D.z = end2D.z = pt2D.z = 0d;
        return DistanceToLine3DSQRD(&start2D, &end2D, segment, &pt2D);
    }

    internal static double DistanceToLine3DSQRD(sPoint* start, sPoint* end, int segment, sPoint* pt)
    {
        sPoint nearest;
        // The nearest point is thrown away and only the squared distance is kept.
        return NearestPointOnLine(start, end, segment, pt, &nearest);
    }

    /// <summary>
    /// Writes the point of the line through start and end nearest pt, and returns the squared
    /// distance to it. With segment nonzero the point lies on the segment, and a zero-length line
    /// gives start.
    /// </summary>
    internal static double NearestPointOnLine(sPoint* start, sPoint* end, int segment, sPoint* pt, sPoint* nearest)
    {
        double dx = end->x - start->x;
        double dy = end->y - start->y;
        double dz = end->z - start->z;
        double lengthSquared = dx * dx + dy * dy + dz * dz;
        // With a zero-length line t stays 0, so the start point is used.
        double t = 0d;
        if (lengthSquared > 0d)
        {
            // t is the projection of pt onto the line, in units of its length. Example: start
            // (0,0,0), end (10,0,0), pt (12,3,0) give t = 120/100 = 1.2. Clamped, the nearest
            // point is (10,0,0) at squared distance 13; unclamped, it is (12,0,0) at 9.
            t = ((pt->x - start->x) * dx + (pt->y - start->y) * dy + (pt->z - start->z) * dz) / lengthSquared;
            if (segment != 0)
            {
                t = Math.Clamp(t, 0d, 1d);
            }
        }
        nearest->x = start->x + t * dx;
        nearest->y = start->y + t * dy;
        nearest->z = start->z + t * dz;
        double ex = nearest->x - pt->x;
        double ey = nearest->y - pt->y;
        double ez = nearest->z - pt->z;
        return ex * ex + ey * ey + ez * ez;
    }

    internal static void InitalizeLList(LinkedList* list)
    {
        // Only the ends are cleared and linked items are not freed; FreeLListItems does both.
        list->First = null;
        list->Last = null;
    }

    internal static int CountLListElements(LinkedList* list)
    {
        int count = 0;
        // Walks the whole chain, so the cost grows with the list length.
        for (StructHeader* item = list->First; item != null; item = item->Next)
        {
            count++;
        }
        return count;
    }

    internal static void AppendLListItem(LinkedList* list, StructHeader* item)
    {
        // The item's old Next is overwritten, so an item must not already be linked into a list.
        item->Next = null;
        if (list->Last != null)
        {
            list->Last->Next = item;
        }
        else
        {
            list->First = item;
        }
        list->Last = item;
    }

    /// <summary>
    /// Frees every item of the list, then empties it.
    /// </summary>
    internal static void FreeLListItems(LinkedList* list)
    {
        StructHeader* item = list->First;
        while (item != null)
        {
            // Next is read before the delete, because the item's memory is gone afterwards.
            StructHeader* next = item->Next;
            delete(item);
            item = next;
        }
        // Resets First and Last so the list no longer points at freed items.
        InitalizeLList(list);
    }

    internal static void DropNamedCadObjectLList(LinkedList* list)
    {
        FreeLListItems(list);
    }

    internal static cCorridorAlignment* AddAlignment(cCorridorData* corridorData, CADObjectIdentifier* ID, DwgEntityPLine* alignment, int type)
    {
        // For an unknown type or a null polyline, nothing is allocated and null is returned.
        if (!IsKnownType((uint)type) || alignment == null)
        {
            return null;
        }
        cCorridorAlignment* added = (cCorridorAlignment*)@new((ulong)sizeof(cCorridorAlignment));
        SetAlignment(added, ID, alignment, type);
        AppendLListItem(&corridorData->Alignments, &added->Header);
        return added;
    }

    /// <summary>
    /// Replaces the alignment's id and its copy of the polyline. A type of -1 keeps the type.
    /// </summary>
    internal static void SetAlignment(cCorridorAlignment* corridorAlignment, CADObjectIdentifier* ID, DwgEntityPLine* alignment, int type)
    {
        // A null ID keeps the id already stored.
        if (ID != null)
        {
            corridorAlignment->ID = *ID;
        }
        // The result is ignored; a null polyline makes DeepCopyPLine return -1 and leaves the copy
        // as it was.
        DeepCopyPLine(&corridorAlignment->Alignment, alignment);
        if (type != -1)
        {
            corridorAlignment->Type = type;
        }
    }

    internal static cBaseLine* SetBaseLineRange(cCorridorAlignment* corridorAlignment, double start_distance, double end_distance)
    {
        // The distances are stored as given, with no check that start is below end.
        corridorAlignment->BaseLine.StartDistance = start_distance;
        corridorAlignment->BaseLine.EndDistance = end_distance;
        return &corridorAlignment->BaseLine;
    }

    internal static void ClearBaseLineRange(cBaseLine* baseLine)
    {
        baseLine->StartDistance = 0d;
        baseLine->EndDistance = 0d;
    }

    internal static void FreePathPoints(cDalvirioPath* path)
    {
        FreeLListItems(&path->Points);
    }

    /// <summary>
    /// Deep copy: dest's old vertices are freed and it gets a copy of each of source's. A copy onto itself changes nothing.
    /// </summary>
    internal static int DeepCopyPLine(DwgEntityPLine* dest, DwgEntityPLine* source)
    {
        if (dest == null || source == null)
        {
            return -1;
        }
        // Returning here keeps the free below from deleting the vertices that are about to be
        // read.
        if (dest == source)
        {
            return 1;
        }
        FreeLListItems(&dest->PLine.Vertices);
        dest->ID = source->ID;
        dest->PLine.Closed = source->PLine.Closed;
        // Each vertex is copied whole, header included; AppendLListItem then resets its Next.
        for (StructHeader* item = source->PLine.Vertices.First; item != null; item = item->Next)
        {
            sPLineVertex* copy = (sPLineVertex*)@new((ulong)sizeof(sPLineVertex));
            *copy = *(sPLineVertex*)item;
            AppendLListItem(&dest->PLine.Vertices, &copy->Header);
        }
        return 1;
    }

    /// <summary>
    /// Lane i lies between line i (nearside) and line i + 1 (offside).
    /// </summary>
    internal static bool GetLaneLines(cFeatureLineArray* featureLines, uint lane_index, sPLine** offside_line, sPLine** nearside_line)
    {
        // Widening to ulong keeps lane_index + 1 from wrapping. Example: with 4 lines, lanes 0 to
        // 2 succeed and lane 3 fails, since 4 >= 4.
        if ((ulong)lane_index + 1ul >= featureLines->Count)
        {
            return false;
        }
        *nearside_line = &featureLines->Lines[lane_index];
        *offside_line = &featureLines->Lines[lane_index + 1u];
        return true;
    }

    /// <summary>
    /// The number of lines after the first whose offset is at or below the distance.
    /// </summary>
    internal static uint LaneIndexAtDistance(cFeatureLineArray* featureLines, double distance)
    {
        uint lane = 0u;
        // Offsets[0] is never looked at. Example: offsets {0, 3.5, 7, 10.5} with distance 5 give
        // 1, and with distance 7 give 2.
        for (uint i = 1u; i < featureLines->Count; i++)
        {
            if (featureLines->Offsets[i] <= distance)
            {
                lane++;
            }
        }
        return lane;
    }

    /// <summary>
    /// The arm before the given one; with bit 0 of flags set the first arm wraps round to the
    /// last. Null when the arm is not in the junction.
    /// </summary>
    internal static JunctionArm* GetPreviousArm(Junction* junction, JunctionArm* arm, int flags)
    {
        StructHeader* previous = null;
        for (StructHeader* item = junction->Arms.First; item != null; item = item->Next)
        {
            // Arms are matched by address, not by contents.
            if (item == &arm->Header)
            {
                // Only the first arm wraps. In a one-arm junction, wrapping returns the arm
                // itself.
                if (previous == null && (flags & 1) != 0)
                {
                    previous = junction->Arms.Last;
                }
                return (JunctionArm*)previous;
            }
            previous = item;
        }
        // An arm that is not found gives null even with the wrap bit set.
        return null;
    }

    internal static JunctionArm* GetNextArm(Junction* junction, JunctionArm* arm, int flags)
    {
        for (StructHeader* item = junction->Arms.First; item != null; item = item->Next)
        {
            if (item == &arm->Header)
            {
                StructHeader* next = item->Next;
                // Only the last arm wraps to the first, and a one-arm junction again returns the
                // arm itself.
                if (next == null && (flags & 1) != 0)
                {
                    next = junction->Arms.First;
                }
                return (JunctionArm*)next;
            }
        }
        return null;
    }

    internal static int ListOfSurfacesCivil3D(DrawingSettings* drawingSettings, LinkedList* surfaceList, bool emptyFirst)
    {
        if (emptyFirst)
        {
            // With emptyFirst false, new entries are added after the existing ones, and the return
            // counts only those added.
            DropNamedCadObjectLList(surfaceList);
        }
        // Without an active document, the collection is null and 0 is returned.
        return AppendNamedCadObjects(surfaceList, CivilApplication.ActiveDocument?.GetSurfaceIds());
    }

    internal static int ListOfCorridors(DrawingSettings* drawingSettings, LinkedList* corridorList)
    {
        DropNamedCadObjectLList(corridorList);
        AppendNamedCadObjects(corridorList, CivilApplication.ActiveDocument?.CorridorCollection);
        // Returns 1 whatever the count, including when there is no active document.
        return 1;
    }

    internal static int ListOfAssemblies(DrawingSettings* drawingSettings, LinkedList* assemblyList)
    {
        DropNamedCadObjectLList(assemblyList);
        AppendNamedCadObjects(assemblyList, CivilApplication.ActiveDocument?.AssemblyCollection);
        return 1;
    }

    /// <summary>
    /// Appends a NamedCadObject with the id and name of each object, and returns how many.
    /// </summary>
    private static int AppendNamedCadObjects(LinkedList* list, ObjectIdCollection ids)
    {
        int count = 0;
        // A null collection returns 0 before any transaction is started.
        if (ids == null)
        {
            return count;
        }
        using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
        {
            foreach (ObjectId id in ids)
            {
                // Each id is read as an Entity, and a null name becomes an empty string.
                string name = ((Entity)tr.GetObject(id, OpenMode.ForRead)).Name ?? "";
                NamedCadObject* item = (NamedCadObject*)@new((ulong)sizeof(NamedCadObject));
                item->ID.Id = (long)id.Value;
                // 256 is passed as the limit for the name field.
                CopyString(name, item->Name, 256);
                AppendLListItem(list, &item->Header);
                count++;
            }
            // If an exception is thrown, the transaction is disposed without a commit, and the
            // items already appended stay in the list.
            tr.Commit();
        }
        return count;
    }
}
