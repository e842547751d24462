using System;
using i;

internal unsafe partial class Module7
{
  /// <summary>
  /// Copies key and value into the attribute, each cut short to fit its field.
  /// </summary>
  internal static void SetWaypointAttribute(WaypointAttribute* attribute, char* key, char* value)
  {
    CopyString(new string(key), attribute->Key, 32);
    CopyString(new string(value), attribute->Value, 256);
  }

  internal static void SetWaypointAttribute(WaypointAttribute* attribute, char* key, long value) => SetWaypointAttribute(attribute, key, (char*)value);

  /// <summary>
  /// Asks for x,y,bearing (a whole circle bearing in degrees) until a full reply starts the path.
  /// An empty reply or the end of input gives -1 and leaves *Path null.
  /// </summary>
  internal static int PositionVehicleCommand(PathHeader** Path, ObjectMapEntry* VehicleID, int CommandID)
  {
    double* values = stackalloc double[3];
    ReplyBuffer reply;
    while (AskForNumbers(2001, &reply, values, 3, out int count) == 1)
    {
      if (count == 3)
      {
        sPoint point = new sPoint { x = values[0], y = values[1] };
        StartPath(Path, VehicleID, CommandID, &point, WCB2R(values[2]));
        return 1;
      }
    }
    return -1;
  }

  /// <summary>
  /// The classic controller on the command line: each distance,steer reply (degrees, positive to
  /// the left) drives one step. An empty reply closes it with 1; the end of input gives -1.
  /// </summary>
  internal static int ShowDriveControllerDialog(long path, long parent)
  {
    PathHeader* header = (PathHeader*) path;
    double* values = stackalloc double[2];
    ReplyBuffer reply;
    int result;
    while ((result = AskForNumbers(2002, &reply, values, 2, out int count)) == 1)
    {
      if (count == 2)
        DriveStep(header, values[0], values[1] * Math.PI / 180d);
    }
    return result == 0 ? 1 : result;
  }

  /// <summary>
  /// Steer 0 moves the rear axle straight on. Otherwise it runs along the circle of radius
  /// wheelbase / tan(|steer|) about the centre on the steering side, and the heading turns by
  /// distance / radius.
  /// </summary>
  private static void DriveStep(PathHeader* path, double distance, double steer)
  {
    PathPoint* last = (PathPoint*) path->Points.Last;
    double heading = last->Angle;
    sPoint next;
    if (steer == 0d)
    {
      VectorEnd(&last->Point, distance, heading, &next);
    }
    else
    {
      double radius = path->Vehicle->Wheelbase / Math.Tan(Math.Abs(steer));
      int clockwise = steer < 0d ? 1 : 0;
      double toCentre = heading + (clockwise != 0 ? -Math.PI / 2d : Math.PI / 2d);
      sPoint centre;
      VectorEnd(&last->Point, radius, toCentre, &centre);
      ArcVectorEnd(&centre, radius, toCentre + Math.PI, clockwise, distance, &next);
      heading += (clockwise != 0 ? -distance : distance) / radius;
    }
    AppendPathPoint(path, &next, modAngle(heading));
  }

  /// <summary>
  /// Drags the front axle to each x,y reply. An empty reply ends with 1; the end of input gives -1.
  /// </summary>
  internal static int DragDriveCommand(PathHeader** Path, int SubCommand)
  {
    double* values = stackalloc double[2];
    ReplyBuffer reply;
    int result;
    while ((result = AskForNumbers(2003, &reply, values, 2, out int count)) == 1)
    {
      if (count == 2)
      {
        sPoint front = new sPoint { x = values[0], y = values[1] };
        DragFrontAxle(*Path, &front);
      }
    }
    return result == 0 ? 1 : result;
  }

  /// <summary>
  /// Runs the drive modes on one path: after a mode returns 1 it asks for the next sub-command,
  /// and an empty reply ends the loop. A path that exists at the end joins the drawing's paths.
  /// </summary>
  internal static int MainDriveCommandHandlerLoop(int subCommand, long context, ObjectMapEntry* VehicleID)
  {
    PathHeader* path = null;
    double next;
    ReplyBuffer reply;
    int result;
    while (true)
    {
      switch (subCommand)
      {
        case 1100:
          result = DragDrive(&path, VehicleID, subCommand);
          break;
        case 1102:
          result = ClassicDrive(&path, VehicleID);
          break;
        case 1104:
          result = RunScript(0, &path, VehicleID);
          break;
        case 1112:
          result = ParkDrive(&path, VehicleID);
          break;
        default:
          result = -1;
          break;
      }
      if (result != 1 || AskForNumbers(2005, &reply, &next, 1, out int count) != 1)
        break;
      subCommand = count == 1 ? (int) next : 0;
    }
    if (path != null)
      AppendLListItem(&CurrentDrawingSettingsPtr()->Paths, &path->Header);
    return result;
  }

  /// <summary>
  /// Asks with the prompt of PromptID and reads up to max numbers from the reply. Returns 1 for a
  /// reply, 0 for an empty one and -1 at the end of input.
  /// </summary>
  private static int AskForNumbers(int PromptID, ReplyBuffer* reply, double* values, int max, out int count)
  {
    char* prompt = stackalloc char[250];
    GetString(PromptID, prompt, 250, null, IntPtr.Zero, null, null);
    count = 0;
    int status = GetStringInput(1, prompt, reply);
    if (status == RTCAN)
      return -1;
    if (status != RTNORM || reply->Chars[0] == '\0')
      return 0;
    count = ReadReplyNumbers(reply->Chars, values, max);
    return 1;
  }
}
