using System.Net.Http.Json;
using System.Text.Json;
using CloudStandIn;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Logging.Abstractions;
using ObneFen.Cloud.Auth;
using ObneFen.Cloud.Client.Communication;
using ObneFen.Cloud.Client.Services;
using ObneFen.Cloud.Data.Client;
using ObneFen.Cloud.Data.Processing;
using ObneFen.Communication.Client.Reconnection;
using ObneFen.Engine.Data.Capabilities;
using ObneFen.Engine.Data.Variables;
using ObneFen.Engine.Interfaces;
using OmnibusCloud.Tests.Auth;
using Serilog;
using Xunit;

namespace OmnibusCloud.Tests.Communication;

/// <summary>The stand-in (with the sample controller archive) on a free loopback port and a signed-in token service.</summary>
public sealed class GatewayFixture : IAsyncLifetime
{
    public WebApplication App { get; private set; } = null!;
    public string Url { get; private set; } = null!;
    public string GatewayUrl => Url + "/gateway";
    public TokenService Tokens { get; private set; } = null!;
    public HttpClient Http { get; } = new();

    public async Task InitializeAsync()
    {
        var port = TestSignIn.FreePort();
        var controllers = Path.Combine(AppContext.BaseDirectory, "SampleController");
        var blobs = Directory.CreateTempSubdirectory("gateway-blobs").FullName;
        App = StandInServer.Build(["--port", port.ToString(), "--controllers", controllers, "--blobs", blobs]);
        await App.StartAsync();
        Url = $"http://127.0.0.1:{port}";
        Tokens = await TestSignIn.LoginAsync(Url);
    }

    public async Task DisposeAsync() => await App.DisposeAsync();

    /// <summary>The stand-in's record of a client, as its GET endpoint shows it.</summary>
    public async Task<JsonElement> ClientAsync(Guid clientId)
    {
        var clients = await Http.GetFromJsonAsync<JsonElement>(Url + "/standin/clients");
        return clients.EnumerateArray().Single(c => c.GetProperty("clientId").GetGuid() == clientId);
    }
}

public sealed class ConnectionServiceTests(GatewayFixture gateway) : IClassFixture<GatewayFixture>
{
    private static readonly WitCapabilities Capabilities = new();

    private async Task<(ConnectionService Connection, RegistrationResponse Identity)> RegisterAsync(string? machineId = null)
    {
        var connection = new ConnectionService(gateway.Tokens, Log.Logger);
        var identity = await connection.RegisterAsync(gateway.GatewayUrl, machineId ?? Guid.NewGuid().ToString(), "test", Capabilities, new ClientSchedule(), CancellationToken.None);
        Assert.NotNull(identity);
        return (connection, identity);
    }

    [Fact]
    public async Task Register_issues_a_client_id_and_reconnect_with_the_same_machine_keeps_it()
    {
        var machineId = Guid.NewGuid().ToString();
        var (first, identity) = await RegisterAsync(machineId);
        await first.DisconnectAsync();

        var second = new ConnectionService(gateway.Tokens, Log.Logger);
        var again = await second.ReconnectAsync(gateway.GatewayUrl, machineId, Capabilities, CancellationToken.None);
        var unknown = await new ConnectionService(gateway.Tokens, Log.Logger).ReconnectAsync(gateway.GatewayUrl, "unknown", Capabilities, CancellationToken.None);

        Assert.NotEqual(Guid.Empty, identity.ClientId);
        Assert.Equal(gateway.GatewayUrl, identity.EndpointUrl);
        Assert.Equal(identity.ClientId, again?.ClientId);
        Assert.True(second.IsConnected);
        Assert.Null(unknown);
        await second.DisconnectAsync();
    }

    [Fact]
    public async Task Register_without_a_valid_token_is_refused()
    {
        var connection = new ConnectionService(TestSignIn.NewTokenService(), Log.Logger);

        Assert.Null(await connection.RegisterAsync(gateway.GatewayUrl, "m", "test", Capabilities, new ClientSchedule(), CancellationToken.None));
        Assert.False(connection.IsConnected);
    }

