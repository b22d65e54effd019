namespace ObneFen.Cloud.Client.Bootstrap;

/// <summary>
/// Exit intents the shell writes for the supervisor; the words <see cref="ClientExitIntent.ResolveExitCode"/> knows.
/// </summary>
internal static class ClientExitIntentReasons
{
    /// <summary>Restart (exit 10), e.g. after a controller update.</summary>
    public const string ControllerUpdate = ClientExitIntent.RESTART;

    /// <summary>A requested exit (exit 0).</summary>
    public const string Requested = ClientExitIntent.QUIT;
}
