using System.Runtime.InteropServices;

namespace Horizon.PerformanceTracker
{
    /// <summary>
    /// Windows functions that the program calls.
    /// </summary>
    internal static class WindowsAPI
    {
        [DllImport("user32.dll")]
        internal static extern int GetSystemMetrics(int index);
    }
}
