/*
 * Plane and 3D geometry for paths and polylines: side-of-line tests, bulge arc measures, nearest
 * distance to a spline, and 4×4 transform matrices. Also formats numbers and text into native char
 * buffers, gives the drawing's unit factor, and sets up camera views and text entities. Two
 * buffers are shared by every caller and allocated on first use: the 8-slot format ring and the
 * hex buffer. Each later call overwrites a result that a caller still holds.
 */
using System;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

internal unsafe partial class Module7
{
	internal static bool DebugMessaging;

	/// <summary>
	/// Eight 64-char slots, allocated on first use by NextFreeFormatString; nextFormatString is the
	/// slot it handed out last.
	/// </summary>
	private static char* formatStrings;
	private static int nextFormatString;
	/// <summary>
	/// Allocated on first use by TcharToAsciiHex and overwritten by each call.
	/// </summary>
	private static char* hexString;

	/// <summary>
	/// 1 when p lies left of a→b, -1 right, 0 on the line.
	/// </summary>
	internal static int SideOfLine(sPoint* a, sPoint* b, sPoint* p)
	{
		// This is the z part of the cross product (b − a) × (p − a). For example, a (0,0), b (1,0)
		// and p (0,1) give 1·1 − 0·0 = 1, so p is on the left.
		return Math.Sign((b->x - a->x) * (p->y - a->y) - (b->y - a->y) * (p->x - a->x));
	}

	internal static int SideOfBearing(sPoint* basePt, double angle, sPoint* p)
	{
		// The line runs through basePt in the direction (cos angle, sin angle), with the angle
		// counter-clockwise from the x axis. For example, angle 0 and p one unit above basePt give
		// 1, which is the left side.
		return Math.Sign(Math.Cos(angle) * (p->y - basePt->y) - Math.Sin(angle) * (p->x - basePt->x));
	}

	internal static double sPointLineGradient(sPoint* p0, sPoint* p1)
	{
		// A vertical segment gives ±infinity, and two equal points give NaN.
		return (p1->y - p0->y) / (p1->x - p0->x);
	}

	internal static void sPointCrossProduct(sPoint* crossProd, sPoint* v1, sPoint* v2)
	{
		// Built in a local first, so crossProd may be the same point as v1 or v2.
		sPoint r;
		r.x = v1->y * v2->z - v1->z * v2->y;
		r.y = v1->z * v2->x - v1->x * v2->z;
		r.z = v1->x * v2->y - v1->y * v2->x;
		*crossProd = r;
	}

	internal static void sPointNormalize(sPoint* v)
	{
		double length = Math.Sqrt(v->x * v->x + v->y * v->y + v->z * v->z);
		// A zero vector is left as it is rather than divided by zero.
		if (length > 0d)
		{
			v->x /= length;
			v->y /= length;
			v->z /= length;
		}
	}

	internal static double BulgeArcLength(sPoint* start, sPoint* end, double* bulge)
	{
		double angle = Math.Abs(ArcAngleFromBulge(*bulge));
		// The chord / (2·sin(θ/2)) is the radius, and radius × θ is the arc length. For example, θ
		// = π with a chord of 2 gives radius 1 and length π.
		return Distance2D(start, end) / (2d * Math.Sin(angle / 2d)) * angle;
	}

	/// <summary>
	/// The centre lies off the chord's midpoint along its left normal by chord × (1 − bulge²)/(4·bulge).
	/// </summary>
	internal static double BulgeArcPointAngle(sPoint* start, sPoint* end, double bulge, sPoint* point)
	{
		// For example, bulge 1 gives an offset of 0, so the centre is the chord's midpoint (a half
		// circle).
		double offset = (1d - bulge * bulge) / (4d * bulge);
		double cx = (start->x + end->x) / 2d - (end->y - start->y) * offset;
		double cy = (start->y + end->y) / 2d + (end->x - start->x) * offset;
		return Math.Atan2(point->y - cy, point->x - cx);
	}

