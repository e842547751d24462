// Stand-in for the desktop analytics service: it opens and ends sessions and records the ends of
// commands, and sends nothing anywhere.
using System.Collections.Generic;

internal unsafe partial class Module7
{
    private static int analyticsSession;
    private static int lastAnalyticsSession;

    /// <summary>The handlers whose command ends were recorded, in order.</summary>
    internal static readonly List<int> AnalyticsCommandEnds = new List<int>();

    internal static int StartDesktopAnalytics()
    {
        analyticsSession = ++lastAnalyticsSession;
        return analyticsSession;
    }

    internal static bool IsDesktopAnalyticsRunning()
    {
        return analyticsSession > 0;
    }

    internal static void EndDesktopAnalytics(int session)
    {
        if (session == analyticsSession)
        {
            analyticsSession = 0;
        }
    }

    internal static void LogDesktopAnalyticsCommandEnd(int handler)
    {
        AnalyticsCommandEnds.Add(handler);
    }
}
