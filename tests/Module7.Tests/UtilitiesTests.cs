/*
 * Checks Module7's utility layer through a static import. The areas covered are checked integer
 * arithmetic, wide-string helpers, file and settings access, a critical section, unit scaling, RGB
 * colours, plane geometry, polyline bulge maths, 4x4 matrices, host array and table wrappers,
 * camera views, 3D text and allocation plumbing. Strings go in as unmanaged UTF-16 buffers made by
 * W and come back through S. Some facts set host statics before asserting: console output, the
 * working database and CurrentView.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Autodesk.AutoCAD.DatabaseServices;
using Xunit;
using static Module7;

public unsafe class UtilitiesTests
{
	/// <summary>
	/// Status code that the checked arithmetic helpers return when a result would not fit.
	/// </summary>
	private const int Overflow = unchecked((int)0x80070216);

	private static sPoint P(double x, double y, double z = 0) => new sPoint { x = x, y = y, z = z };

	private static char* W(string s) => (char*)Marshal.StringToHGlobalUni(s);

	private static string S(char* p) => new string(p);

	/// <summary>
	/// Rounding to 9 places absorbs floating noise, and adding 0 turns a rounded -0 into +0.
	/// </summary>
	private static (double, double, double) R(sPoint p) => (Math.Round(p.x, 9) + 0d, Math.Round(p.y, 9) + 0d, Math.Round(p.z, 9) + 0d);

	/// <summary>
	/// Starts from identity, lets make fill the matrix, then applies it to (x, y, 0). It reads the
	/// matrix as row-major, with translation in a[3], a[7] and a[11].
	/// </summary>
	private static (double, double, double) Turn(Action<IntPtr> make, double x, double y)
	{
		sMatrix m = default;
		double* a = m.m;
		a[0] = a[5] = a[10] = a[15] = 1;
		make((IntPtr)a);
		return R(P(a[0] * x + a[1] * y + a[3], a[4] * x + a[5] * y + a[7], a[8] * x + a[9] * y + a[11]));
	}

	/// <summary>
	/// The StreamReader is pinned behind a GCHandle stored in Reader, which is the form GetNextLine
	/// reads from.
	/// </summary>
	private static _iobuf Open(string path) => new _iobuf { Reader = GCHandle.ToIntPtr(GCHandle.Alloc(new StreamReader(path))) };

	[Fact]
	public void CheckedArithmetic()
	{
		ulong u = 7;
		// Tuple elements evaluate left to right, so each read of u shows what the preceding call
		// left behind.
		Assert.Equal((0, 5ul, Overflow, 5ul), (ULongAdd(&u, 2, 3), u, ULongAdd(&u, ulong.MaxValue, 1), u));
		Assert.Equal((0, 0ul, Overflow, 0ul), (ULongMultiply(&u, 0, 9), u, ULongMultiply(&u, ulong.MaxValue, 2), u));
		int i = 1;
		uint ui = 1;
		// An overflowing add leaves the target as it was (5, 1, 1). Successful adds overwrite it.
		Assert.Equal((Overflow, 1, 0, -3, 0, -5), (IntAdd(&i, int.MaxValue, 1), i, IntAdd(&i, 2, -5), i, IntAdd(&i, -10, 5), i));
		Assert.Equal((Overflow, 1u, 0, 3u), (UIntAdd(&ui, uint.MaxValue, 1), ui, UIntAdd(&ui, 1, 2), ui));
		byte* s = stackalloc byte[] { 1, 2, 3 }, d = stackalloc byte[3];
		// AlignUp rounds 13 up to 16 and leaves 16 alone. A zero-length move with null pointers
		// succeeds.
		Assert.Equal((16, 16, 0, 3, 0), (AlignUp(13, 8), AlignUp(16, 8), MemMoveSafe(d, 3, s, 3), (int)d[2], MemMoveSafe(null, 0, null, 0)));
		// A null destination with a non-zero count, and a destination smaller than the source,
		// give distinct non-zero codes. The last code is also left in *_errno().
		Assert.Equal((22, 34, 34), (MemMoveSafe(null, 3, s, 3), MemMoveSafe(d, 2, s, 3), *_errno()));
	}

	[Fact]
	public void Text()
	{
		char* buf = stackalloc char[64], r = W("a.b.c"), p = W("c:/d\\f.x");
		Assert.Equal("abcd", S(CatStrings(W("ab"), W("cd"), buf)));
		// With true, JoinTCHARS appends to the text already in buf ("abcd" + "e"). With false it
		// starts over. Null pieces are skipped.
		Assert.Equal("abcde", S(JoinTCHARS(buf, true, W("e"), null, null, null, null, null)));
		Assert.Equal("xy", S(JoinTCHARS(buf, false, W("x"), null, null, null, null, W("y"))));
		ReplaceChar(r, W("."), W("_"));
		// Every '.' is replaced. wcspbrk finds the '/' at index 2, before the backslash.
		Assert.True(S(r) == "a_b_c" && wcspbrk(p, W("\\/")) == p + 2 && wcsrchr(p, '.') == p + 6 && wcsrchr(p, 'z') == null);
		char* a = FormatDoubleUnits(2.5, W(" m"), 1, 3, 1, null), b = FormatDoubleUnits(2, W("m"), 1, 3, 1, null);
		// The arguments 3, 2, 0 zero-pad to three integer digits with two decimals. A trailing 1
		// trims zeros, and the point too for 2. a and b hold different text, so those two
		// null-buffer calls do not share storage.
		Assert.Equal(("003.14m", "2.5 m", "2m", "-2.500"), (S(FormatDoubleUnits(3.14159, W("m"), 3, 2, 0, buf)), S(a), S(b), S(FormatDoubleUnits(-2.5, W(""), 1, 3, 0, null))));
	}

	[Fact]
	public void Files()
	{
		string dir = Directory.CreateTempSubdirectory().FullName, file = Path.Combine(dir, "a"), none = file + "b";
		// The content mixes CRLF and LF, and one comment line starts after spaces and a tab, so
		// the skipping rule is exercised.
		File.WriteAllText(file, "; note\r\nfirst\n \t;skip\nlast");
		Assert.Equal((1, 0, 1, 1, 0, 0), (FileExists(W(file)), DirExists(W(file)), FileExists(W(dir)), DirExists(W(dir)), FileExists(W(none)), DirExists(W(none))));
		_iobuf f = Open(file), g = Open(file);
		char* line = stackalloc char[260];
		// With skipping on, both ';' lines are dropped, including the one after whitespace.
		Assert.Equal((1, "first\n"), (GetNextLine(&f, line, 1), S(line)));
		// The final line has no newline and comes back bare. The next call returns -1 at end of
		// file.
		Assert.Equal((1, "last", -1), (GetNextLine(&f, line, 1), S(line), GetNextLine(&f, line, 1)));
		// With skipping off, the comment is returned and its CRLF becomes "\n".
		Assert.Equal((1, "; note\n"), (GetNextLine(&g, line, 0), S(line)));
		cFilePath path;
		Assert.True(ConstructFilePath(&path, W(file)) == &path && S(path.Path) == file);
		uint n = GetTempFileName(W(dir), W("vtxyz"), 0, line);
		// Only the first three prefix characters are kept, followed by the hex unique number and
		// ".TMP", and the file is created. A missing directory gives 0.
		Assert.True(File.Exists(S(line)) && S(line) == Path.Combine(dir, "vtx" + n.ToString("X") + ".TMP") && GetTempFileName(W(none), W("v"), 0, line) == 0);
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		// The message is written to the console as "caption: text".
		Assert.Equal((1, "T: Hi"), (MessageBox(null, W("Hi"), W("T"), 0), output.ToString().Trim()));
	}

	[Fact]
	public void SettingsFiles()
	{
		string ini = Path.GetTempFileName();
		// [Main2] must not match "main", while "[ Main ]" must, after trimming and ignoring case.
		File.WriteAllText(ini, "[Main2]\n[ Main ]\nN = 42x\nName = Bob\n\n[Other]\nN=7\n");
		char* buf = stackalloc char[64], file = W(ini);
		Assert.Equal(1, VTWritePrivateProfileString(W("main"), W("Key"), W("Hi"), file));
		// The value is stored as four hex digits per UTF-16 unit, so "Hi" needs 8 characters. The
		// key is inserted after Name, before the blank line.
		Assert.Equal((8u, "00480069", "Key=00480069"), (GetPrivateProfileString(W("MAIN"), W("key"), W("d"), buf, 64, file), S(buf), File.ReadAllLines(ini)[4]));
		// "42x" yields its leading 42. A missing key or section returns the default.
		Assert.Equal((42, 7, -1, 5u), (VTGetPrivateProfileInt(W("main"), W("n"), -1, file), VTGetPrivateProfileInt(W("Other"), W("N"), -1, file), VTGetPrivateProfileInt(W("Main"), W("X"), -1, file), GetPrivateProfileInt(W("No"), W("N"), 5, file)));
		VTWritePrivateProfileString(W("New"), W("k"), W("v"), file);
		// Writing to an absent section creates it. A path in a missing directory returns 0.
		Assert.Equal((4u, "0076", 0), (GetPrivateProfileString(W("new"), W("K"), null, buf, 64, file), S(buf), VTWritePrivateProfileString(W("a"), W("k"), W("v"), W(ini + "x/a.ini"))));
	}

	[Fact]
	public void CriticalSection()
	{
		// 40 bytes from the module heap hold the section.
		CVTCriticalSection* cs = (CVTCriticalSection*)@new(40);
		Assert.True(ConstructCriticalSection(cs) == cs);
		int counter = 0;
		ThreadStart work = () => { for (int i = 0; i < 200000; i++) { LockCriticalSection(cs); counter++; UnlockCriticalSection(cs); } };
		Thread t1 = new Thread(work), t2 = new Thread(work);
		t1.Start();
		t2.Start();
		t1.Join();
		t2.Join();
		DestroyCriticalSection(cs);
		// 400000 shows that no increment from either thread was lost, and destroying resets Lock
		// to zero.
		Assert.Equal((400000, IntPtr.Zero), (counter, cs->Section.Lock));
	}

	[Fact]
	public void Units()
	{
		// DBValue truncates 2.9 to 2, and a zero factor gives 0. Stored angles are in thousandths
		// of a degree: 90000 is π/2, and 12.3456° becomes 12345.
		Assert.Equal((2.5, 0, 2, Math.PI / 2, 90d, 180000, 12345), (StdValue(5, 0.5), DBValue(3, 0), DBValue(2.9, 1), StdAngle(90000), StdAngleDeg(90000), DBAngle(Math.PI), DBAngleDeg(12.3456)));
		// Rounding is away from zero at halves. The long conversions round their quotients:
		// 0.12345 to 0.12, 0.2469 to 0.25, and 12.345 to 12.3.
		Assert.Equal((1.13, -3d, 0.12, 0.25, 12.3), (RoundDouble(1.125, 2), RoundDouble(-2.5, 0), DBLongToDouble(12345, 1e5), DBLongToDouble(12345, 5e4), DBAngToDouble(12345, 1e3)));
		// A negative exponent gives the reciprocal, 2^-1 = 0.5.
		Assert.Equal((125, -125, 1024d, 0.5), (DoubleToDBLong(1.25, 100), DoubleToDBLong(-1.25, 100), PowInt(2, 10), PowInt(2, -1)));
		HostApplicationServices.WorkingDatabase = new Database { Insunits = UnitsValue.Millimeters };
		// The factor follows Insunits on the working database: millimetres give 1000 and metres
		// give 1.
		Assert.Equal(1000, UnitsFactor(), 9);
		HostApplicationServices.WorkingDatabase.Insunits = UnitsValue.Meters;
		Assert.Equal(1, UnitsFactor(), 9);
	}

	[Fact]
	public void Colours()
	{
		int rgb = GetRGBfromRedGreenBlue(1, 2, 3), c = 0xFF;
		// Red is packed in the low byte. Index 1 gives 255, and an unknown index gives white.
		Assert.Equal((0x030201, 1, 2, 3, 255, 0xFFFFFF), (rgb, GetRedfromRGB(rgb), GetGreenfromRGB(rgb), GetBluefromRGB(rgb), GetRGBColour(1), GetRGBColour(99)));
		// Dimming by 50 halves each channel and truncates, so 255 becomes 127.
		Assert.Equal(GetRGBfromRedGreenBlue(127, 50, 5), DimRGBColour(GetRGBfromRedGreenBlue(255, 100, 10), 50));
		int[] wheel = new int[7];
		for (int i = 0; i < 7; i++)
			wheel[i] = c = NextRGBColourFromColourWheel(c);
		// The step after 0xFFFFFF is 127, not 0xFF.
		Assert.Equal(new[] { 0xFF00, 0xFFFF, 0xFF0000, 0xFF00FF, 0xFFFF00, 0xFFFFFF, 127 }, wheel);
	}

	[Fact]
	public void Geometry()
	{
		sPoint a = P(0, 0), b = P(2, 2), c = P(0, 2), d = P(2, 0), e = P(3, 0), f = P(4, 1), g = P(3, 4), h = P(-3, 4), x;
		// Both points are 5 away, but the one with negative x is signed -5. The gradient change is
		// 1 - 2: the gradient from a to b minus that from b to g.
		Assert.Equal((5d, -5d, 1, 0, -1d), (Distance2DAlongBearing(&a, 0, &g), Distance2DAlongBearing(&a, 0, &h), FastLinesIntersect(&a, &b, &c, &d), FastLinesIntersect(&a, &b, &e, &f), sPointGradientChange(&a, &b, &g)));
		// (2,0,0) × (0,2,0) = (0,0,4), normalised to (0,0,1).
		sPointNormalizedCrossProduct(&x, &d, &c);
		Assert.Equal((0d, 0d, 1d), R(x));
		sPoint* pts = stackalloc sPoint[] { a, P(10, 0), P(10, 10) };
		cSpline spline = new cSpline { Count = 3, Points = pts };
		// (4,1) lies within 1.5 of the first span, and its nearest point is (4,0). (3,4) is 4
		// away.
		Assert.Equal((true, (4d, 0d, 0d), false), (SplinePointIsNear(&spline, &f, &x, 1.5), R(x), SplinePointIsNear(&spline, &g, &x, 1.5)));
		Assert.Equal((true, true, false), (LessThanOrEqualTolCheck(1, 2), LessThanOrEqualTolCheck(2 + 1e-9, 2), LessThanOrEqualTolCheck(2.1, 2)));
		int flags = 5;
		SetFlagBit(&flags, 2, true);
		SetFlagBit(&flags, 1, false);
		// The second argument is a mask: 5|2 = 7, then clearing 1 gives 6.
		Assert.Equal(6, flags);
	}

	[Fact]
	public void PolylineBulges()
	{
		double minor, major, length, bulge = 0, toStart, toEnd;
		sPoint s = P(0, 0), e = P(6, 0), e2 = P(2, 0), bottom = P(1, -1), top = P(1, 1), p = P(0.5, -Math.Sqrt(0.75));
		// A chord of 6 with radius 5 has sagitta 1, so bulge 1/3, and the major arc gives 9/3 = 3.
		// Radius 2 is shorter than the half chord 3, so it fails.
		Assert.Equal((Math.PI, true, 1d / 3, 3d, false), (ArcAngleFromBulge(1), BulgeFrom2PointsAndRadius(&minor, &major, &s, &e, 5), minor, major, BulgeFrom2PointsAndRadius(&minor, &major, &s, &e, 2)));
		PolylineSegmentLength(&s, &e, &bulge, &length);
		bulge = -1;
		PolylineSegmentLength(&s, &e2, &bulge, &toEnd);
		// With bulge -1, the 2-unit chord becomes a half circle of radius 1, length π.
		Assert.Equal((6d, Math.PI), (length, toEnd));
		sPLineVertex* v = stackalloc sPLineVertex[] { new sPLineVertex { Point = s, Bulge = 1 }, new sPLineVertex { Point = e2 } };
		v[0].Header.Next = &v[1].Header;
		// p starts at 60° along the arc below the chord. Each pass mirrors p and flips the bulge,
		// so both arc sides must give π/3 and 2π/3.
		for (int i = 0; i < 2; i++, p.y = -p.y, v[0].Bulge = -1)
		{
			Assert.True(DistancesPointOnPolylineSegmentToEnds(&p, v, &toStart, &toEnd));
			Assert.Equal((1d, 2d), (Math.Round(toStart * 3 / Math.PI, 9), Math.Round(toEnd * 3 / Math.PI, 9)));
		}
		v[0].Bulge = 0;
		DistancesPointOnPolylineSegmentToEnds(&e, v, &toStart, &toEnd);
		// The point beyond the straight segment still gets distances along its line, 6 and 4. The
		// last vertex has no successor, so it fails.
		Assert.Equal((6d, 4d, false), (toStart, toEnd, DistancesPointOnPolylineSegmentToEnds(&p, &v[1], &toStart, &toEnd)));
		// Tangent angles: 0 at the lowest point of the bulge 1 arc, π/2 at its end, and 0 at the
		// top of the bulge -1 arc.
		Assert.Equal((0d, 2d, 0d), R(P(BulgeArcPointTangentAngle(&s, &e2, 1, &bottom), BulgeArcPointTangentAngle(&s, &e2, 1, &e2) * 4 / Math.PI, BulgeArcPointTangentAngle(&s, &e2, -1, &top))));
	}

	[Fact]
	public void Matrices()
	{
		// A 90° MatrixRotateDeg takes (1,0) to (0,1).
		Assert.Equal((0d, 1d, 0d), Turn(m => MatrixRotateDeg((sMatrix*)m, 90, 0, 0, 2), 1, 0));
		// The positive angles here turn clockwise about (1,1): (2,1) goes to (1,0), and (1,2) goes
		// to (2,1).
		Assert.Equal((1d, 0d, 0d), Turn(m => MatrixXYRotateAboutRad((sMatrix*)m, Math.PI / 2, 1, 1, 0), 2, 1));
		Assert.Equal((2d, 1d, 0d), Turn(m => MatrixXYRotateAboutDeg((sMatrix*)m, 90, 1, 1, 0), 1, 2));
		Assert.Equal((0d, 0d, 1d), Turn(m => MatrixCompoundXYZRotationsDeg((sMatrix*)m, 90, 0, 90), 1, 0));
	}

	[Fact]
	public void HostArraysAndTables()
	{
		WideStringArray ws;
		PlotPropertyArray pp;
		Assert.True(ConstructWideStringArray(&ws) == &ws && ws.Grow == 8 && ConstructPlotPropertyArray(&pp) == &pp && pp.Grow == 8);
		ws = new WideStringArray { Data = @new(48), Logical = 2 };
		pp.Data = @new(64);
		// Elements are 24 bytes apart.
		Assert.True(WideStringArrayAt(&ws, 1) == (byte*)ws.Data + 24);
		ClearWideStringArray(&ws);
		ClearPlotPropertyArray(&pp);
		Assert.True(ws.Data == null && pp.Data == null);
		AcDMMXMLAttribute* items = (AcDMMXMLAttribute*)@new(64);
		items[1].Name = W("n");
		items[1].Value = W("v");
		XmlAttributeArray a = new XmlAttributeArray { Data = items, Physical = 4, Logical = 2 }, b = default;
		// Self-assignment keeps the same block. Assigning into b copies the strings into new
		// pointers.
		Assert.True(AssignAttributeArray(&a, &a) == &a && a.Data == items && AssignAttributeArray(&b, &a) == &b && b.Data != items && ((AcDMMXMLAttribute*)b.Data)[1].Name != items[1].Name);
		// Deleting nulls both strings, and the copy in b keeps "v".
		Assert.True(DeleteXmlAttribute(&items[1], 0) == &items[1] && items[1].Name == null && items[1].Value == null && S(((AcDMMXMLAttribute*)b.Data)[1].Value) == "v");
		AcDMMEPlotProperty* pr = (AcDMMEPlotProperty*)@new(64);
		ATL.lf lf = new ATL.lf { Data = W("hello") };
		ReleaseBuffer(&lf);
		// ReleaseBuffer sets Length from the null-terminated data.
		Assert.True(DeletePlotProperty(pr, 1) == pr && lf.Length == 5);
		AcDbSymbolTableRecord* rs = stackalloc AcDbSymbolTableRecord[2];
		CopyString("Side", rs[1].Name, 64);
		AcDbViewportTable table = new AcDbViewportTable { Records = rs, Count = 2 };
		AcDbViewportTableRecord* record = null;
		// Name lookup ignores case. A missing name gives eKeyNotFound even with a null output
		// pointer.
		Assert.Equal((Acad.ErrorStatus.eOk, Acad.ErrorStatus.eKeyNotFound), (GetViewportTableRecord(&table, W("SIDE"), &record, 0, false), GetViewportTableRecord(&table, W("Top"), null, 0, false)));
		ViewportTablePointer held = new ViewportTablePointer { Table = &table };
		ViewportTableHolder hd = new ViewportTableHolder { Table = &table };
		Assert.True(record == &rs[1] && GetViewportTable(&held) == &table);
		ReleaseViewportTablePointer(&held);
		ReleaseViewportTableHolder(&hd);
		AcDbObjectId x = new AcDbObjectId { Stub = (AcDbStub*)5 }, y = x, z = default;
		// Both releases null their table pointers. Ids compare by stub.
		Assert.True(held.Table == null && hd.Table == null && ObjectIdEquals(&x, &y) && !ObjectIdEquals(&x, &z));
	}

	[Fact]
	public void CameraViews()
	{
		AnimationCamera cam = new AnimationCamera { Location = P(3, 4, 12) };
		Assert.Equal(1, SetCameraViewFixedLocationTargetIsVisibilty(&cam, 2));
		// The target is the origin and the height is the distance |(3,4,12)| = 13. The width is
		// that height times the factor 2.
		Assert.Equal((P(0, 0), P(3, 4, 12), 13d, 26d), (CurrentView.Target, CurrentView.ViewDirection, CurrentView.Height, CurrentView.Width));
		cam.Target = P(3, 0, 12);
		// Height 4 is the location-to-target distance, and the width is 4 × 0.5. A null camera
		// returns 0.
		Assert.Equal((1, 0, 0, cam.Target, 4d, 2d), (SetCameraViewFixedLocationTargetIsCadObject(&cam, 0.5), SetCameraViewFixedLocationTargetIsVisibilty(null, 1), SetCameraViewFixedLocationTargetIsCadObject(null, 1), CurrentView.Target, CurrentView.Height, CurrentView.Width));
		PathPoint ppt = new PathPoint { Point = P(10, 4, 12) };
		Assert.Equal(1, SetCameraViewVisibilityLocation(null, &ppt, 1.5, &cam));
		// The target becomes the path point. The view direction is location minus target, (-7,0),
		// with width 7 × 1.5.
		Assert.Equal((ppt.Point, P(-7, 0), 7d, 10.5), (cam.Target, CurrentView.ViewDirection, CurrentView.Height, CurrentView.Width));
	}

	[Fact]
	public void Text3D()
	{
		AcDbBlockTableRecord space = default;
		Cad3dObjectData data = new Cad3dObjectData { Space = &space };
		sPoint at = P(1, 2, 3), normal = P(0, 0, 1);
		Assert.Equal(1, Add3DText(&data, 0xFF00, W("Hi"), &at, &normal, 2.5, 0.8, 0.3));
		AcDbText* t = (AcDbText*)space.Entities[0];
		// The text is appended to the space, and both counts rise to 1.
		Assert.Equal((1, 1, "Hi", 0xFF00, 2.5, 0.8, 0.3, at, normal), (space.Count, data.Count, S(t->Text), t->Entity.Colour, t->Height, t->WidthFactor, t->Rotation, t->Position, t->Normal));
	}

	[Fact]
	public void Plumbing()
	{
		sbyte* s = AllocateStringChars((std.my*)null, 16), c = AllocateChars((std.nl*)null, 8);
		// Each allocation ends in a 0 at its last index.
		Assert.True(s != null && s[15] == 0 && c != null && c[7] == 0);
		DeallocateChars((std.nl*)null, s, 16);
		DeallocateChars((std.nl*)null, c, 8);
		DebugMessaging = false;
		EnableDebugMessaging();
		ATL.nv first;
		ATL.pr last;
		// Each trace-category initialiser returns its argument.
		Assert.True(DebugMessaging && InitTraceCategory1(&first, W("a")) == &first && InitTraceCategory23(&last, W("z")) == &last);
	}
}
