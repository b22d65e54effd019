// CloudStandIn gateway part: what the stand-in keeps about the clients that connect to it (identity, reports,
// pushed tasks and their results). Not the real cloud: everything lives in memory for one run.
using System.Collections.Concurrent;
using ObneFen.Cloud.Data.Client;
using ObneFen.Cloud.Data.Processing;
using ObneFen.Engine.Data.Capabilities;

namespace CloudStandIn;

/// <summary>Clients, their reports and the tasks pushed to them.</summary>
public sealed class GatewayState
{
    private readonly ConcurrentDictionary<string, GatewayClient> _clientsByMachine = new();
    private readonly ConcurrentDictionary<Guid, GatewayTask> _tasks = new();
    private readonly ConcurrentDictionary<Guid, GatewayBatch> _batches = new();

    public IReadOnlyCollection<GatewayClient> Clients => _clientsByMachine.Values.ToArray();

    /// <summary>Issues a new identity for the machine, replacing the one it had.</summary>
    public GatewayClient Register(string machineId, string name, WitCapabilities capabilities, ClientSchedule schedule)
    {
        var client = new GatewayClient
        {
            ClientId = Guid.NewGuid(),
            MachineId = machineId,
            Name = name,
            Capabilities = capabilities,
            Schedule = schedule,
            RegisteredAtUtc = DateTime.UtcNow,
        };
        _clientsByMachine[machineId] = client;
        return client;
    }

    public GatewayClient? FindByMachine(string machineId) => _clientsByMachine.GetValueOrDefault(machineId);

    public GatewayClient? FindById(Guid clientId) => _clientsByMachine.Values.FirstOrDefault(c => c.ClientId == clientId);

    public void Remove(GatewayClient client) => _clientsByMachine.TryRemove(new KeyValuePair<string, GatewayClient>(client.MachineId, client));

    public GatewayTask AddTask(GatewayTask task) => _tasks[task.TaskId] = task;

    public GatewayTask? FindTask(Guid taskId) => _tasks.GetValueOrDefault(taskId);

    public GatewayBatch AddBatch(GatewayBatch batch) => _batches[batch.BatchId] = batch;

    public GatewayBatch? FindBatch(Guid batchId) => _batches.GetValueOrDefault(batchId);

    public IReadOnlyCollection<GatewayTask> Tasks => _tasks.Values.ToArray();
}

/// <summary>One registered client and what it reported.</summary>
public sealed class GatewayClient
{
    public Guid ClientId { get; init; }
    public string MachineId { get; init; } = "";
    public string Name { get; set; } = "";
    public DateTime RegisteredAtUtc { get; init; }
    public int Reconnects { get; set; }
    public bool Connected => Session is { IsOpen: true };
    public DateTime? LastHeartbeatUtc { get; set; }
    public TimeSpan? HeartbeatInterval { get; set; }
    public int Heartbeats { get; set; }
    public WitCapabilities? Capabilities { get; set; }
    public ClientSchedule? Schedule { get; set; }
    public ClientHealthSnapshot? Health { get; set; }
    public int HealthReports { get; set; }
    public ClientControllerInfo[] LoadedControllers { get; set; } = [];
    public List<ClientBenchmarkResult> BenchmarkResults { get; } = new();
    public List<NodeActivityProgress> ActivityProgress { get; } = new();

    [System.Text.Json.Serialization.JsonIgnore]
    public GatewaySession? Session { get; set; }
}

/// <summary>A task pushed to a client and what the client reported for it.</summary>
public sealed class GatewayTask
{
    public Guid TaskId { get; init; }
    public Guid JobId { get; init; }
    public Guid BatchId { get; init; }
    public Guid ClientId { get; init; }
    public string ActivityType { get; init; } = "";
    public DateTime PushedAtUtc { get; init; }
    public bool Cancelled { get; set; }

    [System.Text.Json.Serialization.JsonIgnore]
    public NodeTaskResult? Result { get; set; }

    public bool Completed => Result != null;
    public object? Outcome => Result == null ? null : GatewayJson.Describe(Result);

    [System.Text.Json.Serialization.JsonIgnore]
    public TaskCompletionSource Done { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);
}

/// <summary>A batch pushed to a client and what the client reported for it.</summary>
public sealed class GatewayBatch
{
    public Guid BatchId { get; init; }
    public Guid JobId { get; init; }
    public Guid ClientId { get; init; }
    public Guid[] TaskIds { get; init; } = [];
    public List<NodeTaskProgress> Progress { get; } = new();

    [System.Text.Json.Serialization.JsonIgnore]
    public NodeTaskBatchResult? Result { get; set; }

    public bool Completed => Result != null;
    public object[]? Outcomes => Result?.Results.Select(GatewayJson.Describe).ToArray();

    [System.Text.Json.Serialization.JsonIgnore]
    public TaskCompletionSource Done { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);
}
