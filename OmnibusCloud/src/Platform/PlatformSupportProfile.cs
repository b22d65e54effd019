using ObneFen.Common.Platform;

namespace ObneFen.Cloud.Client.Platform;

/// <summary>
/// What the running platform supports, shown in diagnostics.
/// </summary>
public sealed class PlatformSupportProfile
{
    internal PlatformSupportProfile(PlatformKind kind)
    {
        Kind = kind;
    }

    internal PlatformKind Kind { get; }

    /// <summary>Display name of the platform.</summary>
    public string PlatformName => Kind.ToString();

    /// <summary>Whether the runtime can run without any UI (background mode).</summary>
    public bool SupportsHeadlessBackgroundMode => Kind != PlatformKind.Unknown;
}
