namespace ObneFen.Cloud.Client.Bootstrap;

/// <summary>
/// Command-line options that pick how this process runs; each is a <c>--name value</c> pair.
/// </summary>
internal static class ClientBootstrapOptions
{
    /// <summary>Run mode: <c>update</c> (<see cref="ClientUpdaterModeRunner.MODE_VALUE"/>) or
    /// <see cref="ClientSupervisorModeRunner.MODE_VALUE"/> to run without a supervisor.</summary>
    public const string MODE = "--mode";

    /// <summary>Marks a child started by the supervisor (value <see cref="ClientSupervisorModeRunner.SUPERVISOR_MODE_VALUE"/>).</summary>
    public const string SUPERVISOR_MODE = "--supervisor-mode";
}