    [Fact]
    public async Task Heartbeat_returns_the_server_time()
    {
        var (connection, identity) = await RegisterAsync();

        var serverTime = await connection.SendHeartbeatAsync(TimeSpan.FromSeconds(45));

        Assert.InRange(serverTime, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
        Assert.Equal("00:00:45", (await gateway.ClientAsync(identity.ClientId)).GetProperty("heartbeatInterval").GetString());
        await connection.DisconnectAsync();
    }

    [Fact]
    public async Task Health_schedule_and_loaded_controllers_reach_the_gateway()
    {
        var (connection, identity) = await RegisterAsync();

        await connection.SendHealthAsync(new ClientHealthSnapshot { ClientId = identity.ClientId, CpuLoadPercent = 42.5, AvailableRamMb = 1024 });
        await connection.UpdateScheduleAsync(new ClientSchedule());
        await connection.ReportLoadedControllersAsync([new ClientControllerInfo { ControllerId = Guid.NewGuid(), Name = "Sample", Version = "1.0" }]);

        var client = await gateway.ClientAsync(identity.ClientId);
        Assert.Equal(42.5, client.GetProperty("health").GetProperty("cpuLoadPercent").GetDouble());
        Assert.Equal((int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes, client.GetProperty("schedule").GetProperty("utcOffsetMinutes").GetInt32());
        Assert.Equal("Sample", client.GetProperty("loadedControllers")[0].GetProperty("name").GetString());
        await connection.DisconnectAsync();
    }

    [Fact]
    public async Task Catalogue_lists_the_sample_controller()
    {
        var (connection, _) = await RegisterAsync();

        var sample = Assert.Single(await connection.GetAvailableControllersAsync());

        Assert.Equal("ObneFen.Controller.Sample", sample.Name);
        Assert.Equal(new FileInfo(Path.Combine(AppContext.BaseDirectory, "SampleController", "ObneFen.Controller.Sample.zip")).Length, sample.ArchiveSizeBytes);
        Assert.NotNull(sample.ArchiveBlobId);
        await connection.DisconnectAsync();
    }

    [Fact]
    public async Task Blob_uploaded_in_chunks_downloads_back_equal_resuming_from_the_partial_file()
    {
        var (connection, _) = await RegisterAsync();
        var cacheDir = Directory.CreateTempSubdirectory("blob-cache").FullName;
        var cache = new BlobCacheService(connection.GetBlobChannelAsync, cacheDir, NullLogger.Instance, chunkedTransferThresholdBytes: 1000, downloadChunkBytes: 700);
        var data = new byte[5000];
        Random.Shared.NextBytes(data);

        var blobId = await cache.UploadBytesAsync(data, "data.bin");
        // An earlier run stopped after 1500 bytes.
        var blobDir = Directory.CreateDirectory(Path.Combine(cacheDir, blobId.ToString("N"))).FullName;
        await File.WriteAllBytesAsync(Path.Combine(blobDir, "data.bin" + BlobCacheService.PARTIAL_SUFFIX), data[..1500]);

        var path = await cache.GetLocalPathAsync(blobId);

        Assert.Equal(Path.Combine(blobDir, "data.bin"), path);
        Assert.Equal(data, await File.ReadAllBytesAsync(path));
        Assert.False(File.Exists(path + BlobCacheService.PARTIAL_SUFFIX));
        await connection.DisconnectAsync();
    }

    [Fact]
    public async Task Chunk_download_gets_a_fresh_channel_after_losing_one()
    {
        var (connection, _) = await RegisterAsync();
        var losses = 0;
        var cache = new BlobCacheService(async () =>
        {
            // The third channel request (the first chunk) finds the channel gone once.
            if (Interlocked.Increment(ref losses) == 3)
                throw new System.Net.WebSockets.WebSocketException("lost");
            return await connection.GetBlobChannelAsync();
        }, Directory.CreateTempSubdirectory("blob-cache").FullName, NullLogger.Instance, chunkedTransferThresholdBytes: 100);
        var data = new byte[300];
        Random.Shared.NextBytes(data);

        var path = await cache.GetLocalPathAsync(await cache.UploadBytesAsync(data, "retry.bin"));

        Assert.Equal(data, await File.ReadAllBytesAsync(path));
        Assert.Equal(4, losses);
        await connection.DisconnectAsync();
    }

    [Fact]
    public async Task Pushed_task_raises_NodeTaskReceived_and_its_result_reaches_the_gateway()
    {
        var (connection, identity) = await RegisterAsync();
        var received = new TaskCompletionSource<NodeTaskDelivery>();
        connection.NodeTaskReceived += delivery => received.TrySetResult(delivery);

        var pushed = await (await gateway.Http.PostAsJsonAsync(gateway.Url + "/standin/tasks", new
        {
            clientId = identity.ClientId,
            activity = new { type = "SumActivity", properties = new { left = "a", right = "b", result = "c" } },
            pool = new object[] { new { type = "WitVariableObject", name = "a", value = 1.5 }, new { type = "WitVariableObject", name = "b", value = 2 } },
            returnVariables = new[] { "c" },
        })).Content.ReadFromJsonAsync<JsonElement>();
        var delivery = await received.Task.WaitAsync(TimeSpan.FromSeconds(10));

        Assert.Equal(pushed.GetProperty("taskId").GetGuid(), delivery.TaskId);
        Assert.Equal("SampleSum", delivery.Activity!.GetOperatorType());
        Assert.True(delivery.Pool!.TryGetObject("a", out var a) && 1.5.Equals(a));
        Assert.Equal(["c"], delivery.ReturnVariables);

        Assert.True(await connection.ReportNodeTaskCompletedAsync(new NodeTaskResult
        {
            TaskId = delivery.TaskId, JobId = delivery.JobId, Success = true, ReturnedValues = [new WitVariableObject("c", 3.5)],
        }));
        var task = await gateway.Http.GetFromJsonAsync<JsonElement>($"{gateway.Url}/standin/tasks/{delivery.TaskId}");
        Assert.Equal(3.5, task.GetProperty("outcome").GetProperty("returnedValues")[0].GetProperty("value").GetDouble());
        await connection.DisconnectAsync();
    }

    [Fact]
    public async Task Dropped_connection_goes_Reconnecting_then_Connected_and_is_bound_again()
    {
        var (connection, identity) = await RegisterAsync();
        var states = new List<ReconnectionState>();
        var restored = new TaskCompletionSource();
        connection.ConnectionStateChanged += state =>
        {
            lock (states) states.Add(state);
        };
        connection.Connected += () => restored.TrySetResult();

        (await gateway.Http.PostAsync($"{gateway.Url}/standin/clients/{identity.ClientId}/drop", null)).EnsureSuccessStatusCode();
        await restored.Task.WaitAsync(TimeSpan.FromSeconds(20));

        Assert.Equal(ReconnectionState.Reconnecting, states[0]);
        Assert.Equal(ReconnectionState.Connected, states[^1]);
        Assert.True(connection.IsConnected);
        await connection.SendHeartbeatAsync(TimeSpan.FromSeconds(30));
        Assert.Equal(1, (await gateway.ClientAsync(identity.ClientId)).GetProperty("reconnects").GetInt32());
        await connection.DisconnectAsync();
    }

    [Fact]
    public async Task Activity_progress_reports_switch_off_after_three_failures()
    {
        var machineId = Guid.NewGuid().ToString();
        var (connection, identity) = await RegisterAsync(machineId);
        var progress = new NodeActivityProgress { BatchId = Guid.NewGuid(), JobId = Guid.NewGuid(), Progress = 0.5 };

        await connection.ReportNodeActivityProgressAsync(progress);
        await connection.DisconnectAsync();
        for (var i = 0; i < 3; i++)
            await connection.ReportNodeActivityProgressAsync(progress);
        await connection.ReconnectAsync(gateway.GatewayUrl, machineId, Capabilities, CancellationToken.None);
        await connection.ReportNodeActivityProgressAsync(progress);

        Assert.Equal(1, (await gateway.ClientAsync(identity.ClientId)).GetProperty("activityProgress").GetArrayLength());
        await connection.DisconnectAsync();
    }
}
