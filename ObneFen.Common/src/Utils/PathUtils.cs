using System.Reflection;

namespace ObneFen.Common.Utils;

public static class PathUtils
{
    /// <summary>
    /// Appends a relative path to a path.
    /// </summary>
    public static string AppendPath(string path, string relativePath) => Path.Combine(path, relativePath);

    /// <summary>
    /// The folder an assembly was loaded from; the application folder for an assembly loaded without a file.
    /// </summary>
    public static string AssemblyDirectory(Assembly assembly)
    {
        var location = assembly.Location;

        return string.IsNullOrEmpty(location) ? AppContext.BaseDirectory : Path.GetDirectoryName(location)!;
    }
}
