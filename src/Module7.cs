/*
 * Provides angle, bit-flag and dispatch helpers for a road and corridor drawing program. Angles
 * are in radians, and most angle routines first pass their inputs through modAngle so that
 * comparisons work in one range around zero. Bearings are converted to and from that form, and arc
 * end points are built from a sweep in radians. The bit and flag routines change values in place
 * through pointers, and the remaining methods forward to other routines of the class after null or
 * range checks. Results are 1 for success or true, and -1 or -11 when nothing was done or the type
 * is not handled.
 */
using System;

internal unsafe partial class Module7
{
    /// <summary>
    /// Returns the constant 1 and reads no state.
    /// </summary>
    internal static int GeneralCodeSystemVersion()
    {
        return 1;
    }

    internal static double RoundAngleTo90Degrees(double AngleIn)
    {
        // Adding 0.5 and flooring rounds to the nearest step for either sign. For example, 100°
        // gives 1.11 + 0.5 = 1.61, so 1 step, which is 90°; -100° gives -0.61, so -1 step.
        int steps = (int)Math.Floor(0.5 + AngleIn * 180d / Math.PI / 90d);
        // Converts the step count back to radians, so the result is a whole multiple of π/2 up to
        // floating-point error.
        return steps * 90d * Math.PI / 180d;
    }

    internal static double RoundAngleTo45Degrees(double AngleIn)
    {
        // Uses the same half-step rounding with 45° steps. For example, 50° gives 1.11 + 0.5 =
        // 1.61, so 1 step, which is 45°.
        int steps = (int)Math.Floor(0.5 + AngleIn * 180d / Math.PI / 45d);
        return steps * 45d * Math.PI / 180d;
    }

    internal static double RoundAngleTo30Degrees(double AngleIn)
    {
        // With 30° steps, 40° gives 1.33 + 0.5 = 1.83, so 1 step, which is 30°.
        int steps = (int)Math.Floor(0.5 + AngleIn * 180d / Math.PI / 30d);
        return steps * 30d * Math.PI / 180d;
    }

    /// <summary>
    /// Converts an angle in radians to a whole circle bearing in degrees.
    /// </summary>
    internal static double R2WCB(double angle)
    {
        // The sweep to π/2 is π/2 minus the angle, wrapped into [0, 2π). So east (0) gives 90°,
        // north (π/2) gives 0°, and west (π) gives 3π/2, which modAngle turns into -π/2, or -90°;
        // the step below then makes that 270°.
        angle = modAngle(ClockWiseAngleBetween(angle, Math.PI / 2d)) * 180d / Math.PI;
        if (angle < 0d)
        {
            angle = angle + 360d;
        }
        return angle;
    }

    /// <summary>
    /// Converts a whole circle bearing in degrees to an angle in radians.
    /// </summary>
    internal static double WCB2R(double angle)
    {
        // Reverses R2WCB. For example, 90° gives -π/2 + π/2 = 0, and 270° gives -π, which modAngle
        // leaves as it is.
        angle = -(angle * Math.PI / 180d) + Math.PI / 2d;
        return modAngle(angle);
    }

    /// <summary>
    /// C# % on doubles keeps the sign of the dividend, so two corrections bring the result into
    /// [-π, π]. For example, 5π/2 gives π/2, and -3π/2 gives -3π/2 + 2π = π/2. Both π and -π are
    /// returned unchanged.
    /// </summary>
    internal static double modAngle(double angle)
    {
        angle = angle % (2d * Math.PI);
        if (angle > Math.PI)
        {
            angle = angle - 2d * Math.PI;
        }
        if (angle < -Math.PI)
        {
            angle = angle + 2d * Math.PI;
        }
        return angle;
    }

    internal static double MidAngle(double Angle1, double Angle2)
    {
        double halfPi = Math.PI / 2d;
        Angle1 = modAngle(Angle1);
        Angle2 = modAngle(Angle2);
        double mid;
        // If one angle is above π/2 and the other below -π/2, the plain average points away from
        // both. For 170° and -170° the average is 0, and adding π gives 180°.
        if (Angle1 > halfPi && Angle2 < -halfPi)
        {
            mid = modAngle((Angle1 + Angle2) / 2d + Math.PI);
        }
        else if (Angle2 > halfPi && Angle1 < -halfPi)
        {
            mid = modAngle((Angle1 + Angle2) / 2d + Math.PI);
        }
        else
        {
            mid = (Angle1 + Angle2) / 2d;
        }
        return mid;
    }

