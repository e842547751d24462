// Does the CAD host's part and no more: loads the plug-in, drives a vehicle while the user
// answers the prompts on the console, prints each path of the drawing and unloads the plug-in.
// Arguments: the drive sub-command (default 1102) and the vehicle's wheelbase (default 6).
using System;
using System.Globalization;

internal static unsafe class Program
{
    private static int Main(string[] args)
    {
        int subCommand = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 1102;
        ObjectMapEntry vehicle = new ObjectMapEntry { Wheelbase = args.Length > 1 ? double.Parse(args[1], CultureInfo.InvariantCulture) : 6d };
        Module7.acrxEntryPoint(AcRx.AppMsgCode.kInitAppMsg, null);
        int result = Module7._impDriveVehicle(subCommand, &vehicle);
        Console.WriteLine();
        Console.WriteLine($"Drive result: {result}");
        int number = 0;
        for (StructHeader* item = Module7.CurrentDrawingSettingsPtr()->Paths.First; item != null; item = item->Next)
        {
            PathHeader* path = (PathHeader*)item;
            Console.WriteLine($"Path {++number}, sub-command {path->CommandID}:");
            for (StructHeader* p = path->Points.First; p != null; p = p->Next)
            {
                PathPoint* point = (PathPoint*)p;
                Console.WriteLine(FormattableString.Invariant($"  x {point->Point.x:0.###}  y {point->Point.y:0.###}  bearing {Module7.R2WCB(point->Angle):0.##}"));
            }
        }
        Module7.acrxEntryPoint(AcRx.AppMsgCode.kUnloadAppMsg, null);
        return result == 1 ? 0 : 1;
    }
}
