using Xunit;
using ObneFen.Cloud.Client.Bootstrap;

namespace OmnibusCloud.Tests.Start;

/// <summary>The default launch's supervisor, run over a shell-script child that records its runs and arguments.</summary>
public sealed class SupervisorTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("supervisor-").FullName;

    public void Dispose() => Directory.Delete(folder, true);

    private async Task<(int ExitCode, string[] Runs)> SuperviseAsync(string perRun)
    {
        string log = Path.Combine(folder, "runs");
        // Each run appends its arguments as one line; $n is the 1-based number of this run.
        string script = $"echo \"$*\" >> '{log}'; n=$(wc -l < '{log}'); {perRun}";
        var runner = new ClientSupervisorModeRunner(["--launch-mode", "desktop"], "/bin/sh", ["-c", script, "child"]);

        int exitCode = await runner.RunAsync().WaitAsync(TimeSpan.FromSeconds(30));

        return (exitCode, File.ReadAllLines(log));
    }

    [Fact]
    public async Task Restarts_a_child_that_exits_10_and_stops_after_0()
    {
        var (exitCode, runs) = await SuperviseAsync("[ $n -lt 3 ] && exit 10; exit 0");

        Assert.Equal(0, exitCode);
        Assert.Equal(3, runs.Length);
        Assert.All(runs, run => Assert.Equal(
            $"--launch-mode desktop {ClientBootstrapOptions.SUPERVISOR_MODE} {ClientSupervisorModeRunner.SUPERVISOR_MODE_VALUE} --supervisor-pid {Environment.ProcessId}", run));
    }

    [Fact]
    public async Task The_exit_intent_the_shell_writes_is_resolved_by_the_supervisor()
    {
        // The child writes its intent the way the shell does: under the pid it was given, with the shell's words.
        string restart = Path.Combine(folder, "restart");
        string quit = Path.Combine(folder, "quit");
        File.WriteAllText(restart, ClientExitIntentReasons.ControllerUpdate);
        File.WriteAllText(quit, ClientExitIntentReasons.Requested);
        string intentPath = ClientExitIntent.ResolvePath(Environment.ProcessId);
        Directory.CreateDirectory(Path.GetDirectoryName(intentPath)!);

        // Run 1 exits 0 asking for a restart; run 2 exits 10 asking to quit.
        var (exitCode, runs) = await SuperviseAsync($"[ $n -eq 1 ] && {{ cp '{restart}' '{intentPath}'; exit 0; }}; cp '{quit}' '{intentPath}'; exit 10");

        Assert.Equal(0, exitCode);
        Assert.Equal(2, runs.Length);
        string[] arguments = runs[0].Split(' ');
        var overrides = new Dictionary<string, string> { [arguments[^2]] = arguments[^1] };
        Assert.Equal(Environment.ProcessId, ClientExitIntent.ParseSupervisorPid(overrides));
    }

    [Fact]
    public async Task A_child_that_exits_as_a_duplicate_is_not_restarted()
    {
        var (exitCode, runs) = await SuperviseAsync("exit 1");

        Assert.Equal(1, exitCode);
        Assert.Single(runs);
    }
}
