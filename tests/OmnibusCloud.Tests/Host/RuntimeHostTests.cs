using System.Net.Http.Json;
using System.Text.Json;
using ObneFen.Cloud.Client.Bootstrap;
using ObneFen.Cloud.Client.Runtime;
using ObneFen.Cloud.Data.Client;
using ObneFen.Engine;
using OmnibusCloud.Tests.Auth;
using OmnibusCloud.Tests.Engine;
using Xunit;

namespace OmnibusCloud.Tests.Host;

/// <summary>
/// The host as <see cref="ClientRuntimeBootstrap"/> builds it, against the stand-in. These tests load
/// controllers into the <see cref="WitEngineNode"/> singleton, so they share the engine collection and
/// put the engine back as the engine tests expect it.
/// </summary>
[Collection(EngineCollection.Name)]
public sealed class RuntimeHostTests : IDisposable
{
    private const string SampleName = "ObneFen.Controller.Sample";

    public void Dispose() => WitEngineNode.Instance.Reload(moduleFolder: EngineFixture.ModuleFolder);

    private static bool HasSample(JsonElement client, string member) =>
        client.GetProperty(member).EnumerateArray().Any(e => e.ToString().Contains("Sample", StringComparison.Ordinal));

    [Fact]
    public async Task StoredSession_ReachesActive_LoadsReportsAndBenchmarksSample_AndRunsPushedTask()
    {
        await using HostRun run = await HostRun.StartAsync(signedIn: true);
        ClientRuntimeHost host = run.CreateHost();

        Assert.Equal(ClientRuntimeStartupResult.Started, await host.StartInitialSessionAsync(CancellationToken.None));
        Assert.True(host.State == ClientRuntimeHostState.Active, host.LastFailureText);

        JsonElement client = await run.WaitForClientAsync(c => HasSample(c, "loadedControllers") && HasSample(c, "benchmarkResults"));
        JsonElement benchmark = client.GetProperty("benchmarkResults")[0];
        Assert.Equal("SampleSum", benchmark.GetProperty("activityName").GetString());
        Assert.True(benchmark.GetProperty("rate").GetDouble() > 0);
        Assert.True(host.GetControllerReadinessSnapshot().Single().IsReadyForProcessingNow);

        JsonElement task = await run.TaskAsync(await run.PushSumAsync(2.5, 4));
        JsonElement outcome = task.GetProperty("outcome");
        Assert.True(outcome.GetProperty("success").GetBoolean(), outcome.ToString());
        JsonElement sum = outcome.GetProperty("returnedValues").EnumerateArray().Single();
        Assert.Equal("sum", sum.GetProperty("name").GetString());
        Assert.Equal(6.5, sum.GetProperty("value").GetDouble());

        await host.StopRuntimeIfStartedAsync();
        Assert.Equal(ClientRuntimeHostState.Stopped, host.State);
    }

    [Fact]
    public async Task Cancel_StopsALongTask()
    {
        await using HostRun run = await HostRun.StartAsync(signedIn: true);
        ClientRuntimeHost host = run.CreateHost();
        await host.StartInitialSessionAsync(CancellationToken.None);
        await run.WaitForClientAsync(c => HasSample(c, "loadedControllers") && HasSample(c, "benchmarkResults"));

        Guid taskId = await run.PushSumAsync(1, 2, delayMilliseconds: 60_000);
        for (DateTime end = DateTime.UtcNow.AddSeconds(30); host.ClientStatus != ClientStatus.Processing; await Task.Delay(100))
            Assert.True(DateTime.UtcNow < end, "The task never started.");
        using (var response = await run.Http.PostAsync(run.Url + "/standin/cancel",
                   JsonContent.Create(new { TaskId = taskId })))
            response.EnsureSuccessStatusCode();

        JsonElement task = await run.TaskAsync(taskId, waitSeconds: 20);
        Assert.True(task.GetProperty("completed").GetBoolean());
        Assert.False(task.GetProperty("outcome").GetProperty("success").GetBoolean());

        await host.StopRuntimeIfStartedAsync();
    }

    [Fact]
    public async Task ControllerRemovedFromCatalogue_IsRemovedLocally()
    {
        await using HostRun run = await HostRun.StartAsync(signedIn: true);
        ClientRuntimeHost host = run.CreateHost();
        await host.StartInitialSessionAsync(CancellationToken.None);
        await run.WaitForClientAsync(c => HasSample(c, "loadedControllers"));
        string storage = run.Overrides["--ControllerStoragePath"];
        Assert.Single(Directory.GetDirectories(storage));

        File.Delete(Path.Combine(run.CatalogFolder, SampleName + ".zip"));
        // One empty catalogue is taken for server lag; the second in a row is believed.
        await host.CheckControllersNowAsync();
        Assert.Single(host.GetControllerReadinessSnapshot());
        await host.CheckControllersNowAsync();

        Assert.Empty(host.GetControllerReadinessSnapshot());
        Assert.Empty(Directory.GetDirectories(storage));
        await run.WaitForClientAsync(c => c.GetProperty("loadedControllers").GetArrayLength() == 0);

        await host.StopRuntimeIfStartedAsync();
    }

