// CloudStandIn gateway part: the stand-in's side of the gateway channel for one connection. Registers the
// client, answers heartbeats and keeps what the client reports in GatewayState. Not the real gateway.
using ObneFen.Cloud.Contracts;
using ObneFen.Cloud.Data.Client;
using ObneFen.Cloud.Data.Controllers;
using ObneFen.Cloud.Data.Processing;
using ObneFen.Engine.Data.Capabilities;
using ObneFen.Identity.Contracts.Shared.Results;

namespace CloudStandIn;

/// <summary>The gateway channel as one connection sees it; the events are pushed to the client.</summary>
public sealed class GatewayChannelService : IGatewayChannel
{
    private readonly GatewaySession _session;
    private readonly GatewayState _state;
    private readonly GatewayCatalog _catalog;
    private readonly string _endpointUrl;
    private GatewayClient? _client;

    public GatewayChannelService(GatewaySession session, GatewayState state, GatewayCatalog catalog, string endpointUrl)
    {
        _session = session;
        _state = state;
        _catalog = catalog;
        _endpointUrl = endpointUrl;
    }

    public event Action<NodeTaskDelivery> NodeTaskReceived
    {
        add => throw new NotSupportedException("Pushed to the client");
        remove => throw new NotSupportedException("Pushed to the client");
    }

    public event Action<NodeTaskBatchDelivery> NodeTaskBatchReceived
    {
        add => throw new NotSupportedException("Pushed to the client");
        remove => throw new NotSupportedException("Pushed to the client");
    }

    public event Action<Guid> NodeCancelReceived
    {
        add => throw new NotSupportedException("Pushed to the client");
        remove => throw new NotSupportedException("Pushed to the client");
    }

    public Task PushTaskAsync(NodeTaskDelivery delivery) => _session.PushAsync(nameof(NodeTaskReceived), delivery);

    public Task PushBatchAsync(NodeTaskBatchDelivery delivery) => _session.PushAsync(nameof(NodeTaskBatchReceived), delivery);

    public Task PushCancelAsync(Guid jobId) => _session.PushAsync(nameof(NodeCancelReceived), jobId);

    public void OnClosed()
    {
        if (_client?.Session == _session)
        {
            _client.Session = null;
        }
    }

    public Task<Result<RegistrationResponse>> RegisterAsync(string machineId, string name, WitCapabilities capabilities, ClientSchedule schedule)
    {
        if (string.IsNullOrWhiteSpace(machineId))
        {
            return Task.FromResult(Result<RegistrationResponse>.Failure("A machine id is required"));
        }

        Bind(_state.Register(machineId, name, capabilities, schedule));
        return Task.FromResult(Result<RegistrationResponse>.Success(Response()));
    }

    public Task<Result<RegistrationResponse>> ReconnectAsync(string machineId, WitCapabilities capabilities)
    {
        var client = _state.FindByMachine(machineId);

        if (client == null)
        {
            return Task.FromResult(Result<RegistrationResponse>.NotFound($"No client is registered for machine {machineId}"));
        }

        client.Capabilities = capabilities;
        client.Reconnects++;
        Bind(client);
        return Task.FromResult(Result<RegistrationResponse>.Success(Response()));
    }

    public Task<Result<DateTime>> HeartbeatAsync(TimeSpan interval) => Reported(c =>
    {
        c.LastHeartbeatUtc = DateTime.UtcNow;
        c.HeartbeatInterval = interval;
        c.Heartbeats++;
        return Result<DateTime>.Success(c.LastHeartbeatUtc.Value);
    });

    public Task<Result> ReportHealth(ClientHealthSnapshot snapshot) => Reported(c =>
    {
        c.Health = snapshot;
        c.HealthReports++;
        return Result.Success();
    });

    public Task<Result> UpdateCapabilities(WitCapabilities capabilities) => Reported(c =>
    {
        c.Capabilities = capabilities;
        return Result.Success();
    });

