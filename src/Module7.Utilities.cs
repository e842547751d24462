/*
 * Low-level support routines for the module, gathered in one partial class. The allocator and
 * string shims mostly hand back their argument or forward to Allocate and Deallocate. The checked
 * integer helpers report overflow through an HRESULT and leave the output untouched when they do.
 * The array accessors find an element by reading the buffer pointer stored at the start of the
 * array object and stepping by a fixed element size. The rest converts between integer database
 * values and doubles through a scale factor, with angles held as thousandths of a degree, wraps
 * Win32 calls (file attributes, critical sections, INI files, message boxes) and does small
 * geometry, matrix and packed-RGB sums where red sits in the low byte.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using System.Runtime.InteropServices;
static unsafe partial class Module7
{
	// HRESULT returned by the safe integer helpers on overflow.
	private const int IntSafeArithmeticOverflow = unchecked((int)0x80070216);
	/// <summary>
	/// errno codes that MemMoveSafe stores: this one for a null pointer, the next for a destination
	/// smaller than the source.
	/// </summary>
	private const int ErrorInvalidArgument = 22;
	private const int ErrorOutOfRange = 34;

	internal static std.nm* AssignAllocatorNm(std.nm* self, std.nm* other)
	{
		return self;
	}

	/// <summary>
	/// The element size is 1, so _Count is a byte count, and the allocator argument is not
	/// consulted.
	/// </summary>
	internal static void DeallocateChars(std.nl* allocator, sbyte* _Ptr, ulong _Count)
	{
		Deallocate(_Ptr, _Count, 1ul);
	}

	internal static std.nl* AssignAllocatorNl(std.nl* self, std.nl* other)
	{
		return self;
	}

	internal static ulong StringMaxSize(std.my* self, std._Nil nil)
	{
		return ulong.MaxValue;
	}

	/// <summary>
	/// The element size is 1, so _Count is a byte count; the final true is passed through to
	/// Allocate unchanged.
	/// </summary>
	internal static sbyte* AllocateStringChars(std.my* self, ulong _Count)
	{
		return (sbyte*)Allocate(_Count, 1ul, true);
	}

	internal static ulong AllocatorMaxSizeStatic(std.nl* _Al)
	{
		return ulong.MaxValue;
	}

	internal static sbyte* AllocateChars(std.nl* allocator, ulong _Count)
	{
		return (sbyte*)Allocate(_Count, 1ul, true);
	}

	internal static ulong AllocatorMaxSize(std.nl* allocator)
	{
		return ulong.MaxValue;
	}

	/// <summary>
	/// The check tests the headroom MaxValue - tLeft instead of the sum, which would already have
	/// wrapped. Example: tLeft = MaxValue - 1 and tRight = 2 give a headroom of 1 &lt; 2, so the
	/// overflow HRESULT is returned and *ptResult keeps its old value.
	/// </summary>
	internal static int ULongAdd(ulong* ptResult, ulong tLeft, ulong tRight)
	{
		if (ulong.MaxValue - tLeft < tRight)
			return IntSafeArithmeticOverflow;
		*ptResult = tLeft + tRight;
		return 0;
	}

	/// <summary>
	/// Each overload ignores the name and returns the category it was given, so callers can chain
	/// on the returned pointer.
	/// </summary>
	internal static ATL.nv* InitTraceCategory1(ATL.nv* category, char* pszCategoryName) { return category; }
	internal static ATL.nx* InitTraceCategory2(ATL.nx* category, char* pszCategoryName) { return category; }
	internal static ATL.nz* InitTraceCategory3(ATL.nz* category, char* pszCategoryName) { return category; }
	internal static ATL.ob* InitTraceCategory4(ATL.ob* category, char* pszCategoryName) { return category; }
	internal static ATL.od* InitTraceCategory5(ATL.od* category, char* pszCategoryName) { return category; }
	internal static ATL.of* InitTraceCategory6(ATL.of* category, char* pszCategoryName) { return category; }
	internal static ATL.oh* InitTraceCategory7(ATL.oh* category, char* pszCategoryName) { return category; }
	internal static ATL.oj* InitTraceCategory8(ATL.oj* category, char* pszCategoryName) { return category; }
	internal static ATL.ol* InitTraceCategory9(ATL.ol* category, char* pszCategoryName) { return category; }
	internal static ATL.oo* InitTraceCategory10(ATL.oo* category, char* pszCategoryName) { return category; }
	internal static ATL.oq* InitTraceCategory11(ATL.oq* category, char* pszCategoryName) { return category; }
	internal static ATL.ot* InitTraceCategory12(ATL.ot* category, char* pszCategoryName) { return category; }
	internal static ATL.ov* InitTraceCategory13(ATL.ov* category, char* pszCategoryName) { return category; }
	internal static ATL.ox* InitTraceCategory14(ATL.ox* category, char* pszCategoryName) { return category; }
	internal static ATL.oz* InitTraceCategory15(ATL.oz* category, char* pszCategoryName) { return category; }
	internal static ATL.pc* InitTraceCategory16(ATL.pc* category, char* pszCategoryName) { return category; }
	internal static ATL.pe* InitTraceCategory17(ATL.pe* category, char* pszCategoryName) { return category; }
	internal static ATL.pg* InitTraceCategory18(ATL.pg* category, char* pszCategoryName) { return category; }
	internal static ATL.pi* InitTraceCategory19(ATL.pi* category, char* pszCategoryName) { return category; }
	internal static ATL.pk* InitTraceCategory20(ATL.pk* category, char* pszCategoryName) { return category; }
	internal static ATL.pm* InitTraceCategory21(ATL.pm* category, char* pszCategoryName) { return category; }
	internal static ATL.po* InitTraceCategory22(ATL.po* category, char* pszCategoryName) { return category; }
	internal static ATL.pr* InitTraceCategory23(ATL.pr* category, char* pszCategoryName) { return category; }

	internal static int ULongMultiply(ulong* ptResult, ulong tLeft, ulong tRight)
	{
		// A zero left operand is handled first because the overflow test below divides by tLeft.
		if (tLeft == 0ul)
		{
			*ptResult = 0ul;
			return 0;
		}
		// Example: tLeft = 2 and tRight = 2^63 give MaxValue / 2 = 2^63 - 1 < 2^63, so overflow is
		// reported and nothing is written.
		if (ulong.MaxValue / tLeft < tRight)
			return IntSafeArithmeticOverflow;
		*ptResult = tLeft * tRight;
		return 0;
	}

	internal static int IntAdd(int* ptResult, int tLeft, int tRight)
	{
		// Overflow is tested only for a positive left operand, by comparing the headroom with
		// tRight. Example: 2147483000 + 1000 has a headroom of 647 < 1000, so the overflow HRESULT
		// is returned.
		if (tLeft > 0 && int.MaxValue - tLeft < tRight)
			return IntSafeArithmeticOverflow;
		*ptResult = tLeft + tRight;
		return 0;
	}

	internal static void ReleaseBuffer(ATL.lf* buffer)
	{
		UpdateBufferLength(buffer);
	}

	/// <summary>
	/// Rounds n up to the next multiple of nAlign, which must be a power of two for the mask to
	/// work. Example: n = 13 and nAlign = 8 give 20 &amp; ~7 = 16, and an already aligned 16 stays
	/// 16.
	/// </summary>
	internal static int AlignUp(int n, uint nAlign)
	{
		return (n + (int)nAlign - 1) & ~((int)nAlign - 1);
	}

	/// <summary>
	/// Uses the same headroom test as ULongAdd, on 32-bit values.
	/// </summary>
	internal static int UIntAdd(uint* ptResult, uint tLeft, uint tRight)
	{
		if (uint.MaxValue - tLeft < tRight)
			return IntSafeArithmeticOverflow;
		*ptResult = tLeft + tRight;
		return 0;
	}

	internal static void ClearWideStringArray(WideStringArray* array)
	{
		ClearArray(array, 0);
	}

	internal static AcDMMWideString* WideStringArrayAt(WideStringArray* array, int index)
	{
		// The first 8 bytes of the array object hold its element buffer pointer, and elements lie
		// 24 bytes apart, so index 2 is at buffer + 48. There is no bounds check, so index must be
		// below the array's count.
		return (AcDMMWideString*)(*(long*)array + index * 24L);
	}

	internal static WideStringArray* ConstructWideStringArray(WideStringArray* array)
	{
		// InitArray with 0 sets up an empty array; ClearWideStringArray empties it again through
		// ClearArray.
		InitArray(array, 0);
		return array;
	}

	internal static void ClearAttributeArray(XmlAttributeArray* array)
	{
		ClearArray(array, 0);
	}

	internal static XmlAttributeArray* AssignAttributeArray(XmlAttributeArray* array, XmlAttributeArray* source)
	{
		// Self-assignment is skipped so that CopyArray never reads from the array it is
		// overwriting.
		if (array != source)
			CopyArray(array, source);
		return array;
	}

	internal static void ClearPlotPropertyArray(PlotPropertyArray* array)
	{
		ClearArray(array, 0);
	}

	internal static AcDMMEPlotProperty* PlotPropertyArrayAt(PlotPropertyArray* array, int index)
	{
		// Uses the same layout as WideStringArrayAt with 64-byte elements, which matches the block
		// size that DeletePlotProperty frees.
		return (AcDMMEPlotProperty*)(*(long*)array + index * 64L);
	}

	internal static PlotPropertyArray* ConstructPlotPropertyArray(PlotPropertyArray* array)
	{
		InitArray(array, 0);
		return array;
	}

	internal static std.my* ForwardString(std.my* _Arg)
	{
		return _Arg;
	}

	internal static std.my* ConstructStringWithAllocator(std.my* self, std.nl* _Right)
	{
		return self;
	}

	internal static sbyte** ForwardCharPointer(sbyte** _Val)
	{
		return _Val;
	}

	internal static void DestroyStringCharPointer(std.my* self, sbyte** _Ptr)
	{
	}

	internal static sbyte* UnfancyChars(sbyte* _Ptr)
	{
		return _Ptr;
	}

	internal static void ConstructStringCharPointer(std.my* self, sbyte** _Ptr, sbyte** value)
	{
		// Stores the pointer value into an existing slot; a null slot address is ignored instead
		// of dereferenced.
		if (_Ptr != null)
			*_Ptr = *value;
	}

	internal static std.mw._Bxty* ConstructStringBuffer(std.mw._Bxty* buffer)
	{
		return buffer;
	}

	internal static std.my* AddressOfString(std.my* _Arg)
	{
		return _Arg;
	}

	internal static std.nl* AddressOfAllocator(std.nl* _Arg)
	{
		return _Arg;
	}

	internal static void DestroyCharPointerStatic(std.nl* _Al, sbyte** _Ptr)
	{
	}

	internal static sbyte** AddressOfCharPointer(sbyte** _Arg)
	{
		return _Arg;
	}

	internal static void ConstructCharPointerStatic(std.nl* _Al, sbyte** _Ptr, sbyte** value)
	{
		// Does the same null-guarded store as ConstructStringCharPointer.
		if (_Ptr != null)
			*_Ptr = *value;
	}

	internal static void* DeleteXmlAttribute(AcDMMXMLAttribute* attribute, uint flags)
	{
		FreeXmlAttributeStrings(attribute);
		// Bit 0 of flags decides whether the object's own 32-byte block is freed after its
		// strings. With the bit clear only the strings are released, so the object can sit in
		// caller-owned storage. The same address is returned in both cases.
		if ((flags & 1u) != 0u)
			delete(attribute, 32ul);
		return attribute;
	}

	internal static void* DeletePlotProperty(AcDMMEPlotProperty* property, uint flags)
	{
		FreePlotPropertyStrings(property);
		// Follows the same pattern as DeleteXmlAttribute, with a 64-byte block.
		if ((flags & 1u) != 0u)
			delete(property, 64ul);
		return property;
	}

	internal static std.my* MoveConstructString(std.my* self, std.my* _Right)
	{
		return self;
	}

	internal static AcDMMWideString* AddressOfWideString(AcDMMWideString* _Arg)
	{
		return _Arg;
	}

	internal static int* MaxIntReference(int* _Left, int* _Right)
	{
		// Ties return _Left. A pointer comes back rather than a value, so the caller can write
		// through it into whichever variable won.
		return *_Left >= *_Right ? _Left : _Right;
	}

	internal static AcDMMEPlotProperty* AddressOfPlotProperty(AcDMMEPlotProperty* _Arg)
	{
		return _Arg;
	}

	internal static void DestroyCharPointer(std.nl* allocator, sbyte** _Ptr)
	{
	}

	internal static void ConstructCharPointer(std.nl* allocator, sbyte** _Ptr, sbyte** value)
	{
		if (_Ptr != null)
			*_Ptr = *value;
	}

	internal static void CopyPlotProperties([MarshalAs(UnmanagedType.U1)] bool bSameBuffer, AcDMMEPlotProperty* pDest, ulong nBufLen, AcDMMEPlotProperty* pSource, ulong nCount)
	{
	}

	internal static void CopyXmlAttributes([MarshalAs(UnmanagedType.U1)] bool bSameBuffer, AcDMMXMLAttribute* pDest, ulong nBufLen, AcDMMXMLAttribute* pSource, ulong nCount)
	{
	}

	internal static AcDMMXMLAttribute* AddressOfXmlAttribute(AcDMMXMLAttribute* _Arg)
	{
		return _Arg;
	}

	internal static void CopyWideStrings([MarshalAs(UnmanagedType.U1)] bool bSameBuffer, AcDMMWideString* pDest, ulong nBufLen, AcDMMWideString* pSource, ulong nCount)
	{
	}

	internal static void EnableDebugMessaging()
	{
		DebugMessaging = true;
	}

	internal static int FileExists(char* FileName)
	{
		// GetFileAttributesW returns uint.MaxValue (INVALID_FILE_ATTRIBUTES) when the path cannot
		// be queried, so any other value means a file or a directory exists there.
		return GetFileAttributesW(FileName) != uint.MaxValue ? 1 : 0;
	}

	internal static int DirExists(char* FileName)
	{
		uint attributes = GetFileAttributesW(FileName);
		// 0x10 is FILE_ATTRIBUTE_DIRECTORY. The failure value is ruled out first because all of
		// its bits are set, including that one.
		if (attributes != uint.MaxValue && (attributes & 16u) != 0u)
			return 1;
		return 0;
	}

	/// <summary>
	/// Line must hold at least 250 wide chars. fgetws stops after 249 characters or a newline, so a
	/// longer line arrives over several calls. With IgnoreComments nonzero, lines that
	/// IsCommentLine flags are skipped. The result is 1 with a line in Line, or -1 at end of file
	/// or on a read error.
	/// </summary>
	internal static int GetNextLine(_iobuf* TextFile, char* Line, int IgnoreComments)
	{
		int result = 1;
		while (true)
		{
			if (fgetws(Line, 250, TextFile) == null)
			{
				result = -1;
				break;
			}
			if (IgnoreComments == 0 || IsCommentLine(Line) == 0)
				break;
		}
		return result;
	}

	internal static cFilePath* ConstructFilePath(cFilePath* path, char* filepath)
	{
		SetFilePath(path, filepath);
		return path;
	}

	internal static CVTCriticalSection* ConstructCriticalSection(CVTCriticalSection* section)
	{
		// Construct the section before any Lock or Unlock, and destroy it only after its last use.
		// Win32 lets the owning thread enter again, which then needs one Leave per Enter.
		InitializeCriticalSection((_RTL_CRITICAL_SECTION*)section);
		return section;
	}

	internal static void DestroyCriticalSection(CVTCriticalSection* section)
	{
		DeleteCriticalSection((_RTL_CRITICAL_SECTION*)section);
	}

	internal static void LockCriticalSection(CVTCriticalSection* section)
	{
		EnterCriticalSection((_RTL_CRITICAL_SECTION*)section);
	}

	internal static void UnlockCriticalSection(CVTCriticalSection* section)
	{
		LeaveCriticalSection((_RTL_CRITICAL_SECTION*)section);
	}

	internal static double StdValue(int Value, double Factor)
	{
		return Value * Factor;
	}

	/// <summary>
	/// This is the inverse of StdValue and truncates toward zero, so DBValue(2.99, 1) is 2. A zero
	/// Factor gives 0 rather than a division.
	/// </summary>
	internal static int DBValue(double Value, double Factor)
	{
		if (Factor != 0d)
			return (int)(Value / Factor);
		return 0;
	}

	internal static double StdAngleDeg(int Value)
	{
		// Stored angles are thousandths of a degree, so 45000 becomes 45.0 here and π/4 radians in
		// StdAngle.
		return Value * 0.001;
	}

	internal static double StdAngle(int Value)
	{
		return Value * 0.001 * System.Math.PI / 180d;
	}

	internal static int DBAngleDeg(double Value)
	{
		// The cast truncates, so 12.3456 degrees becomes 12345.
		return (int)(Value * 1000d);
	}

	internal static int DBAngle(double Value)
	{
		// Converts radians to thousandths of a degree, truncated toward zero like DBAngleDeg.
		return (int)(Value * 180d / System.Math.PI * 1000d);
	}

	internal static double RoundDouble(double Value, int Decimals)
	{
		double scale = System.Math.Pow(10d, Decimals);
		Value = scale * Value;
		// Rounds half away from zero: 1.25 at 1 decimal scales to 12.5, and Floor(13.0) gives 1.3,
		// while -2.5 at 0 decimals becomes Ceiling(-3.0) = -3. Negative Decimals round to tens and
		// beyond: 1234 at -1 gives 1230.
		double rounded = Value >= 0d ? System.Math.Floor(Value + 0.5) : System.Math.Ceiling(Value - 0.5);
		return rounded / scale;
	}

	internal static double DBLongToDouble(int Value, double Factor)
	{
		// The decimal count is log10(Factor / 1000), truncated and then raised by one when a
		// fraction remained. Example: Value 12345 with Factor 10000 gives log 1, so one decimal,
		// and 1.2345 becomes 1.2. Factor 5000 gives a log of about 0.699, truncated to 0 and
		// raised to 1.
		double exponent = System.Math.Log10(Factor / 1000d);
		int decimals = (int)exponent;
		if (exponent - decimals != 0d)
			decimals = decimals + 1;
		return RoundDouble(Value / Factor, decimals);
	}

	internal static double DBAngToDouble(int Value, double Factor)
	{
		// Applies the same decimal rule as DBLongToDouble but measured from Factor / 100, so a
		// Factor of 1000 yields one decimal.
		double exponent = System.Math.Log10(Factor / 100d);
		int decimals = (int)exponent;
		if (exponent - decimals != 0d)
			decimals = decimals + 1;
		return RoundDouble(Value / Factor, decimals);
	}

	internal static int DoubleToDBLong(double Value, double Factor)
	{
		// Rounds half away from zero by adding or subtracting 0.5 before the truncating cast: 1.25
		// with Factor 10 gives 13, and -1.25 gives -13. Zero takes the second branch and still
		// yields 0.
		if (Value > 0d)
			return (int)(Value * Factor + 0.5);
		return (int)(Value * Factor - 0.5);
	}

	internal static char* FormatDoubleUnits(double Value, char* Uuits, int leadingdigits, int dp, int RemoveTailingZeros, char* Buffer)
	{
		// With no Buffer, a string from NextFreeFormatString is used. The buffer is cleared before
		// FormatDouble writes the number, and the units text is appended straight after, so the
		// buffer must hold both.
		if (Buffer == null)
			Buffer = NextFreeFormatString();
		*Buffer = '\0';
		FormatDouble(Value, leadingdigits, dp, RemoveTailingZeros, Buffer);
		lstrcatW(Buffer, Uuits);
		return Buffer;
	}

	internal static double PowInt(double _Left, int _Right)
	{
		return System.Math.Pow(_Left, _Right);
	}

	internal static void NoOperation()
	{
	}

	internal static double Distance2DAlongBearing(sPoint* BasePoint, double Angle, sPoint* TestPoint)
	{
		// Returns a signed distance. The side is tested against the bearing turned by 90 degrees,
		// so points with a positive side value come back negative and all others positive. The
		// magnitude is always the plain 2D distance.
		if (SideOfBearing(BasePoint, Angle + System.Math.PI / 2d, TestPoint) > 0)
			return -Distance2D(BasePoint, TestPoint);
		return Distance2D(BasePoint, TestPoint);
	}

	internal static void MatrixFinish(sMatrix* Matrix)
	{
	}

	internal static void MatrixRotateDeg(sMatrix* Matrix, double angle, double x, double y, double z)
	{
		MatrixRotateRad(Matrix, angle * System.Math.PI / 180d, x, y, z);
	}

	internal static void MatrixXYRotateAboutRad(sMatrix* Matrix, double Angle, double x, double y, double z)
	{
		// The rotation is about the axis (0, 0, -1). Wrapping it between a translation by (x, y,
		// z) and one by the negated offset moves the pivot off the origin, so these three calls
		// must stay in this order.
		MatrixTranslate(Matrix, x, y, z);
		MatrixRotateRad(Matrix, Angle, 0d, 0d, -1d);
		MatrixTranslate(Matrix, -x, -y, -z);
	}

	internal static void MatrixXYRotateAboutDeg(sMatrix* Matrix, double Angle, double x, double y, double z)
	{
		MatrixTranslate(Matrix, x, y, z);
		MatrixRotateRad(Matrix, Angle * System.Math.PI / 180d, 0d, 0d, -1d);
		MatrixTranslate(Matrix, -x, -y, -z);
	}

	internal static void MatrixCompoundXYZRotationsDeg(sMatrix* compound, double angleAboutXAxis, double angleAboutYAxis, double angleAboutZAxis)
	{
		const double degreesToRadians = System.Math.PI / 180d;
		MatrixCompoundXYZRotations(compound, angleAboutXAxis * degreesToRadians, angleAboutYAxis * degreesToRadians, angleAboutZAxis * degreesToRadians);
	}

	internal static int FastLinesIntersect(sPoint* a, sPoint* b, sPoint* c, sPoint* d)
	{
		// Segments ab and cd cross when c and d lie on different sides of ab and a and b lie on
		// different sides of cd. As soon as either pair gets equal side codes, the result is 0;
		// collinear points whose codes match count the same way.
		if (SideOfLine(a, b, c) == SideOfLine(a, b, d))
			return 0;
		if (SideOfLine(c, d, a) == SideOfLine(c, d, b))
			return 0;
		return 1;
	}

	internal static int GetRedfromRGB(int RGB)
	{
		// Packed colours keep red in bits 0-7, green in bits 8-15 and blue in bits 16-23.
		return RGB & 255;
	}

	internal static int GetGreenfromRGB(int RGB)
	{
		return (RGB >> 8) & 255;
	}

	internal static int GetBluefromRGB(int RGB)
	{
		return (RGB >> 16) & 255;
	}

	internal static int GetRGBfromRedGreenBlue(int Red, int Green, int Blue)
	{
		// Each channel is masked to 8 bits before packing. Example: Red 1, Green 2 and Blue 3 give
		// (3 * 256 + 2) * 256 + 1 = 197121.
		return ((Blue & 255) * 256 + (Green & 255)) * 256 + (Red & 255);
	}

	internal static int GetRGBColour(int Colour)
	{
		switch (Colour)
		{
			case 1: return 255;
			case 2: return 65535;
			case 3: return 65280;
			case 4: return 16776960;
			case 5: return 16711680;
			case 6: return 16711935;
			case 7: return 16777215;
			case 8: return 3355443;
			case 9: return 8421504;
			case 10: return 3342540;
			case 11: return 52428;
			case 12: return 52224;
			case 13: return 13421568;
			case 14: return 13369344;
			case 15: return 13369548;
			case 16: return 2031743;
			case 17: return 32639;
			case 18: return 32512;
			case 19: return 8355584;
			case 20: return 8323072;
			case 21: return 8323199;
			case 22: return 76;
			case 23: return 19532;
			case 24: return 19456;
			case 25: return 5000192;
			case 26: return 4980736;
			case 27: return 4980812;
			case 31: return 32767;
			case 32: return 25800;
			case 33: return 4301055;
			case 34: return 6599935;
			case 41: return 691440;
			case 42: return 12825765;
			case 43: return 4285605;
			case 44: return 4210752;
			case 45: return 2105376;
			case 46: return 1052688;
			// Indices not listed, including 0 and negatives, fall to this default, which is the
			// same value that index 7 returns.
			default: return 16777215;
		}
	}

	internal static int DimRGBColour(int RGBColourIn, int Percentage)
	{
		// Each channel is scaled by Percentage / 100 with integer truncation, so 255 at 50 percent
		// becomes 127. The byte casts keep only the low 8 bits of any result above 255.
		int red = (RGBColourIn & 255) * Percentage / 100;
		int green = ((RGBColourIn >> 8) & 255) * Percentage / 100;
		int blue = ((RGBColourIn >> 16) & 255) * Percentage / 100;
		return (byte)green << 8 | (byte)blue << 16 | (byte)red;
	}

	internal static int NextRGBColourFromColourWheel(int Colour)
	{
		// Zero is treated as full red, so the wheel always has a starting colour.
		if (Colour == 0)
			Colour = 255;
		int red = Colour & 255;
		int green = (Colour >> 8) & 255;
		int blue = (Colour >> 16) & 255;
		int brightest = System.Math.Max(red, System.Math.Max(green, blue));
		int level = brightest;

		// The non-zero channels form a 3-bit mask (red 1, green 2, blue 4), and the mask is
		// advanced by one. The wheel therefore steps red, green, red+green, blue, red+blue,
		// green+blue, white, and each new colour takes the old brightest channel as its level.
		// Example: 255 gives mask 1 → 2, which returns green 65280.
		int channels = 0;
		if (red != 0)
			channels += 1;
		if (green != 0)
			channels += 2;
		if (blue != 0)
			channels += 4;
		channels = (channels + 1) & 7;
		// After white (mask 7) the mask wraps to 0, so the wheel restarts at red with half the
		// brightness: a cycle at 255 continues at 127.
		if (channels == 0)
		{
			channels = 1;
			level = brightest / 2;
		}

		int newRed = (channels & 1) != 0 ? level : 0;
		int newGreen = (channels & 2) != 0 ? level : 0;
		int newBlue = (channels & 4) != 0 ? level : 0;
		return (byte)newGreen << 8 | (byte)newBlue << 16 | (byte)newRed;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool SplinePointIsNear(cSpline* spline, sPoint* p1, sPoint* p2, double nearness)
	{
		// nearness serves both as the limit passed to the spline search and as the pass mark for
		// its result.
		return DistanceToSpline(spline, p1, nearness, p2) <= nearness;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool SplineFromControlPoints(cSpline* spline, int nSplinePoints, sPoint* control, int nControlPoints, int tPolynomial)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool LessThanOrEqualTolCheck(double distance, double tolerance)
	{
		if (distance < tolerance)
			return true;
		// A distance below tolerance, or within 1e-8 of it on either side, counts as not exceeding
		// it.
		return System.Math.Abs(distance - tolerance) < 1e-08;
	}

	internal static double ArcAngleFromBulge(double bulge)
	{
		// A bulge is the tangent of a quarter of the arc's included angle, so four times its
		// arctangent recovers that angle. Bulge 1 gives π, a semicircle, and the sign keeps the
		// arc's direction.
		return System.Math.Atan(bulge) * 4d;
	}

	internal static void SwapDoubles(double* v1, double* v2)
	{
		double temp = *v1;
		*v1 = *v2;
		*v2 = temp;
	}

	internal static double sPointGradientChange(sPoint* p0, sPoint* p1, sPoint* p2)
	{
		// Subtracts the p1-p2 gradient from the p0-p1 gradient, so the result is zero when both
		// legs have the same gradient.
		return sPointLineGradient(p0, p1) - sPointLineGradient(p1, p2);
	}

	internal static void sPointNormalizedCrossProduct(sPoint* crossProd, sPoint* v1, sPoint* v2)
	{
		sPointCrossProduct(crossProd, v1, v2);
		sPointNormalize(crossProd);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool BulgeFrom2PointsAndRadius(double* bulgeMinor, double* bulgeMajor, sPoint* startPoint, sPoint* endPoint, double radius)
	{
		bool found = false;
		if (radius > 0d)
		{
			*bulgeMinor = 0d;
			*bulgeMajor = 0d;
			// With half chord h and d = sqrt(r^2 - h^2) from the centre to the chord, the minor
			// arc's bulge is (r - d) / h and the major arc's is (r + d) / h. Example: r = 5 and a
			// chord of 8 give h = 4 and d = 3, so the bulges are 0.5 and 2.
			double halfChord = Distance2D(startPoint, endPoint) * 0.5;
			// The 1e-6 slack admits a radius a hair below h, and the Abs keeps the square root
			// real in that case. Coincident points fail through halfChord > 0. The outputs are
			// zeroed when radius is positive and left untouched otherwise.
			if (radius >= halfChord - 1e-06 && halfChord > 0d)
			{
				double sagittaOffset = System.Math.Sqrt(System.Math.Abs(radius * radius - halfChord * halfChord));
				*bulgeMinor = (radius - sagittaOffset) / halfChord;
				*bulgeMajor = (sagittaOffset + radius) / halfChord;
				found = true;
			}
		}
		return found;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool PolylineSegmentLength(sPoint* startPoint, sPoint* endPoint, double* bulge, double* length)
	{
		// A zero bulge means a straight segment, and any other value is measured along the arc;
		// the method reports success in both cases.
		if (*bulge != 0d)
			*length = BulgeArcLength(startPoint, endPoint, bulge);
		else
			*length = Distance2D(startPoint, endPoint);
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool DistancesPointOnPolylineSegmentToEnds(sPoint* existingPoint, sPLineVertex* startVertex, double* distanceToStart, double* distanceToEnd)
	{
		bool result = false;
		// distanceToEnd is computed only when distanceToStart succeeds, and it is left untouched
		// otherwise. The true/false argument selects which end is measured.
		if (DistancePointOnPolylineSegmentToEnd(existingPoint, startVertex, true, distanceToStart))
			result = DistancePointOnPolylineSegmentToEnd(existingPoint, startVertex, false, distanceToEnd);
		return result;
	}

	internal static double BulgeArcPointTangentAngle(sPoint* arcStartPoint, sPoint* arcEndPoint, double arcBulge, sPoint* point)
	{
		// The tangent is perpendicular to the radius through the point. The bulge's sign gives the
		// direction of travel, and so whether 90 degrees is added or subtracted.
		double quarterTurn = arcBulge > 0d ? System.Math.PI / 2d : -System.Math.PI / 2d;
		return BulgeArcPointAngle(arcStartPoint, arcEndPoint, arcBulge, point) + quarterTurn;
	}

	internal static char* CatStrings(char* String1, char* String2, char* Buffer)
	{
		// Buffer must hold both strings plus the terminator; the copy overwrites whatever Buffer
		// held before.
		lstrcpyW(Buffer, String1);
		lstrcatW(Buffer, String2);
		return Buffer;
	}

	internal static int VTWritePrivateProfileString(char* IniSection, char* IniLine, char* Value, char* IniFile)
	{
		// Value goes through TcharToAsciiHex before being written, so the file holds the converted
		// form rather than the raw text.
		return WritePrivateProfileStringW(IniSection, IniLine, TcharToAsciiHex(Value), IniFile);
	}

	internal static int VTGetPrivateProfileInt(char* IniSection, char* IniLine, int DefaultValue, char* IniFile)
	{
		return (int)GetPrivateProfileIntW(IniSection, IniLine, DefaultValue, IniFile);
	}

	internal static void ReplaceChar(char* Buffer, char* OriginalChar, char* ReplacementChar)
	{
		if (Buffer == null)
			return;
		// Each pass finds the next occurrence of the whole OriginalChar string and overwrites only
		// its first character with the first character of ReplacementChar. With one-character
		// strings this replaces every occurrence. A null or empty pattern or replacement makes the
		// method do nothing.
		while (*Buffer != '\0' && OriginalChar != null && *OriginalChar != '\0' && ReplacementChar != null && *ReplacementChar != '\0')
		{
			char* found = wcsstr(Buffer, OriginalChar);
			if (found == null)
				break;
			*found = *ReplacementChar;
		}
	}

	internal static char* JoinTCHARS(char* Output, [MarshalAs(UnmanagedType.U1)] bool Append, char* String1, char* String2, char* String3, char* String4, char* String5, char* String6)
	{
		// Null parts are skipped, and with Append false the output is cleared first. Output must
		// be large enough for the whole join, because lstrcatW does no size check.
		if (Output != null)
		{
			if (!Append)
				*Output = '\0';
			if (String1 != null)
				lstrcatW(Output, String1);
			if (String2 != null)
				lstrcatW(Output, String2);
			if (String3 != null)
				lstrcatW(Output, String3);
			if (String4 != null)
				lstrcatW(Output, String4);
			if (String5 != null)
				lstrcatW(Output, String5);
			if (String6 != null)
				lstrcatW(Output, String6);
		}
		return Output;
	}

	internal static uint GetPrivateProfileString(char* lpAppName, char* lpKeyName, char* lpDefault, char* lpReturnedString, uint nSize, char* lpFileName)
	{
		return GetPrivateProfileStringW(lpAppName, lpKeyName, lpDefault, lpReturnedString, nSize, lpFileName);
	}

	internal static uint GetPrivateProfileInt(char* lpAppName, char* lpKeyName, int nDefault, char* lpFileName)
	{
		return GetPrivateProfileIntW(lpAppName, lpKeyName, nDefault, lpFileName);
	}

	internal static int GetSVNDeatils(char* SVNDetails)
	{
		// Clears the caller's buffer when one is given and reports 1 in every case.
		if (SVNDetails != null)
			*SVNDetails = '\0';
		return 1;
	}

	internal static char* wcspbrk(char* _String, char* _Control)
	{
		return FindFirstOf(_String, _Control);
	}

	internal static int Add3dContoredRectangle(Path3DAnimateFuncData* md, int RGBColour, double x1In, double z1In, double x2In, double z2In)
	{
		return 1;
	}

	internal static char* wcsrchr(char* _String, [MarshalAs(UnmanagedType.U2)] char _C)
	{
		return FindLastChar(_String, _C);
	}

	internal static uint GetTempFileName(char* lpPathName, char* lpPrefixString, uint uUnique, char* lpTempFileName)
	{
		return GetTempFileNameW(lpPathName, lpPrefixString, uUnique, lpTempFileName);
	}

	internal static double UnitsFactor()
	{
		// Scales GetDBUToDUFactor by one million.
		return GetDBUToDUFactor() * 1e+06;
	}

	internal static int SetCameraViewFixedLocationTargetIsVisibilty(AnimationCamera* cameraControl, double aspectRatio)
	{
		int result = 0;
		// Both camera setters return 0 for a null camera and otherwise defer to
		// SetCameraViewFixedLocationTargetIsPoint, so they behave identically.
		if (cameraControl != null)
			result = SetCameraViewFixedLocationTargetIsPoint(cameraControl, aspectRatio);
		return result;
	}

	internal static int SetCameraViewFixedLocationTargetIsCadObject(AnimationCamera* cameraControl, double aspectRatio)
	{
		int result = 0;
		if (cameraControl != null)
			result = SetCameraViewFixedLocationTargetIsPoint(cameraControl, aspectRatio);
		return result;
	}

	internal static int SetCameraViewVisibilityLocation(AnimationPath* cameraTargetAnimationPath, PathPoint* ppt, double aspectRatio, AnimationCamera* cameraControl)
	{
		return SetCameraViewFixed(cameraTargetAnimationPath, ppt, aspectRatio, cameraControl);
	}

	internal static int _impHOSTARXSystemSize()
	{
		return 64;
	}

	internal static int _impHOSTARXSystemDebug()
	{
		return 0;
	}

	internal static int MessageBox(HWND__* hWnd, char* lpText, char* lpCaption, uint uType)
	{
		return MessageBoxW(hWnd, lpText, lpCaption, uType);
	}

	/// <summary>
	/// bit is a mask and may hold several bits. Its bits are cleared from *flags and then set again
	/// if state is true. Example: flags 0b1010 with bit 0b0010 and state false give 0b1000.
	/// </summary>
	internal static void SetFlagBit(int* flags, int bit, [MarshalAs(UnmanagedType.U1)] bool state)
	{
		*flags = (~bit & *flags) | (state ? bit : 0);
	}

	internal static void NoOperation2()
	{
	}

	internal static int Add3DText(Cad3dObjectData* Cad3dObjectData, int RGBColour, char* text, sPoint* position, sPoint* textNormalVector, double size, double widthFactor, double angle)
	{
		AcDbText* textEntity = Construct3DText(Cad3dObjectData, RGBColour, text, position, textNormalVector, size, widthFactor, angle);
		// A null from Construct3DText skips the append, and the result is 1 either way.
		if (textEntity != null)
			AppendNewEntity(Cad3dObjectData, (AcDbEntity*)textEntity, RGBColour);
		return 1;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ObjectIdEquals(AcDbObjectId* left, AcDbObjectId* right)
	{
		// Two ids are equal when their first 8 bytes, the stored pointer value, match.
		return *(long*)left == *(long*)right;
	}

	internal static void DestroyGsKernelDescriptor(AcGsKernelDescriptor* descriptor)
	{
		ClearArray((KernelDescriptorArray*)descriptor, 0);
	}

	internal static void ReleaseViewportTableHolder(ViewportTableHolder* holder)
	{
		// The table is closed only when the held pointer is non-zero, so an empty holder is
		// released without any call.
		if (*(long*)holder != 0L)
			CloseViewportTable((ViewportTablePointer*)holder);
	}

	internal static void ReleaseViewportTablePointer(ViewportTablePointer* pointer)
	{
		if (*(long*)pointer != 0L)
			CloseViewportTable(pointer);
	}

	internal static AcDbViewportTable* GetViewportTable(ViewportTablePointer* pointer)
	{
		return *(AcDbViewportTable**)pointer;
	}

	internal static AcDbViewportTable* GetViewportTableObject(ViewportTablePointer* pointer)
	{
		return *(AcDbViewportTable**)pointer;
	}

	internal static Acad.ErrorStatus GetViewportTableRecord(AcDbViewportTable* table, char* entryName, AcDbViewportTableRecord** pRec, AcDb.OpenMode openMode, [MarshalAs(UnmanagedType.U1)] bool openErasedRec)
	{
		return GetViewportTableRecordAt((AcDbSymbolTable*)table, entryName, pRec, openMode, openErasedRec);
	}

	internal static void DestroyGiKernelDescriptor(AcGiKernelDescriptor* descriptor)
	{
		ClearArray((KernelDescriptorArray*)descriptor, 0);
	}

	internal static void DestroyKernelDescriptor(KernelDescriptorArray* descriptor)
	{
		ClearArray(descriptor, 0);
	}

	internal static void CopyUniqueStrings([MarshalAs(UnmanagedType.U1)] bool bSameBuffer, AcUniqueString** pDest, ulong nBufLen, AcUniqueString** pSource, ulong nCount)
	{
	}

	internal static int MemMoveSafe(void* _Destination, ulong _DestinationSize, void* _Source, ulong _SourceSize)
	{
		// The checks run in a fixed order. A zero size succeeds at once, even with null pointers.
		// Null pointers then set errno to 22 and raise the invalid-parameter handler, and a
		// destination smaller than the source does the same with 34.
		if (_SourceSize == 0ul)
			return 0;
		if (_Destination == null || _Source == null)
		{
			*_errno() = ErrorInvalidArgument;
			_invalid_parameter_noinfo();
			return ErrorInvalidArgument;
		}
		if (_DestinationSize < _SourceSize)
		{
			*_errno() = ErrorOutOfRange;
			_invalid_parameter_noinfo();
			return ErrorOutOfRange;
		}
		// memmove copies correctly even when the source and destination regions overlap.
		memmove(_Destination, _Source, _SourceSize);
		return 0;
	}
}
