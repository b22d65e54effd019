using ObneFen.Cloud.Client.Bootstrap;

namespace ObneFen.Cloud.Client.Shell;

/// <summary>
/// Exit intents the shell records for the supervisor; they are the words
/// <see cref="ClientExitIntent.ResolveExitCode"/> knows.
/// </summary>
internal static class ClientExitIntentReasons
{
    /// <summary>Restart (exit code 10) to pick up a controller update.</summary>
    public const string ControllerUpdate = ClientExitIntent.RESTART;

    /// <summary>Quit (exit code 0) as requested.</summary>
    public const string Requested = ClientExitIntent.QUIT;
}
