#if NETFRAMEWORK
// The .NET members the Agent calls that .NET Framework 4.8 lacks and no package supplies, for the
// net48 build that runs under Mono. Only what the code calls is here.
using System.Diagnostics;
using System.Windows.Forms;

static class NetFramework
{
    extension(double)
    {
        public static bool IsFinite(double value) => !double.IsNaN(value) && !double.IsInfinity(value);
    }

    extension(Environment)
    {
        /// <summary>Milliseconds from a monotonic clock, as the remote window compares them.</summary>
        public static long TickCount64 => Stopwatch.GetTimestamp() / (Stopwatch.Frequency / 1000);
    }

    extension(Application)
    {
        /// <summary>.NET Framework takes its DPI mode from the application manifest, so none is set here.</summary>
        public static bool SetHighDpiMode(HighDpiMode mode) => false;
    }
}

namespace System.Windows.Forms
{
    enum HighDpiMode { DpiUnaware, SystemAware, PerMonitor, PerMonitorV2, DpiUnawareGdiScaled }
}
#endif
