namespace ObneFen.Common.Platform;

/// <summary>
/// Operating-system family the process runs on. Unknown covers any system not listed.
/// </summary>
public enum PlatformKind
{
    Unknown,
    Windows,
    Linux,
    OsX
}
