/*
 * Plain value layouts that the plug-in passes by pointer. Every linked-list item has a
 * StructHeader as its first field, so a StructHeader* from a list can be cast to the item type, as
 * Program does with PathHeader and PathPoint. Lists keep both ends, and items link forward only
 * through Next.
 */
using System.Runtime.InteropServices;

internal struct sPoint
{
    internal double x, y, z;
}

/// <summary>
/// A 4×4 matrix, row-major (m[row * 4 + col]); points are columns, so p' = M·p.
/// </summary>
internal unsafe struct sMatrix
{
    internal fixed double m[16];
}

/// <summary>
/// The first field of every linked-list item.
/// </summary>
internal unsafe struct StructHeader
{
    internal StructHeader* Next;
}

internal unsafe struct LinkedList
{
    internal StructHeader* First;
    /// <summary>
    /// The newest item; DragFrontAxle and DriveStep read the last path point from here. An empty
    /// list has First null.
    /// </summary>
    internal StructHeader* Last;
}

internal struct CADObjectIdentifier
{
    internal long Id;
}

internal unsafe struct NamedCadObject
{
    internal StructHeader Header;
    internal CADObjectIdentifier ID;
    internal fixed char Name[256];
}

internal struct sPLineVertex
{
    internal StructHeader Header;
    internal sPoint Point;
    /// <summary>
    /// Belongs to the segment from this vertex to the next: 0 means straight, and the sign gives
    /// the turn direction.
    /// </summary>
    internal double Bulge;
}

internal struct sPLine
{
    internal LinkedList Vertices;
    internal int Closed;
}

internal struct DwgEntityPLine
{
    internal CADObjectIdentifier ID;
    internal sPLine PLine;
}

internal unsafe struct cSpline
{
    internal int Count;
    /// <summary>
    /// Count points, which DistanceToSpline reads as a polyline.
    /// </summary>
    internal sPoint* Points;
}

internal struct cBaseLine
{
    internal double StartDistance;
    internal double EndDistance;
}

internal struct cCorridorAlignment
{
    internal StructHeader Header;
    internal CADObjectIdentifier ID;
    internal DwgEntityPLine Alignment;
    internal int Type;
    internal cBaseLine BaseLine;
}

internal struct cCorridorData
{
    internal LinkedList Alignments;
}

internal struct cDalvirioPath
{
    internal LinkedList Points;
}

/// <summary>
/// Lane boundary lines, nearest the base line first, each with its offset from the base line.
/// </summary>
internal unsafe struct cFeatureLineArray
{
    internal uint Count;
    /// <summary>
    /// Lines and Offsets are parallel arrays of Count entries.
    /// </summary>
    internal sPLine* Lines;
    internal double* Offsets;
}

internal struct Junction
{
    internal LinkedList Arms;
}

internal struct JunctionRoundabout
{
    internal Junction Junction;
}

internal struct JunctionArm
{
    internal StructHeader Header;
}

internal struct JunctionSurfaceLineConfig
{
    internal int Flags;
}

internal struct DalvirioHeader
{
    internal short Version;
}

internal struct CVTCriticalSection
{
    internal _RTL_CRITICAL_SECTION Section;
}

internal unsafe struct cFilePath
{
    internal fixed char Path[260];
}

internal struct CSavXml
{
    /// <summary>
    /// Fixed at 80 bytes, so CopyItem and ExchangeItems copy that whole block.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 80)]
    internal struct XmlItem
    {
        internal std.wstring Name;
        internal std.wstring Value;
    }
}

internal unsafe struct WaypointAttribute
{
    internal fixed char Key[32];
    /// <summary>
    /// 32 and 256 are the limits SetWaypointAttribute cuts to.
    /// </summary>
    internal fixed char Value[256];
}

/// <summary>
/// A vehicle.
/// </summary>
internal struct ObjectMapEntry
{
    internal CADObjectIdentifier ID;
    /// <summary>
    /// The distance from the rear axle to the front. DriveStep uses it as wheelbase / tan(steer)
    /// for the turn radius, and DragFrontAxle uses it to set the rear axle back. Program's default
    /// is 6.
    /// </summary>
    internal double Wheelbase;
}

/// <summary>
/// The rear-axle centre and the heading in radians.
/// </summary>
internal struct PathPoint
{
    internal StructHeader Header;
    internal sPoint Point;
    internal double Angle;
}

internal unsafe struct PathHeader
{
    internal StructHeader Header;
    internal ObjectMapEntry* Vehicle;
    /// <summary>
    /// The sub-command that started the path; ContinueScript uses 1104.
    /// </summary>
    internal int CommandID;
    internal LinkedList Points;
}

internal unsafe struct DrawingSettings
{
    internal LinkedList Paths;
    /// <summary>
    /// Null when no script is open. ContinueScript closes it and sets it back to null.
    /// </summary>
    internal _iobuf* ScriptFile;
}

internal struct AnimationCamera
{
    internal sPoint Location;
    internal sPoint Target;
}

internal struct AnimationPath
{
}

internal struct Path3DAnimateFuncData
{
}

internal unsafe struct Cad3dObjectData
{
    internal AcDbBlockTableRecord* Space;
    /// <summary>
    /// Incremented by AppendNewEntity.
    /// </summary>
    internal int Count;
}

internal struct CEdReactor
{
}

internal struct CSurfaceEdgeReactor
{
}

internal struct vspaFeatureLineSelectJig
{
}

internal struct CC3d181_ARXApp
{
}

internal struct CTidyUp
{
}