    [Fact]
    public async Task WithoutSession_StopsAtAuthenticationRequired()
    {
        await using HostRun run = await HostRun.StartAsync(signedIn: false);
        ClientRuntimeHost host = run.CreateHost();

        Assert.Equal(ClientRuntimeStartupResult.AuthenticationRequired, await host.StartInitialSessionAsync(CancellationToken.None));
        Assert.Equal(ClientRuntimeHostState.AuthenticationRequired, host.State);
        Assert.Null(await run.ClientAsync());
    }

    [Fact]
    public async Task BackgroundRunner_ExitsOneWithoutSession()
    {
        await using HostRun run = await HostRun.StartAsync(signedIn: false);

        Assert.Equal(1, await new ClientBackgroundModeRunner(run.Overrides).RunAsync());
    }

    [Fact]
    public async Task BackgroundRunner_ExitsZeroWhenTheShutdownTriggerFileAppears()
    {
        await using HostRun run = await HostRun.StartAsync(signedIn: true);
        string trigger = Path.Combine(run.Root, "stop");
        string diagnostics = Path.Combine(run.Root, "diagnostics.json");
        run.Overrides[ClientRuntimeBootstrap.SHUTDOWN_TRIGGER_OPTION] = trigger;
        run.Overrides[ClientRuntimeBootstrap.DIAGNOSTICS_FILE_OPTION] = diagnostics;

        Task<int> exit = new ClientBackgroundModeRunner(run.Overrides).RunAsync();
        await run.WaitForClientAsync(c => c.GetProperty("connected").GetBoolean());
        Assert.Contains("\"Active\"", await File.ReadAllTextAsync(diagnostics));

        await File.WriteAllTextAsync(trigger, "");

        Assert.Equal(0, await exit.WaitAsync(TimeSpan.FromSeconds(30)));
        Assert.Contains("Shutdown trigger file detected", await File.ReadAllTextAsync(diagnostics));
    }

    [Fact]
    public async Task OutsideTheSchedule_PushedTaskIsRefused()
    {
        await using HostRun run = await HostRun.StartAsync(signedIn: true);
        TimeOnly later = TimeOnly.FromDateTime(DateTime.Now.AddHours(2));
        run.Overrides["--ScheduleData"] = JsonSerializer.Serialize(new[] { new { DayOfWeek = (DayOfWeek?)null, StartTime = later, EndTime = later.AddMinutes(30) } });
        ClientRuntimeHost host = run.CreateHost();
        await host.StartInitialSessionAsync(CancellationToken.None);
        await run.WaitForClientAsync(c => HasSample(c, "loadedControllers"));

        JsonElement outcome = (await run.TaskAsync(await run.PushSumAsync(1, 2))).GetProperty("outcome");
        Assert.False(outcome.GetProperty("success").GetBoolean());
        Assert.Equal(ClientStatus.Inactive, host.ClientStatus);

        await host.StopRuntimeIfStartedAsync();
    }

    [Fact]
    public async Task BackgroundRunner_ExitsOneWhenTheGatewayNeverAnswered()
    {
        await using HostRun run = await HostRun.StartAsync(signedIn: true);
        string trigger = Path.Combine(run.Root, "stop");
        string diagnostics = Path.Combine(run.Root, "diagnostics.json");
        run.Overrides["--ServerUrl"] = $"http://127.0.0.1:{TestSignIn.FreePort()}/gateway";
        run.Overrides[ClientRuntimeBootstrap.SHUTDOWN_TRIGGER_OPTION] = trigger;
        run.Overrides[ClientRuntimeBootstrap.DIAGNOSTICS_FILE_OPTION] = diagnostics;

        Task<int> exit = new ClientBackgroundModeRunner(run.Overrides).RunAsync();
        for (DateTime end = DateTime.UtcNow.AddSeconds(60); !File.Exists(diagnostics) || !(await File.ReadAllTextAsync(diagnostics)).Contains("\"Faulted\""); await Task.Delay(200))
            Assert.True(DateTime.UtcNow < end, "The host never reported Faulted.");
        await File.WriteAllTextAsync(trigger, "");

        Assert.Equal(1, await exit.WaitAsync(TimeSpan.FromSeconds(30)));
    }

    [Fact]
    public async Task ArchiveWithoutAssemblies_IsRejectedAndNothingIsInstalled()
    {
        await using HostRun run = await HostRun.StartAsync(signedIn: true);
        File.Delete(Path.Combine(run.CatalogFolder, SampleName + ".zip"));
        using (var archive = System.IO.Compression.ZipFile.Open(Path.Combine(run.CatalogFolder, "Broken.zip"), System.IO.Compression.ZipArchiveMode.Create))
        using (var writer = new StreamWriter(archive.CreateEntry("controller.json").Open()))
            writer.Write("{\"name\":\"Broken\",\"assemblyName\":\"Broken\"}");
        ClientRuntimeHost host = run.CreateHost();
        await host.StartInitialSessionAsync(CancellationToken.None);

        await host.CheckControllersNowAsync();

        Assert.Empty(host.GetControllerReadinessSnapshot());
        Assert.Empty(Directory.GetDirectories(run.Overrides["--ControllerStoragePath"]));
        Assert.Equal(0, (await run.ClientAsync())!.Value.GetProperty("loadedControllers").GetArrayLength());

        await host.StopRuntimeIfStartedAsync();
    }
}
