using System;
using System.Globalization;
using System.Resources;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using i;

internal unsafe partial class Module7
{
	private static readonly ResourceManager strings = new ResourceManager("Module7.Strings", typeof(Module7).Assembly);

	/// <summary>
	/// Message n of the host goes to the n + 1th handler.
	/// </summary>
	private static readonly delegate*<AcRxDbxApp*, void*, AcRx.AppRetCode>[] appMessageHandlers =
	{
		&HandleAppMessage01, &HandleAppMessage02, &HandleAppMessage03, &HandleAppMessage04, &HandleAppMessage05,
		&HandleAppMessage06, &HandleAppMessage07, &HandleAppMessage08, &HandleAppMessage09, &HandleAppMessage10,
		&HandleAppMessage11, &HandleAppMessage12, &HandleAppMessage13, &HandleAppMessage14,
	};

	private static CC3d181_ARXApp* app;
	private static DrawingSettings* drawingSettings;

	internal static AcRx.AppRetCode acrxEntryPoint(AcRx.AppMsgCode msg, void* pkt)
	{
		if (msg == AcRx.AppMsgCode.kInitAppMsg)
		{
			app = (CC3d181_ARXApp*)@new((ulong)sizeof(CC3d181_ARXApp));
			DesktopAnalyticsSession = StartDesktopAnalytics();
		}
		AcRx.AppRetCode result = appMessageHandlers[(int)msg]((AcRxDbxApp*)app, pkt);
		if (msg == AcRx.AppMsgCode.kUnloadAppMsg)
		{
			_impShutdownDesktopAnalytics();
			DestroyApplication(app);
			delete(app);
			app = null;
		}
		return result;
	}

	internal static void CopyItem(CSavXml.XmlItem* dest, CSavXml.XmlItem* source)
	{
		*dest = default;
		AssignSubstring(&dest->Name, &source->Name, 0uL, ulong.MaxValue);
		AssignSubstring(&dest->Value, &source->Value, 0uL, ulong.MaxValue);
	}

	internal static void FreeItemStrings(CSavXml.XmlItem* item)
	{
		FreeString(&item->Name, true, 0uL);
		FreeString(&item->Value, true, 0uL);
	}

	internal static void ExchangeItems(CSavXml.XmlItem* left, CSavXml.XmlItem* right)
	{
		CSavXml.XmlItem item = *left;
		*left = *right;
		*right = item;
	}

	internal static int GetAlignmentType(AcDbObjectId* id)
	{
		using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
		{
			try
			{
				return tr.GetObject(new ObjectId((IntPtr)id->Stub), OpenMode.ForRead) is Alignment alignment ? (int)alignment.AlignmentType : -1;
			}
			catch (ArgumentException)
			{
				return -1;
			}
		}
	}

	/// <summary>
	/// The text of id from the string table, else def, else empty, cut to length - 1 chars.
	/// </summary>
	internal static char* GetString(int id, char* buffer, int length, char* def, IntPtr module, char* arg1, char* arg2)
	{
		CopyString(strings.GetString(id.ToString(CultureInfo.InvariantCulture)) ?? new string(def), buffer, length);
		return buffer;
	}

	internal static void EndUndoBlock()
	{
		if (OpenUndoGroups > 0)
		{
			EndHostUndoGroup();
		}
	}

	internal static void MarkSubCommandForUndo(int subCommand)
	{
		BeginHostUndoGroup();
	}

	internal static int FlushCADGraphics()
	{
		UpdateHostDisplay();
		return 1;
	}

	/// <summary>
	/// A keyword reply sets Option to its 1-based place; otherwise the reply is the handle of the
	/// picked object: a polyline (a block reference with ForBodyImport set). Anything else shows
	/// the ErrTextID text and asks again. An empty reply or the end of input gives -1.
	/// </summary>
	internal static int UserSelectObject(int ForVerticalClearance, int ForBodyImport, char* Options, int PromptID, int ErrTextID, int flags, void* r1, int* Option, LinkedList* FollowPts, sPoint* PickedPoint, PathHeader** PickedPath, void* r2, CADObjectIdentifier* PickedObject, void* r3, char* PickedBlockName)
	{
		char* text = stackalloc char[250];
		string keywords = new string(Options);
		string[] words = keywords.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		string prompt = new string(GetString(PromptID, text, 250, null, IntPtr.Zero, null, null));
		if (words.Length > 0)
		{
			prompt = prompt.TrimEnd(' ', ':') + " [" + keywords + "]: ";
		}
		ReplyBuffer reply;
		while (true)
		{
			fixed (char* p = prompt)
			{
				if (GetKeywordInput(p, &reply) != RTNORM)
				{
					return -1;
				}
			}
			string answer = new string(reply.Chars);
			int word = Array.FindIndex(words, w => w.Equals(answer, StringComparison.OrdinalIgnoreCase));
			if (word >= 0)
			{
				*Option = word + 1;
				return 1;
			}
			DBObject picked = PickEntity(reply.Chars);
			if (ForBodyImport != 0 && picked is DrawingBlockReference block)
			{
				fixed (char* name = block.Name)
				{
					lstrcpyW(PickedBlockName, name);
				}
			}
			else if (ForBodyImport == 0 && picked is DrawingPolyline polyline)
			{
				fixed (sPoint* v = polyline.Vertices)
				{
					int count = polyline.Vertices.Length;
					for (int k = 0; k < count; k++)
					{
						AppendPoint(FollowPts, v + k, k + 1 < count ? CalcAngle(v + k, v + k + 1) : k > 0 ? CalcAngle(v + k - 1, v + k) : 0d);
					}
					*PickedPoint = *v;
				}
			}
			else
			{
				Console.WriteLine(new string(GetString(ErrTextID, text, 250, null, IntPtr.Zero, null, null)));
				continue;
			}
			PickedObject->Id = (long)picked.ObjectId.Value;
			return 1;
		}
	}