    public Task<Result> UpdateSchedule(ClientSchedule schedule) => Reported(c =>
    {
        c.Schedule = schedule;
        return Result.Success();
    });

    public Task<Result> Unregister() => Reported(c =>
    {
        _state.Remove(c);
        _client = null;
        return Result.Success();
    });

    public Task<Result<ControllerInfo[]>> GetAvailableControllersAsync() =>
        Reported(_ => Result<ControllerInfo[]>.Success(_catalog.List()));

    public Task<Result> ReportLoadedControllers(ClientControllerInfo[] controllers) => Reported(c =>
    {
        c.LoadedControllers = controllers;
        return Result.Success();
    });

    public Task<Result> ReportBenchmarkResults(ClientBenchmarkResult[] results) => Reported(c =>
    {
        lock (c.BenchmarkResults)
        {
            // A newer result for the same controller activity replaces the older one.
            c.BenchmarkResults.RemoveAll(old => results.Any(r => r.ControllerId == old.ControllerId && r.ActivityName == old.ActivityName));
            c.BenchmarkResults.AddRange(results);
        }

        return Result.Success();
    });

    public Task<Result> ReportNodeTaskCompleted(NodeTaskResult result) => Reported(c =>
    {
        var task = _state.FindTask(result.TaskId);

        if (task == null || task.ClientId != c.ClientId)
        {
            return Result.NotFound($"Task {result.TaskId} was not given to this client");
        }

        task.Result = result;
        task.Done.TrySetResult();
        return Result.Success();
    });

    public Task<Result> ReportNodeTaskBatchCompleted(NodeTaskBatchResult result) => Reported(c =>
    {
        var batch = _state.FindBatch(result.BatchId);

        if (batch == null || batch.ClientId != c.ClientId)
        {
            return Result.NotFound($"Batch {result.BatchId} was not given to this client");
        }

        batch.Result = result;

        foreach (var taskResult in result.Results)
        {
            if (_state.FindTask(taskResult.TaskId) is { } task && batch.TaskIds.Contains(task.TaskId))
            {
                task.Result = taskResult;
                task.Done.TrySetResult();
            }
        }

        batch.Done.TrySetResult();
        return Result.Success();
    });

    public Task<Result> ReportNodeTaskProgress(NodeTaskProgress progress) => Reported(c =>
    {
        var batch = _state.FindBatch(progress.BatchId);

        if (batch == null)
        {
            return Result.NotFound($"Batch {progress.BatchId} is unknown");
        }

        lock (batch.Progress)
        {
            batch.Progress.Add(progress);
        }

        return Result.Success();
    });

    public Task<Result> ReportNodeActivityProgress(NodeActivityProgress progress) => Reported(c =>
    {
        lock (c.ActivityProgress)
        {
            c.ActivityProgress.Add(progress);
        }

        return Result.Success();
    });

    public Task<Result<byte[]>> DownloadControllerAsync(Guid controllerId) => Reported(_ =>
    {
        var bytes = _catalog.ReadArchive(controllerId);
        return bytes == null ? Result<byte[]>.NotFound($"Controller {controllerId} is unknown") : Result<byte[]>.Success(bytes);
    });

    private void Bind(GatewayClient client)
    {
        _client = client;
        client.Session = _session;
    }

    private RegistrationResponse Response() => new() { ClientId = _client!.ClientId, EndpointUrl = _endpointUrl };

    /// <summary>Runs a report for the client this connection registered as; refused before registration.</summary>
    private Task<TResult> Reported<TResult>(Func<GatewayClient, TResult> action) where TResult : ResultBase<TResult>, new()
    {
        if (_client == null)
        {
            return Task.FromResult(ResultBase<TResult>.Unauthorized("This connection has not registered or reconnected a client"));
        }

        lock (_client)
        {
            return Task.FromResult(action(_client));
        }
    }
}
