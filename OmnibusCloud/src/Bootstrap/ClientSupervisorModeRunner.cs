using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ObneFen.Cloud.Client.Bootstrap;

/// <summary>
/// The default launch: runs the same program as its direct child (marked as supervised and given this process id),
/// waits for it, and relaunches it while it asks for a restart (exit code 10 or the "restart" exit intent). Stop
/// signals received here are passed on to the child.
/// </summary>
internal sealed class ClientSupervisorModeRunner
{
    /// <summary>Value of <see cref="ClientBootstrapOptions.MODE"/> for a process already run by a supervisor of its own,
    /// so it does not start another.</summary>
    public const string MODE_VALUE = "supervisor";

    /// <summary>Value of <see cref="ClientBootstrapOptions.SUPERVISOR_MODE"/> this runner gives its child.</summary>
    public const string SUPERVISOR_MODE_VALUE = "supervised";

    private readonly string[] _args;
    private readonly string _childFileName;
    private readonly IReadOnlyList<string> _childLeadingArguments;
    private Process? _child;
    private volatile bool _stopRequested;

    public ClientSupervisorModeRunner(string[] args, IReadOnlyDictionary<string, string> cliOverrides)
        : this(args, ResolveOwnCommand(out var leadingArguments), leadingArguments)
    {
    }

    /// <summary>Supervises <paramref name="childFileName"/> started with <paramref name="childLeadingArguments"/> before the launch arguments.</summary>
    internal ClientSupervisorModeRunner(string[] args, string childFileName, IReadOnlyList<string> childLeadingArguments)
    {
        _args = args;
        _childFileName = childFileName;
        _childLeadingArguments = childLeadingArguments;
    }

    /// <summary>Runs the child until it exits without asking for a restart; returns its resolved exit code.</summary>
    public async Task<int> RunAsync()
    {
        int supervisorPid = Environment.ProcessId;
        List<PosixSignalRegistration> registrations = [];

        if (!OperatingSystem.IsWindows())
        {
            registrations.Add(PosixSignalRegistration.Create(PosixSignal.SIGTERM, ForwardSignal));
            registrations.Add(PosixSignalRegistration.Create(PosixSignal.SIGINT, ForwardSignal));
            registrations.Add(PosixSignalRegistration.Create(PosixSignal.SIGHUP, ForwardSignal));
        }

        try
        {
            while (true)
            {
                // A stale intent from an earlier child of a reused pid must not decide this run.
                ClientExitIntent.ReadAndClear(supervisorPid);

                using Process child = StartChild(supervisorPid);
                _child = child;

                await child.WaitForExitAsync();
                _child = null;

                string? intent = ClientExitIntent.ReadAndClear(supervisorPid);
                int exitCode = ClientExitIntent.ResolveExitCode(child.ExitCode, intent);

                // Only a restart request relaunches; a stop signal received meanwhile ends supervision.
                if (exitCode != ClientExitCodes.RestartToApplyUpdate || _stopRequested)
                {
                    return exitCode == ClientExitCodes.RestartToApplyUpdate ? ClientExitCodes.CleanQuit : exitCode;
                }
            }
        }
        finally
        {
            foreach (PosixSignalRegistration registration in registrations)
            {
                registration.Dispose();
            }
        }
    }

    private Process StartChild(int supervisorPid)
    {
        ProcessStartInfo start = new(_childFileName) { UseShellExecute = false };

        foreach (string argument in _childLeadingArguments)
        {
            start.ArgumentList.Add(argument);
        }

        foreach (string argument in _args)
        {
            start.ArgumentList.Add(argument);
        }

        start.ArgumentList.Add(ClientBootstrapOptions.SUPERVISOR_MODE);
        start.ArgumentList.Add(SUPERVISOR_MODE_VALUE);
        start.ArgumentList.Add(ClientLaunchSupervisor.EXIT_INTENT_SUPERVISOR_PID_ARG);
        start.ArgumentList.Add(supervisorPid.ToString());

        return Process.Start(start) ?? throw new InvalidOperationException($"Could not start {_childFileName}.");
    }

    /// <summary>Keeps this process alive and sends the same signal to the child, which shuts down and writes its intent.</summary>
    private void ForwardSignal(PosixSignalContext context)
    {
        context.Cancel = true;
        _stopRequested = true;

        Process? child = _child;
        int number = context.Signal switch
        {
            PosixSignal.SIGHUP => 1,
            PosixSignal.SIGINT => 2,
            _ => 15
        };

        if (child is not null)
        {
            try
            {
                kill(child.Id, number);
            }
            catch
            {
                // The child may already be gone.
            }
        }
    }

    /// <summary>The running executable; when run through the dotnet host, the host with the entry assembly.</summary>
    private static string ResolveOwnCommand(out IReadOnlyList<string> leadingArguments)
    {
        string processPath = Environment.ProcessPath ?? throw new InvalidOperationException("The running executable path is unavailable.");
        string? entryAssembly = Assembly.GetEntryAssembly()?.Location;

        leadingArguments = string.Equals(Path.GetFileNameWithoutExtension(processPath), "dotnet", StringComparison.OrdinalIgnoreCase)
            && !string.IsNullOrEmpty(entryAssembly)
                ? [entryAssembly]
                : [];

        return processPath;
    }

    [DllImport("libc", EntryPoint = "kill", SetLastError = true)]
    private static extern int kill(int pid, int signal);
}
