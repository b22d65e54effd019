using System.Net.Http.Json;
using System.Text.Json;
using CloudStandIn;
using Microsoft.AspNetCore.Builder;
using ObneFen.Cloud.Auth;
using ObneFen.Cloud.Auth.Sessions;
using ObneFen.Cloud.Client.Bootstrap;
using ObneFen.Cloud.Client.Runtime;
using OmnibusCloud.Tests.Auth;
using Serilog;

namespace OmnibusCloud.Tests.Host;

/// <summary>
/// One run of the client against the in-process stand-in: private data folders (through the XDG
/// variables the client's per-user folders follow), the stand-in serving a copy of the sample
/// controller archive, and the command-line overrides the client is started with.
/// </summary>
public sealed class HostRun : IAsyncDisposable
{
    private static readonly string[] FolderVariables = ["XDG_CONFIG_HOME", "XDG_DATA_HOME"];

    private readonly Dictionary<string, string?> savedVariables = new();
    private WebApplication app = null!;

    public string Root { get; } = Directory.CreateTempSubdirectory("host-tests").FullName;

    public string Url { get; private set; } = null!;

    public string CatalogFolder => Path.Combine(Root, "catalog");

    public HttpClient Http { get; } = new();

    public Dictionary<string, string> Overrides { get; } = new(StringComparer.OrdinalIgnoreCase);

    public static async Task<HostRun> StartAsync(bool signedIn)
    {
        var run = new HostRun();
        foreach (string variable in FolderVariables)
            run.SetVariable(variable, Directory.CreateDirectory(Path.Combine(run.Root, variable)).FullName);

        Directory.CreateDirectory(run.CatalogFolder);
        File.Copy(Path.Combine(AppContext.BaseDirectory, "SampleController", "ObneFen.Controller.Sample.zip"),
            Path.Combine(run.CatalogFolder, "ObneFen.Controller.Sample.zip"));

        int port = TestSignIn.FreePort();
        run.app = StandInServer.Build(["--port", port.ToString(), "--controllers", run.CatalogFolder, "--blobs", Path.Combine(run.Root, "blobs")]);
        await run.app.StartAsync();
        run.Url = $"http://127.0.0.1:{port}";

        run.Overrides["--ServerUrl"] = run.Url + "/gateway";
        run.Overrides["--IdentityUrl"] = run.Url;
        run.Overrides["--OidcClientId"] = TestSignIn.ClientId;
        run.Overrides["--ControllerStoragePath"] = Path.Combine(run.Root, "controllers");
        run.Overrides["--ActivityTempDirectory"] = Path.Combine(run.Root, "activity-temp");
        run.Overrides["--AutoUpdateOnConnectFailure"] = "false";

        if (signedIn)
        {
            TokenService tokens = await TestSignIn.LoginAsync(run.Url);
            tokens.SaveSession(SessionPolicy.Persistent, new SessionStore(Path.Combine(ClientRuntimeBootstrap.UserDataDirectory, "session.dat"), Log.Logger));
        }

        return run;
    }

    /// <summary>Sets a process variable for this run; disposing the run puts the first value back.</summary>
    public void SetVariable(string variable, string? value)
    {
        savedVariables.TryAdd(variable, Environment.GetEnvironmentVariable(variable));
        Environment.SetEnvironmentVariable(variable, value);
    }

    public ClientRuntimeHost CreateHost() => new ClientRuntimeBootstrap(Overrides).CreateHost();

    /// <summary>What the stand-in holds of the (only) client.</summary>
    public async Task<JsonElement?> ClientAsync()
    {
        JsonElement clients = await Http.GetFromJsonAsync<JsonElement>(Url + "/standin/clients");
        return clients.GetArrayLength() > 0 ? clients[0] : null;
    }

    /// <summary>Polls the stand-in's client record until the condition holds (or 60 s pass).</summary>
    public async Task<JsonElement> WaitForClientAsync(Func<JsonElement, bool> condition)
    {
        DateTime deadline = DateTime.UtcNow.AddSeconds(60);
        while (true)
        {
            if (await ClientAsync() is { } client && condition(client))
                return client;

            if (DateTime.UtcNow > deadline)
                throw new TimeoutException("The stand-in never saw the expected client state: " + (await ClientAsync()));

            await Task.Delay(250);
        }
    }

    /// <summary>Pushes a SampleSum task (a + b into sum) and returns its task id.</summary>
    public async Task<Guid> PushSumAsync(double a, double b, int delayMilliseconds = 0)
    {
        var request = new
        {
            Activity = new { Type = "SumActivity", Properties = new { Left = "a", Right = "b", Result = "sum", DelayMilliseconds = delayMilliseconds } },
            Pool = new object[] { new { Type = "WitVariableObject", Name = "a", Value = a }, new { Type = "WitVariableObject", Name = "b", Value = b } },
            ReturnVariables = new[] { "sum" }
        };
        using HttpResponseMessage response = await Http.PostAsJsonAsync(Url + "/standin/tasks", request);
        response.EnsureSuccessStatusCode();
        return (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("taskId").GetGuid();
    }

    /// <summary>The stand-in's record of a task, once it completed (or after the wait).</summary>
    public Task<JsonElement> TaskAsync(Guid taskId, int waitSeconds = 60) =>
        Http.GetFromJsonAsync<JsonElement>($"{Url}/standin/tasks/{taskId}?waitSeconds={waitSeconds}");

    public async ValueTask DisposeAsync()
    {
        await app.DisposeAsync();
        Http.Dispose();
        foreach (var (variable, value) in savedVariables)
            Environment.SetEnvironmentVariable(variable, value);

        try
        {
            Directory.Delete(Root, true);
        }
        catch (IOException)
        {
            // A file still held by a closing logger; the temp folder is left behind.
        }
    }
}
