namespace ObneFen.Cloud.Client.Bootstrap;

/// <summary>
/// The agent launch (<c>--agent &lt;value&gt;</c>): a headless run of the client runtime, as the background mode runs it,
/// outside the supervisor and the single-instance lock.
/// </summary>
internal sealed class ClientAgentModeRunner
{
    private readonly IReadOnlyDictionary<string, string> _cliOverrides;

    public ClientAgentModeRunner(IReadOnlyDictionary<string, string> cliOverrides)
    {
        _cliOverrides = cliOverrides;
    }

    /// <summary>Runs until stopped; returns the background run's exit code.</summary>
    public Task<int> RunAsync()
    {
        return new ClientBackgroundModeRunner(_cliOverrides).RunAsync();
    }
}
