using System.Diagnostics;

namespace ObneFen.Common.Settings;

/// <summary>
/// Debug trace of UI actions.
/// </summary>
public static class DebugLogger
{
    /// <summary>
    /// Writes one trace line naming the action and where it came from.
    /// </summary>
    public static void LogToggle(string action, string file, string member)
    {
        Debug.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {action} ({file}, {member})");
    }
}