	internal static DrawingSettings* CurrentDrawingSettingsPtr()
	{
		if (drawingSettings == null)
		{
			drawingSettings = (DrawingSettings*)@new((ulong)sizeof(DrawingSettings));
		}
		return drawingSettings;
	}

	/// <summary>
	/// Reads up to max comma-separated numbers from the reply, stopping at the first that is not a
	/// number, and returns how many it read.
	/// </summary>
	internal static int ReadReplyNumbers(char* reply, double* values, int max)
	{
		string[] parts = new string(reply).Split(',');
		int n = 0;
		while (n < max && n < parts.Length && double.TryParse(parts[n], NumberStyles.Float, CultureInfo.InvariantCulture, out values[n]))
		{
			n++;
		}
		return n;
	}

	private static PathPoint* AppendPoint(LinkedList* list, sPoint* point, double angle)
	{
		PathPoint* item = (PathPoint*)@new((ulong)sizeof(PathPoint));
		item->Point = *point;
		item->Angle = angle;
		AppendLListItem(list, &item->Header);
		return item;
	}

	internal static PathPoint* AppendPathPoint(PathHeader* path, sPoint* point, double angle)
	{
		return AppendPoint(&path->Points, point, angle);
	}

	internal static PathHeader* StartPath(PathHeader** Path, ObjectMapEntry* VehicleID, int CommandID, sPoint* point, double angle)
	{
		PathHeader* path = (PathHeader*)@new((ulong)sizeof(PathHeader));
		path->Vehicle = VehicleID;
		path->CommandID = CommandID;
		AppendPathPoint(path, point, angle);
		*Path = path;
		return path;
	}

	/// <summary>
	/// The vehicle heads from its rear axle to the front point, and its rear axle ends the
	/// wheelbase back from that point.
	/// </summary>
	internal static PathPoint* DragFrontAxle(PathHeader* path, sPoint* front)
	{
		double angle = CalcAngle(&((PathPoint*)path->Points.Last)->Point, front);
		sPoint rear;
		VectorEnd(front, -path->Vehicle->Wheelbase, angle, &rear);
		return AppendPathPoint(path, &rear, angle);
	}

	internal static int StartScriptCommand(DrawingSettings* Dwg)
	{
		char* prompt = stackalloc char[250];
		ReplyBuffer reply;
		if (GetStringInput(1, GetString(2004, prompt, 250, null, IntPtr.Zero, null, null), &reply) != RTNORM)
		{
			return -1;
		}
		if (Dwg->ScriptFile != null)
		{
			fclose(Dwg->ScriptFile);
		}
		fixed (char* mode = "r")
		{
			Dwg->ScriptFile = _wfopen(reply.Chars, mode);
		}
		return Dwg->ScriptFile != null ? 1 : -1;
	}

	/// <summary>
	/// While the path is empty a line is x,y,bearing (degrees, whole circle) and starts it; after
	/// that a line x,y drags the front axle there.
	/// </summary>
	internal static int ContinueScript(int OneShot, PathHeader** Path, ObjectMapEntry* VehicleID)
	{
		DrawingSettings* dwg = CurrentDrawingSettingsPtr();
		char* line = stackalloc char[250];
		double* values = stackalloc double[3];
		int result = 1;
		do
		{
			if (GetNextLine(dwg->ScriptFile, line, 1) != 1)
			{
				break;
			}
			int n = ReadReplyNumbers(line, values, 3);
			sPoint point = new sPoint { x = values[0], y = values[1] };
			if (*Path == null && n == 3)
			{
				StartPath(Path, VehicleID, 1104, &point, WCB2R(values[2]));
			}
			else if (*Path != null && n >= 2)
			{
				DragFrontAxle(*Path, &point);
			}
			else
			{
				result = -1;
				break;
			}
			if (OneShot != 0)
			{
				return 1;
			}
		}
		while (true);
		fclose(dwg->ScriptFile);
		dwg->ScriptFile = null;
		return result;
	}
}
