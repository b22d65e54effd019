/*
 * Init-only record of the client's background state at one moment: platform, launch mode, runtime,
 * connection and client status each paired with display text, last issue, and shutdown flags.
 * Every string defaults to empty, so none starts null.
 */
namespace ObneFen.Cloud.Client.Bootstrap;

internal sealed class ClientBackgroundDiagnosticsSnapshot
{
    /// <summary>
    /// No default is set, so it holds DateTime.MinValue unless an initializer assigns it.
    /// </summary>
    public DateTime TimestampUtc { get; init; }
    public string PlatformName { get; init; } = string.Empty;
    public string LaunchMode { get; init; } = string.Empty;
    public string RuntimeState { get; init; } = string.Empty;
    public string RuntimeStateText { get; init; } = string.Empty;
    public string ConnectionState { get; init; } = string.Empty;
    public string ConnectionStateText { get; init; } = string.Empty;
    public string ClientStatus { get; init; } = string.Empty;
    public string ClientStatusText { get; init; } = string.Empty;
    public string LastIssue { get; init; } = string.Empty;
    public bool SupportsHeadlessBackgroundMode { get; init; }
    public bool ShutdownRequested { get; init; }
    public string ShutdownReason { get; init; } = string.Empty;
}
