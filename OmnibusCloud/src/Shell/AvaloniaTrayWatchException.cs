namespace ObneFen.Cloud.Client.Shell;

/// <summary>
/// Lets callers tell a known teardown cancellation apart from real failures.
/// </summary>
internal static class AvaloniaTrayWatchException
{
    /// <summary>
    /// Recognises the OperationCanceledException raised from inside the tray library during app teardown.
    /// </summary>
    public static bool IsKnown(Exception exception)
    {
        if (exception is not OperationCanceledException)
        {
            return false;
        }

        // A thrown exception always has a stack trace; a null trace only comes from one never
        // thrown, which then never matches.
        string stackTrace = exception.StackTrace ?? string.Empty;

        // Only an ordinal, case-sensitive substring check is made against the trace text.
        return stackTrace.Contains("AvaloniaUI.Tray", StringComparison.Ordinal);
    }
}
