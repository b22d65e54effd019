namespace ObneFen.Common.Platform;

/// <summary>
/// Resolves the <see cref="PlatformKind"/> of the running process.
/// </summary>
public static class PlatformKindResolver
{
    /// <summary>
    /// The platform of the running process.
    /// </summary>
    public static PlatformKind Current
    {
        get
        {
            if (OperatingSystem.IsWindows())
                return PlatformKind.Windows;

            if (OperatingSystem.IsLinux())
                return PlatformKind.Linux;

            // MacCatalyst reports as macOS too, so both land on OsX.
            if (OperatingSystem.IsMacOS())
                return PlatformKind.OsX;

            return PlatformKind.Unknown;
        }
    }
}