	internal static bool DistancePointOnPolylineSegmentToEnd(sPoint* point, sPLineVertex* startVertex, bool toStart, double* distance)
	{
		sPLineVertex* next = (sPLineVertex*)startVertex->Header.Next;
		// The last vertex starts no segment, so there is no distance to give.
		if (next == null)
			return false;
		sPoint* start = &startVertex->Point;
		sPoint* end = &next->Point;
		double bulge = startVertex->Bulge;
		if (bulge == 0d)
		{
			*distance = Distance2D(toStart ? start : end, point);
			return true;
		}
		double length = BulgeArcLength(start, end, &bulge);
		// Multiplying by the bulge's sign makes the turn positive in the arc's own direction,
		// whether it runs clockwise or counter-clockwise.
		double turn = (BulgeArcPointAngle(start, end, bulge, point) - BulgeArcPointAngle(start, end, bulge, start)) * Math.Sign(bulge);
		// Wraps into [0, 2π): for example, −π/2 becomes 3π/2.
		turn = (turn % (2d * Math.PI) + 2d * Math.PI) % (2d * Math.PI);
		// length / |angle| is the radius, so this is the arc length from start to the point.
		double along = length / Math.Abs(ArcAngleFromBulge(bulge)) * turn;
		*distance = toStart ? along : length - along;
		return true;
	}

	internal static double DistanceToSpline(cSpline* spline, sPoint* p, double nearness, sPoint* nearest)
	{
		double least = double.MaxValue;
		// With Count 0 this returns double.MaxValue and leaves *nearest unchanged.
		for (int i = 0; i < spline->Count; i++)
		{
			sPoint* a = &spline->Points[i];
			sPoint q;
			// The points are taken as a polyline, and the last point pairs with itself. Math.Sqrt
			// is applied because the value from NearestPointOnLine is used as a squared distance.
			double distance = Math.Sqrt(NearestPointOnLine(a, i + 1 < spline->Count ? a + 1 : a, 1, p, &q));
			if (distance < least)
			{
				least = distance;
				*nearest = q;
			}
		}
		return least;
	}

	/// <summary>
	/// matrix = matrix · other (both row-major 4×4).
	/// </summary>
	private static void MatrixMultiply(sMatrix* matrix, double* other)
	{
		// The product goes into a separate matrix so that no entry of matrix is read after being
		// overwritten. Post-multiplying means other acts on a point before the existing transform.
		sMatrix result = default;
		for (int r = 0; r < 4; r++)
			for (int c = 0; c < 4; c++)
				for (int k = 0; k < 4; k++)
					result.m[r * 4 + c] += matrix->m[r * 4 + k] * other[k * 4 + c];
		*matrix = result;
	}

	internal static void MatrixTranslate(sMatrix* matrix, double x, double y, double z)
	{
		// With column points, the translation sits in the last column.
		double* t = stackalloc double[16] { 1, 0, 0, x, 0, 1, 0, y, 0, 0, 1, z, 0, 0, 0, 1 };
		MatrixMultiply(matrix, t);
	}

	/// <summary>
	/// Right-hand rotation about the axis (x, y, z).
	/// </summary>
	internal static void MatrixRotateRad(sMatrix* matrix, double angle, double x, double y, double z)
	{
		double length = Math.Sqrt(x * x + y * y + z * z);
		x /= length;
		y /= length;
		z /= length;
		double c = Math.Cos(angle), s = Math.Sin(angle), t = 1d - c;
		// The axis-angle rotation matrix about the unit axis found above.
		double* r = stackalloc double[16]
		{
			t * x * x + c, t * x * y - s * z, t * x * z + s * y, 0,
			t * x * y + s * z, t * y * y + c, t * y * z - s * x, 0,
			t * x * z - s * y, t * y * z + s * x, t * z * z + c, 0,
			0, 0, 0, 1,
		};
		MatrixMultiply(matrix, r);
	}

	internal static void MatrixCompoundXYZRotations(sMatrix* compound, double angleAboutXAxis, double angleAboutYAxis, double angleAboutZAxis)
	{
		// This gives compound·Rx·Ry·Rz, so a point is turned about Z first, then Y, then X.
		MatrixRotateRad(compound, angleAboutXAxis, 1d, 0d, 0d);
		MatrixRotateRad(compound, angleAboutYAxis, 0d, 1d, 0d);
		MatrixRotateRad(compound, angleAboutZAxis, 0d, 0d, 1d);
	}

	/// <summary>
	/// The next of a ring of 8 shared buffers of 64 chars.
	/// </summary>
	internal static char* NextFreeFormatString()
	{
		if (formatStrings == null)
			formatStrings = (char*)@new(8 * 64 * sizeof(char));
		// The index moves before use, so the first call returns slot 1. Each slot is reused after
		// 8 calls.
		nextFormatString = (nextFormatString + 1) % 8;
		return formatStrings + nextFormatString * 64;
	}

