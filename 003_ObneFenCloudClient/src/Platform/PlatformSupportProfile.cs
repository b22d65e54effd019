using ObneFen.Cloud.Client.Bootstrap;

namespace ObneFen.Cloud.Client.Platform;

/// <summary>
/// What the running platform supports, shown in diagnostics.
/// </summary>
public sealed class PlatformSupportProfile
{
    internal PlatformSupportProfile(ClientPlatformKind kind)
    {
        Kind = kind;
    }

    internal ClientPlatformKind Kind { get; }

    /// <summary>Display name of the platform.</summary>
    public string PlatformName => Kind.ToString();

    /// <summary>Whether the runtime can run without any UI (background mode).</summary>
    public bool SupportsHeadlessBackgroundMode => Kind != ClientPlatformKind.Unknown;

    internal static PlatformSupportProfile Detect()
    {
        ClientPlatformKind kind = OperatingSystem.IsWindows() ? ClientPlatformKind.Windows
            : OperatingSystem.IsLinux() ? ClientPlatformKind.Linux
            : OperatingSystem.IsMacOS() ? ClientPlatformKind.MacOS
            : ClientPlatformKind.Unknown;

        return new PlatformSupportProfile(kind);
    }
}
