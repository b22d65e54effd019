using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using CloudStandIn;
using Microsoft.AspNetCore.Builder;
using ObneFen.Cloud.Client.Bootstrap;
using ObneFen.Cloud.Client.Runtime;
using ObneFen.Cloud.Client.Shell;
using ObneFen.Cloud.Client.ViewModels;
using OmnibusCloud.Tests.Auth;
using Xunit;

namespace OmnibusCloud.Tests.Views;

/// <summary>
/// The window tests change the process environment (user folders, desktop session, the
/// browser on PATH), so they run alone.
/// </summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public sealed class ShellCollection
{
    public const string Name = "desktop shell";
}

/// <summary>
/// A desktop client as the program starts it: the stand-in on a free loopback port,
/// <see cref="ClientRuntimeBootstrap"/> building the host, and <see cref="ClientDesktopShell"/>
/// over it. The user's folders live in a temporary home, and the "browser" on PATH follows the
/// authorize redirect as a browser would. Create and dispose on the UI thread.
/// </summary>
internal sealed class ShellClient : IAsyncDisposable
{
    private static readonly string[] EnvironmentNames = ["XDG_CONFIG_HOME", "XDG_DATA_HOME", "DESKTOP_SESSION", "PATH"];

    /// <summary>Every window opened since the tests started (the lifetime tracks none unless it runs).</summary>
    private static readonly List<Window> OpenedWindows = [];

    static ShellClient()
    {
        Window.WindowOpenedEvent.AddClassHandler<Window>((window, _) => OpenedWindows.Add(window));
    }

    private readonly Dictionary<string, string?> savedEnvironment = new();
    private readonly WebApplication standIn;
    private readonly bool ownsStandIn;

    private ShellClient(string home, WebApplication standIn, string url, bool ownsStandIn)
    {
        Home = home;
        this.standIn = standIn;
        this.ownsStandIn = ownsStandIn;
        Url = url;

        foreach (var name in EnvironmentNames)
            savedEnvironment[name] = Environment.GetEnvironmentVariable(name);

        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, "config"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, "data"));
        Environment.SetEnvironmentVariable("DESKTOP_SESSION", "test");
        Environment.SetEnvironmentVariable("PATH", Path.Combine(home, "bin") + Path.PathSeparator + savedEnvironment["PATH"]);

        Desktop = new ClassicDesktopStyleApplicationLifetime { ShutdownMode = ShutdownMode.OnExplicitShutdown };
        Host = new ClientRuntimeBootstrap(new Dictionary<string, string>
        {
            ["--ServerUrl"] = url,
            ["--IdentityUrl"] = url,
            ["--OidcClientId"] = TestSignIn.ClientId,
            ["--ControllerStoragePath"] = Path.Combine(home, "controllers"),
            ["--ActivityTempDirectory"] = Path.Combine(home, "temp"),
            ["--ShowAuthAdvancedOptions"] = "true"
        }).CreateHost();
        Shell = new ClientDesktopShell(Desktop, Host);
    }

    public string Home { get; }

    public string Url { get; }

    public WebApplication StandIn => standIn;

    public ClassicDesktopStyleApplicationLifetime Desktop { get; }

    public ClientRuntimeHost Host { get; }

    public ClientDesktopShell Shell { get; }

    public ApplicationViewModel App => Host.ApplicationViewModel;

    /// <summary>
    /// Starts a client with a new home (or <paramref name="home"/> of an earlier one) against a
    /// new stand-in (or <paramref name="standIn"/>), and lets it take its first state.
    /// </summary>
    public static async Task<ShellClient> StartAsync(string? home = null, (WebApplication App, string Url)? standIn = null)
    {
        home ??= Directory.CreateTempSubdirectory("views-home").FullName;
        WriteBrowser(Path.Combine(home, "bin"));

        bool ownsStandIn = standIn is null;
        var (app, url) = standIn ?? await StartStandInAsync(home);
        var client = new ShellClient(home, app, url, ownsStandIn);

        await client.Host.StartInitialSessionAsync(CancellationToken.None);
        return client;
    }

    /// <summary>
    /// The stand-in on a free loopback port, its catalogue holding the sample controller's archive.
    /// </summary>
    private static async Task<(WebApplication App, string Url)> StartStandInAsync(string home)
    {
        var catalog = Directory.CreateDirectory(Path.Combine(home, "catalog")).FullName;
        const string archive = "ObneFen.Controller.Sample.zip";
        File.Copy(Path.Combine(AppContext.BaseDirectory, "SampleController", archive), Path.Combine(catalog, archive), true);

        int port = TestSignIn.FreePort();
        var app = StandInServer.Build(["--port", port.ToString(), "--controllers", catalog, "--blobs", Path.Combine(home, "blobs")]);
        await app.StartAsync();
        return (app, $"http://127.0.0.1:{port}");
    }

    /// <summary>The window of type <typeparamref name="T"/> the shell has open, if any.</summary>
    public static T? Window<T>() where T : Window => OpenedWindows.OfType<T>().LastOrDefault(w => w.IsVisible);

    /// <summary>Waits on the UI thread until <paramref name="condition"/> holds.</summary>
    public static async Task Until(Func<bool> condition, int seconds = 30)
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
    /// A browser stand-in for xdg-open: fetches the authorize URL and follows its redirect to the
    /// client's loopback callback.
    /// </summary>
    private static void WriteBrowser(string folder)
    {
        Directory.CreateDirectory(folder);
        var path = Path.Combine(folder, "xdg-open");
        File.WriteAllText(path, "#!/bin/sh\nexec curl -s -L -o /dev/null \"$1\"\n");
        File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
    }

    /// <summary>
    /// The shell goes first, so closing its windows afterwards does not ask the process to exit.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        Shell.Dispose();
        foreach (var window in OpenedWindows.Where(w => w.IsVisible).ToList())
            window.Close();
        OpenedWindows.Clear();

        await Host.StopRuntimeIfStartedAsync();

        if (ownsStandIn)
            await standIn.DisposeAsync();

        foreach (var (name, value) in savedEnvironment)
            Environment.SetEnvironmentVariable(name, value);
    }
}
