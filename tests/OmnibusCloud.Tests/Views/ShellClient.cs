using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using ObneFen.Cloud.Client.Runtime;
using ObneFen.Cloud.Client.Shell;
using ObneFen.Cloud.Client.ViewModels;
using ObneFen.Engine;
using OmnibusCloud.Tests.Engine;
using OmnibusCloud.Tests.Host;
using Xunit;

namespace OmnibusCloud.Tests.Views;

/// <summary>
/// The window tests change the process environment (user folders, desktop session, the
/// browser on PATH) and load the engine singleton, so they run alone.
/// </summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public sealed class ShellCollection
{
    public const string Name = "desktop shell";
}

/// <summary>
/// A desktop client as the program starts it: a <see cref="HostRun"/> (stand-in with the sample
/// controller, private user folders), the host as the bootstrap builds it and
/// <see cref="ClientDesktopShell"/> over it, in a desktop session whose "browser" follows the
/// authorize redirect as a browser would. Create and dispose on the UI thread.
/// </summary>
internal sealed class ShellClient : IAsyncDisposable
{
    /// <summary>Every window opened since the tests started (the lifetime tracks none unless it runs).</summary>
    private static readonly List<Window> OpenedWindows = [];

    static ShellClient()
    {
        Avalonia.Controls.Window.WindowOpenedEvent.AddClassHandler<Window>((window, _) => OpenedWindows.Add(window));
    }

    private ShellClient(HostRun run)
    {
        Run = run;

        string bin = Directory.CreateDirectory(Path.Combine(run.Root, "bin")).FullName;
        string browser = Path.Combine(bin, "xdg-open");
        File.WriteAllText(browser, "#!/bin/sh\nexec curl -s -L -o /dev/null \"$1\"\n");
        File.SetUnixFileMode(browser, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

        run.SetVariable("DESKTOP_SESSION", "test");
        run.SetVariable("PATH", bin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        run.Overrides["--ShowAuthAdvancedOptions"] = "true";

        Desktop = new ClassicDesktopStyleApplicationLifetime { ShutdownMode = ShutdownMode.OnExplicitShutdown };
        Host = run.CreateHost();
        Shell = new ClientDesktopShell(Desktop, Host);
    }

    public HostRun Run { get; }

    public ClassicDesktopStyleApplicationLifetime Desktop { get; }

    public ClientRuntimeHost Host { get; }

    public ClientDesktopShell Shell { get; }

    public ApplicationViewModel App => Host.ApplicationViewModel;

    /// <summary>Starts a client with no stored session and lets it take its first state.</summary>
    public static async Task<ShellClient> StartAsync()
    {
        var client = new ShellClient(await HostRun.StartAsync(signedIn: false));
        await client.Host.StartInitialSessionAsync(CancellationToken.None);
        return client;
    }

    /// <summary>The visible window of type <typeparamref name="T"/> the shell opened last, if any.</summary>
    public static T? Window<T>() where T : Window => OpenedWindows.OfType<T>().LastOrDefault(w => w.IsVisible);

    /// <summary>Waits on the UI thread until <paramref name="condition"/> holds.</summary>
    public static async Task Until(Func<bool> condition, int seconds = 60)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > deadline)
                throw new TimeoutException("Condition not reached in time.");
            await Task.Delay(50);
        }
    }

    /// <summary>Signs in through the login window's command and waits for the runtime.</summary>
    public async Task LoginAsync()
    {
        App.LoginVm.LoginCommand.Execute(null);
        await Until(() => Host.State == ClientRuntimeHostState.Active);
    }

    /// <summary>
    /// The shell goes first, so closing its windows afterwards does not ask the process to exit;
    /// the engine gets the sample plug-in folder back, as the engine tests expect it.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        Shell.Dispose();
        foreach (var window in OpenedWindows.Where(w => w.IsVisible).ToList())
            window.Close();
        OpenedWindows.Clear();

        await Host.StopRuntimeIfStartedAsync();
        WitEngineNode.Instance.Reload(moduleFolder: EngineFixture.ModuleFolder);
        await Run.DisposeAsync();
    }
}