	internal static void FormatDouble(double value, int leadingdigits, int dp, int RemoveTailingZeros, char* Buffer)
	{
		// For example, leadingdigits 2 and dp 3 give the format "00.000", so 3.5 becomes "03.500".
		// The 64-char limit fits the slots of NextFreeFormatString.
		string text = value.ToString(new string('0', Math.Max(1, leadingdigits)) + (dp > 0 ? "." + new string('0', dp) : ""), CultureInfo.InvariantCulture);
		// Trimming happens only with a decimal point, so "03.500" becomes "03.5" while "100" stays
		// as it is.
		if (RemoveTailingZeros != 0 && text.Contains('.'))
			text = text.TrimEnd('0').TrimEnd('.');
		CopyString(text, Buffer, 64);
	}

	/// <summary>
	/// Each char as 4 upper-case hex digits, in a shared buffer of 1024 chars.
	/// </summary>
	internal static char* TcharToAsciiHex(char* value)
	{
		if (hexString == null)
			hexString = (char*)@new(1024 * sizeof(char));
		// For example, 'A' becomes "0041". The limit of 1021, cut to length − 1 as noted for
		// GetString, keeps whole groups of 4 digits: 1020 digits, which is 255 chars.
		CopyString(string.Concat(new string(value).Select(c => ((int)c).ToString("X4"))), hexString, 1021);
		return hexString;
	}

	/// <summary>
	/// Drawing units per micrometre.
	/// </summary>
	internal static double GetDBUToDUFactor()
	{
		// Metres, an undefined unit and any other unit all fall to 1e-6.
		switch (HostApplicationServices.WorkingDatabase.Insunits)
		{
			case UnitsValue.Millimeters: return 1e-3;
			case UnitsValue.Centimeters: return 1e-4;
			default: return 1e-6;
		}
	}

	internal static void SetFilePath(cFilePath* path, char* filepath)
	{
		CopyString(new string(filepath), path->Path, 260);
	}

	internal static int IsCommentLine(char* line)
	{
		// Spaces and tabs before a ';' still make a comment line. An empty line gives 0.
		while (*line == ' ' || *line == '\t')
			line++;
		return *line == ';' ? 1 : 0;
	}

	internal static int SetCameraViewFixedLocationTargetIsPoint(AnimationCamera* cameraControl, double aspectRatio)
	{
		AcDbViewTableRecord view;
		view.Target = cameraControl->Target;
		// Views from the target back toward the camera location.
		view.ViewDirection = new sPoint { x = cameraControl->Location.x - view.Target.x, y = cameraControl->Location.y - view.Target.y, z = cameraControl->Location.z - view.Target.z };
		// The height is the camera's distance from the target. For example, 10 units away with
		// aspect 1.5 gives height 10 and width 15.
		view.Height = Math.Sqrt(view.ViewDirection.x * view.ViewDirection.x + view.ViewDirection.y * view.ViewDirection.y + view.ViewDirection.z * view.ViewDirection.z);
		view.Width = view.Height * aspectRatio;
		acedSetCurrentView(&view);
		return 1;
	}

	internal static int SetCameraViewFixed(AnimationPath* cameraTargetAnimationPath, PathPoint* ppt, double aspectRatio, AnimationCamera* cameraControl)
	{
		// Only the target follows the path point; the camera location stays where it is.
		cameraControl->Target = ppt->Point;
		return SetCameraViewFixedLocationTargetIsPoint(cameraControl, aspectRatio);
	}

	internal static AcDbText* Construct3DText(Cad3dObjectData* Cad3dObjectData, int RGBColour, char* text, sPoint* position, sPoint* textNormalVector, double size, double widthFactor, double angle)
	{
		// Only builds the entity in new memory. It joins a space and gets its colour when passed
		// to AppendNewEntity.
		AcDbText* textEntity = (AcDbText*)@new((ulong)sizeof(AcDbText));
		CopyString(new string(text), textEntity->Text, 256);
		textEntity->Position = *position;
		textEntity->Normal = *textNormalVector;
		textEntity->Height = size;
		textEntity->WidthFactor = widthFactor;
		textEntity->Rotation = angle;
		return textEntity;
	}

	internal static void AppendNewEntity(Cad3dObjectData* Cad3dObjectData, AcDbEntity* entity, int RGBColour)
	{
		entity->Colour = RGBColour;
		AppendEntity(Cad3dObjectData->Space, entity);
		// Count tallies the entities added through this method.
		Cad3dObjectData->Count++;
	}
}
