/*
 * Routes each start of the process to one run mode, chosen from "--flag value" pairs on the
 * command line. Agent, updater and supervisor runs end the process with their runner's exit code.
 * Only a process already in supervisor mode, or marked as started by the supervisor, goes on to
 * take the named mutex. If the mutex is already held, a second launch either exits, hands its
 * intent to the running instance over IPC, or carries on marked as a duplicate. Otherwise it
 * starts the background runner or the Avalonia desktop UI.
 */
using Avalonia;

using ObneFen.Cloud.Client.Bootstrap;
using ObneFen.Cloud.Client.Shell.SecondLaunch;

namespace ObneFen.Cloud.Client;

internal sealed class Program
{
    internal const string MUTEX_NAME = "ObneFen.Cloud.Client";
    private static Dictionary<string, string> cliOverrides = new();

    /// <summary>
    /// True when the mutex was already held and no intent reached the running instance, yet this
    /// process still went on to start.
    /// </summary>
    public static bool IsDuplicateInstance { get; private set; }

    internal static Dictionary<string, string> CliOverrides => cliOverrides;

    internal static int RequestedExitCode { get; set; }

    [STAThread]
    public static void Main(string[] args)
    {
        // Parsed first so that every branch below reads the same pairs. The field is replaced, not
        // merged.
        cliOverrides = ParseSimpleOverrides(args);

        ClientUserFolders.EnsureExist();

        // The flag's presence alone selects agent mode, but the parser records "--agent" only when
        // a value follows it, as in "--agent 1".
        if (CliOverrides.ContainsKey("--agent"))
        {
            var agentRunner = new ClientAgentModeRunner(CliOverrides);

            Environment.Exit(agentRunner.RunAsync().GetAwaiter().GetResult());
            return;
        }

        if (CliOverrides.TryGetValue(ClientBootstrapOptions.MODE, out var updaterMode)
            && string.Equals(updaterMode, ClientUpdaterModeRunner.MODE_VALUE, StringComparison.OrdinalIgnoreCase))
        {
            var updaterRunner = new ClientUpdaterModeRunner(CliOverrides);

            Environment.Exit(updaterRunner.RunAsync().GetAwaiter().GetResult());
            return;
        }

        // Checked after the agent and updater modes, so those two never pass through the
        // supervisor. The supervisor runner also receives the raw args.
        if (ShouldDispatchThroughSupervisor(CliOverrides))
        {
            var supervisorRunner = new ClientSupervisorModeRunner(args, CliOverrides);

            Environment.Exit(supervisorRunner.RunAsync().GetAwaiter().GetResult());
            return;
        }

        var launchMode = ClientRuntimeBootstrap.ResolveRequestedLaunchMode(CliOverrides);
        var mutex = ClientInstanceMutex.Create(MUTEX_NAME, out var isNewInstance);

        try
        {
            if (isNewInstance == false)
            {
                // A second background launch exits with an error; any other
                // second launch forwards its intent to the running instance.
                if (launchMode == ClientLaunchMode.Background)
                {
                    Console.Error.WriteLine(
                        $"Another instance of {MUTEX_NAME} is already running. Shutting down.");
                    Environment.Exit(1);
                    return;
                }

                var intent = ClientRuntimeBootstrap.ResolveSecondLaunchIntent(CliOverrides);

                if (intent != ClientSecondLaunchIntent.None)
                {
                    var delivered = ClientSecondLaunchIpcClient.TrySendAsync(
                        intent,
                        CancellationToken.None).GetAwaiter().GetResult();

                    if (delivered)
                    {
                        return;
                    }

                    // Fall through if delivery failed.
                }

                // Reached when the intent is None or delivery failed. The UI or background run
                // below still starts.
                IsDuplicateInstance = true;
            }

            if (launchMode == ClientLaunchMode.Background)
            {
                var backgroundRunner = new ClientBackgroundModeRunner(CliOverrides);

                Environment.Exit(backgroundRunner.RunAsync().GetAwaiter().GetResult());
                return;
            }

            BuildAvaloniaApp()
                .StartWithClassicDesktopLifetime(args);
        }
        finally
        {
            // The null-conditional covers a Create call that returns no mutex.
            mutex?.Dispose();
        }
    }

    public static AppBuilder BuildAvaloniaApp()
    {
        return AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace();
    }

    // Dispatch through the supervisor unless this process already runs in
    // supervisor mode or was started by the supervisor.
    private static bool ShouldDispatchThroughSupervisor(IReadOnlyDictionary<string, string> overrides)
    {
        if (overrides.TryGetValue(ClientBootstrapOptions.MODE, out var mode)
            && string.Equals(mode, ClientSupervisorModeRunner.MODE_VALUE, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // Either marker is enough on its own to keep the process out of supervisor dispatch. Both
        // values are compared ignoring case.
        if (overrides.TryGetValue(ClientBootstrapOptions.SUPERVISOR_MODE, out var supervisorMode)
            && string.Equals(supervisorMode, ClientSupervisorModeRunner.SUPERVISOR_MODE_VALUE, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        return true;
    }

    private static Dictionary<string, string> ParseSimpleOverrides(string[] args)
    {
        // Lightweight parse used by Main to collect the flag/value pairs
        // the orchestration above depends on.
        var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // Stops one short of the end because each flag takes the next argument as its value, so a
        // flag in the last position is never recorded.
        for (var i = 0; i < args.Length - 1; i++)
        {
            // A flag followed by another flag is dropped, and a later repeat overwrites an earlier
            // one. Keys ignore case, so ["--Mode","a","--mode","b","--x"] yields a single entry
            // with the value "b".
            if (args[i].StartsWith("--") && !args[i + 1].StartsWith("--"))
            {
                result[args[i]] = args[i + 1];
            }
        }

        return result;
    }
}