    /// <summary>
    /// Treats any nonzero value as true and returns 1 when exactly one input is true: (5, 0) gives
    /// 1 and (5, 3) gives 0.
    /// </summary>
    internal static int LogicalNotEqual(int value1, int value2)
    {
        if (value1 != 0 && value2 == 0 || value2 != 0 && value1 == 0)
        {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// NaN fails both tests and returns 0.
    /// </summary>
    internal static int fsign(double value)
    {
        if (value < 0d)
        {
            return -1;
        }
        if (value > 0d)
        {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// Zero counts as sharing a sign with anything, so (0, -3) gives 1 and (2, -3) gives 0.
    /// </summary>
    internal static int fsamesign(double a, double b)
    {
        if (a <= 0d && b <= 0d)
        {
            return 1;
        }
        if (a >= 0d && b >= 0d)
        {
            return 1;
        }
        if (a == 0d && b == 0d)
        {
            return 1;
        }
        return 0;
    }

    internal static void ArcVectorEnd(sPoint* centre_point, double radius, double start_angle, int clockwise, double length, sPoint* end_point)
    {
        double sweep;
        // A zero or negative radius gives no sweep, so the end point is computed at the start
        // angle.
        if (radius > 0d)
        {
            sweep = length / radius;
        }
        else
        {
            sweep = 0d;
        }
        // Clockwise subtracts the sweep. For example, radius 10, length 5π and start 0 give π/2,
        // so the clockwise end angle is -π/2.
        if (clockwise != 0)
        {
            VectorEnd(centre_point, radius, start_angle - sweep, end_point);
        }
        else
        {
            VectorEnd(centre_point, radius, start_angle + sweep, end_point);
        }
    }

    internal static double DistanceToLine3D(sPoint* Pt, sPoint* StartPt, sPoint* EndPt)
    {
        // The squared-distance routine takes the point last, after both line ends.
        return Math.Sqrt(DistanceToLine3DSQRD(StartPt, EndPt, 1, Pt));
    }

    internal static double DistanceToLine2D(sPoint* Pt, sPoint* StartPt, sPoint* EndPt)
    {
        return Math.Sqrt(DistanceToLine2DSQRD(StartPt, EndPt, 1, Pt));
    }

    /// <summary>
    /// Returns Angle2 minus Angle1, wrapped into [0, 2π). Shifting both normalised angles by π
    /// makes them non-negative, so a single comparison decides the wrap.
    /// </summary>
    internal static double ClockWiseAngleBetween(double Angle1, double Angle2)
    {
        if (Angle1 == Angle2)
        {
            return 0d;
        }
        Angle1 = modAngle(Angle1) + Math.PI;
        Angle2 = modAngle(Angle2) + Math.PI;
        if (Angle1 <= Angle2)
        {
            return Angle2 - Angle1;
        }
        return 2d * Math.PI - (Angle1 - Angle2);
    }

    internal static double ClockWiseMidAngle(double Angle1, double Angle2)
    {
        // Adds half the sweep to Angle1. For 135° and -135°, the sweep is 360° - (315° - 45°) =
        // 90°, so the mid angle is 180°.
        return modAngle(Angle1 + ClockWiseAngleBetween(Angle1, Angle2) / 2d);
    }

    /// <summary>
    /// Tests whether TestAngle lies on the sweep from Angle1 that ClockWiseAngleBetween measures. A
    /// raw match with either end counts as inside.
    /// </summary>
    internal static int ClockWiseAngleInside(double Angle1, double Angle2, double TestAngle)
    {
        if (Angle1 == TestAngle || Angle2 == TestAngle)
        {
            return 1;
        }
        Angle1 = modAngle(Angle1) + Math.PI;
        Angle2 = modAngle(Angle2) + Math.PI;
        TestAngle = modAngle(TestAngle) + Math.PI;
        if (Angle1 <= Angle2)
        {
            if (Angle1 < TestAngle && TestAngle < Angle2)
            {
                return 1;
            }
            return 0;
        }
        // When the sweep wraps, the test angle is outside only if it lies between the shifted
        // ends. For 150° to -150°, the shifted values are 330° and 30°: 0° shifts to 180° and is
        // outside, while 180° shifts to 360° and is inside.
        if (Angle1 > TestAngle && TestAngle > Angle2)
        {
            return 0;
        }
        return 1;
    }

    /// <summary>
    /// Counts how many right shifts empty the value, which is its bit length: 5 (101) gives 3 and 8
    /// gives 4. Zero and negative inputs give 0.
    /// </summary>
    internal static int ToothRoot(int Number)
    {
        int bits = 0;
        while (Number > 0)
        {
            bits = bits + 1;
            Number = Number >> 1;
        }
        return bits;
    }

    internal static uint GetBit(uint BitNumber)
    {
        // C# masks uint shift counts to five bits, so without this guard bit 32 would give 1.
        // Returning 0 makes TestBit report 0 and SetBit and ClearBit leave the value unchanged.
        if (BitNumber >= 32u)
        {
            return 0u;
        }
        return 1u << (int)BitNumber;
    }

    internal static uint TestBit(uint Value, uint BitNumber)
    {
        if ((Value & GetBit(BitNumber)) != 0u)
        {
            return 1u;
        }
        return 0u;
    }

    internal static uint TestShortBit(ushort Value, ushort BitNumber)
    {
        // The ushort is widened to uint, so bit numbers 16 to 31 always test as 0.
        if ((Value & GetBit(BitNumber)) != 0u)
        {
            return 1u;
        }
        return 0u;
    }

    internal static void SetBit(uint* Value, uint BitNumber, int Set)
    {
        if (Set != 0)
        {
            *Value = *Value | GetBit(BitNumber);
        }
        else
        {
            ClearBit(Value, BitNumber);
        }
    }

    internal static void ClearBit(uint* Value, uint BitNumber)
    {
        *Value = *Value & ~GetBit(BitNumber);
    }

    /// <summary>
    /// A zero Flags mask returns 1 here, while TestFlags returns 0 for it. This method needs every
    /// flag set, and TestFlags needs any one.
    /// </summary>
    internal static uint TestAllFlags(uint Value, uint Flags)
    {
        if ((Value & Flags) == Flags)
        {
            return 1u;
        }
        return 0u;
    }

    internal static uint TestFlags(uint Value, uint Flags)
    {
        if ((Value & Flags) != 0u)
        {
            return 1u;
        }
        return 0u;
    }

    internal static void SetFlags(uint* Value, uint Flags, int Set)
    {
        if (Set != 0)
        {
            *Value = *Value | Flags;
        }
        else
        {
            ClearFlags(Value, Flags);
        }
    }

    internal static void ClearFlags(uint* Value, uint Flags)
    {
        *Value = *Value & ~Flags;
    }

    internal static short GetShortBit(short ShortBitNumber)
    {
        // Out-of-range bit numbers give 0, so the set and clear routines leave the value
        // unchanged.
        if (ShortBitNumber < 0 || ShortBitNumber >= 16)
        {
            return 0;
        }
        return (short)(1 << ShortBitNumber);
    }

    internal static void SetShortBit(short* Value, short ShortBitNumber, int Set)
    {
        if (Set != 0)
        {
            *Value = (short)(*Value | GetShortBit(ShortBitNumber));
        }
        else
        {
            ClearShortBit(Value, ShortBitNumber);
        }
    }

    internal static void ClearShortBit(short* Value, short ShortBitNumber)
    {
        *Value = (short)(*Value & ~GetShortBit(ShortBitNumber));
    }

    internal static void SetShortFlags(short* Value, short ShortFlags, int Set)
    {
        if (Set != 0)
        {
            *Value = (short)(*Value | ShortFlags);
        }
        else
        {
            ClearShortFlags(Value, ShortFlags);
        }
    }

    internal static void ClearShortFlags(short* Value, short ShortFlags)
    {
        *Value = (short)(*Value & ~ShortFlags);
    }

    /// <summary>
    /// Returns the signed difference angle2 minus angle1. When the angles lie on opposite sides of
    /// the ±π seam, the negative one gets 2π added so the difference crosses the seam. For 170° and
    /// -170° the result is +20°, and reversed it is -20°. Inputs are not normalised here.
    /// </summary>
    internal static double CalcIncludedAngle(double angle1, double angle2)
    {
        if (angle1 >= Math.PI / 2d && angle2 <= -Math.PI / 2d)
        {
            angle2 = angle2 + 2d * Math.PI;
        }
        if (angle2 >= Math.PI / 2d && angle1 <= -Math.PI / 2d)
        {
            angle1 = angle1 + 2d * Math.PI;
        }
        return angle2 - angle1;
    }

    internal static double CalcIncludedAngleWithCenter(sPoint* p1, sPoint* p2, sPoint* centre)
    {
        double startAngle = CalcAngle(centre, p1);
        double endAngle = CalcAngle(centre, p2);
        return CalcIncludedAngle(startAngle, endAngle);
    }

    internal static void DestroyDalvirioPath(cDalvirioPath* path)
    {
        // Only the path's points are released; the path structure itself is not freed here.
        FreePathPoints(path);
    }

    internal static void DestroyBaseLine(cBaseLine* baseLine)
    {
        ClearBaseLineRange(baseLine);
    }

    internal static bool IsKnownType(uint type)
    {
        // Because the type is unsigned, this accepts exactly 0 to 9.
        return type < 10u;
    }

    internal static cBaseLine* SetAlignmentAndRange(cCorridorAlignment* corridorAlignment, CADObjectIdentifier* ID, DwgEntityPLine* alignment, double start_distance, double end_distance)
    {
        // A null alignment skips SetAlignment, but the range is always applied.
        if (alignment != null)
        {
            SetAlignment(corridorAlignment, ID, alignment, -1);
        }
        return SetBaseLineRange(corridorAlignment, start_distance, end_distance);
    }

    internal static cCorridorAlignment* AddAlignmentWithRange(cCorridorData* corridorData, CADObjectIdentifier* ID, DwgEntityPLine* alignment, int type, double start_distance, double end_distance)
    {
        cCorridorAlignment* added = AddAlignment(corridorData, ID, alignment, type);
        // The range is applied only when AddAlignment returns an alignment; a null result is
        // passed back unchanged.
        if (added != null)
        {
            SetBaseLineRange(added, start_distance, end_distance);
        }
        return added;
    }

    internal static int CopyPLine(DwgEntityPLine* dest, DwgEntityPLine* source)
    {
        return DeepCopyPLine(dest, source);
    }

    internal static bool GetPreviousLaneLines(cFeatureLineArray* featureLines, uint lane_index, sPLine** offside_line, sPLine** nearside_line)
    {
        // Index 0 has no previous lane. Returning false here also stops 0 - 1 from wrapping to
        // uint.MaxValue, and the output pointers are left untouched.
        if (lane_index > 0u)
        {
            return GetLaneLines(featureLines, lane_index - 1u, offside_line, nearside_line);
        }
        return false;
    }

    internal static uint LaneIndexAtPoint(cFeatureLineArray* featureLines, sPoint* base_point, sPoint* point)
    {
        // Looks up the lane by the plan distance from base_point to point.
        return LaneIndexAtDistance(featureLines, Distance2D(base_point, point));
    }

    internal static bool JoinsPLines()
    {
        return false;
    }

    internal static int ValidateCorridorData(cCorridorData* corridorData)
    {
        return -1;
    }

    internal static void EmptyCallback()
    {
    }

    internal static LinkedList* InitLinkedList(LinkedList* list)
    {
        // A null list is returned without initialisation, which lets callers chain the call.
        if (list != null)
        {
            InitalizeLList(list);
        }
        return list;
    }

    internal static int ListOfSurfaces(DrawingSettings* drawingSettings, LinkedList* surfaceList)
    {
        // The list is emptied first so that it holds only the new results; -1 is returned whatever
        // the listing finds.
        DropNamedCadObjectLList(surfaceList);
        ListOfSurfacesCivil3D(drawingSettings, surfaceList, false);
        return -1;
    }

    /// <summary>
    /// Returns 1 only when an open session handle is greater than zero; zero or negative handles
    /// return -1.
    /// </summary>
    internal static int _impShutdownDesktopAnalytics()
    {
        // DesktopAnalyticsSession is set to -1 after shutdown, so a second call returns -1
        // without calling EndDesktopAnalytics again.
        if (DesktopAnalyticsSession > 0)
        {
            EndDesktopAnalytics(DesktopAnalyticsSession);
            DesktopAnalyticsSession = -1;
            return 1;
        }
        return -1;
    }

    internal static int _impLogDesktopAnalyticsCommandEnd(int handler)
    {
        // A handler of -1 is rejected before the session is checked. Logging also needs a positive
        // session that IsDesktopAnalyticsRunning reports as running.
        if (handler == -1)
        {
            return -1;
        }
        if (DesktopAnalyticsSession > 0 && IsDesktopAnalyticsRunning())
        {
            LogDesktopAnalyticsCommandEnd(handler);
            return 1;
        }
        return -1;
    }

    internal static int CountListElements(LinkedList* list)
    {
        if (list != null)
        {
            // A null list counts as 0 elements.
            return CountLListElements(list);
        }
        return 0;
    }

    internal static short GetHeaderVersion(DalvirioHeader* header)
    {
        if (header != null)
        {
            // The version is the header's first two bytes, read as a short.
            return *(short*)header;
        }
        return 0;
    }

    internal static bool IsSurfaceLineOption8Active(JunctionSurfaceLineConfig* config)
    {
        // The config's first int is read as a flag word in which value 8 marks the line
        // suppressed. For example, 260 (256 + 4) makes this and the option-2 check true, while 264
        // (256 + 8) makes this false.
        int flags = *(int*)config;
        return (flags & 256) != 0 && (flags & 8) == 0;
    }

    internal static bool IsSurfaceLineActive(JunctionSurfaceLineConfig* config)
    {
        return (*(int*)config & 8) == 0;
    }

    internal static bool IsSurfaceLineSuppressed(JunctionSurfaceLineConfig* config)
    {
        return (*(int*)config & 8) != 0;
    }

    internal static bool IsSurfaceLineOption2Active(JunctionSurfaceLineConfig* config)
    {
        int flags = *(int*)config;
        return (flags & 4) != 0 && (flags & 8) == 0;
    }

    internal static bool IsSurfaceLineOption0Set(JunctionSurfaceLineConfig* config)
    {
        // Unlike the other option checks, this ignores the suppression bit.
        return (*(int*)config & 1) != 0;
    }

    internal static JunctionArm* FirstJunctionArm(LinkedList* list)
    {
        if (list != null)
        {
            // The list's first pointer-sized field is read as the first arm.
            return *(JunctionArm**)list;
        }
        return null;
    }

    internal static JunctionArm* PreviousRoundaboutArm(JunctionArm* arm, JunctionRoundabout* roundabout)
    {
        JunctionArm* previous = null;
        // A null arm or roundabout returns null without calling GetPreviousArm; the roundabout is
        // passed on as a Junction pointer.
        if (roundabout != null && arm != null)
        {
            previous = GetPreviousArm((Junction*)roundabout, arm, 1027);
        }
        return previous;
    }

    internal static JunctionArm* NextRoundaboutArm(JunctionArm* arm, JunctionRoundabout* roundabout)
    {
        JunctionArm* next = null;
        // Guards the call in the same way as PreviousRoundaboutArm, but uses GetNextArm.
        if (roundabout != null && arm != null)
        {
            next = GetNextArm((Junction*)roundabout, arm, 2051);
        }
        return next;
    }

    internal static int HostSupportsCadObjectsOfType(int CadObjectType)
    {
        // Types 100, 200, 300, 400 and 500 return 1; any other type returns -11.
        switch (CadObjectType)
        {
            case 100:
            case 200:
            case 300:
            case 400:
            case 500:
                return 1;
            default:
                return -11;
        }
    }

    internal static int _impListCadObjectsOfType(DrawingSettings* Dwg, int CadObjectType, LinkedList* List)
    {
        // Only types 100, 400 and 500 are dispatched. Any other type, including 200 and 300,
        // returns -11 without touching List.
        switch (CadObjectType)
        {
            case 100:
                return ListOfSurfaces(Dwg, List);
            case 400:
                return ListOfCorridors(Dwg, List);
            case 500:
                return ListOfAssemblies(Dwg, List);
            default:
                return -11;
        }
    }

    internal static int _impNameCadObjectOfType(DrawingSettings* Dwg, int CadObjectType, CADObjectIdentifier* ObjectID, char* Name)
    {
        // Returns -11 for every input and never writes Name.
        return -11;
    }
}
