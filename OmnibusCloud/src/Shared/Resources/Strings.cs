namespace ObneFen.Cloud.Client.Shared.Resources;

/// <summary>
/// Log message templates shared by the runtime's background tasks.
/// </summary>
internal static class Strings
{
    /// <summary>Arguments: task name, interval in seconds.</summary>
    public const string LogTimerStarted = "Scheduled task {TaskName} started (every {IntervalSeconds} s)";

    /// <summary>Argument: task name.</summary>
    public const string LogTimerStopped = "Scheduled task {TaskName} stopped";

    /// <summary>Argument: task name.</summary>
    public const string LogTimerTaskFailed = "Scheduled task {TaskName} failed";
}
