using System;
using System.IO;
using System.Runtime.InteropServices;

namespace ObneFen.Cloud.Client.Update;

/// <summary>
/// Determines the installation track from where the running .NET runtime lives.
/// A runtime under the application directory means a self-contained build. Any other
/// location means the shared runtime is used.
/// This decides which update asset the feed serves.
/// </summary>
public static class InstallTrack
{
    /// <summary>
    /// True when the app runs a self-contained runtime from its own directory.
    /// </summary>
    public static bool IsSelfContained()
    {
        // Any failure to resolve the runtime location falls back to the self-contained track, as
        // does an empty runtime directory.
        try
        {
            string? runtimeDir = RuntimeEnvironment.GetRuntimeDirectory();
            if (string.IsNullOrEmpty(runtimeDir))
                return true;

            string runtime = Normalize(runtimeDir);
            string baseDir = Normalize(AppContext.BaseDirectory);
            // Both paths are made absolute and stripped of a trailing separator first, so a
            // runtime at the application directory itself or below it matches regardless of letter
            // case.
            return runtime.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            return true;
        }
    }

    private static string Normalize(string path)
    {
        return Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));
    }
}
