namespace ObneFen.Cloud.Data.Dashboard;

using global::MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

/// <summary>
/// A lightweight health / status snapshot of the Cloud process itself.
/// </summary>
[MemoryPackable]
public partial class SystemStatus : ModelBase
{
    // 0
    /// <summary>Overall status; <c>Unknown</c> until set.</summary>
    [MemoryPackOrder(0)] public string Status { get; set; } = "Unknown";

    // 1, 2
    /// <summary>When the process started. Compare with <c>DateTime.MinValue</c> to know this hasn't been set.</summary>
    [MemoryPackOrder(1)] public DateTime StartedAtUtc { get; set; }

    /// <summary>Time since the process started.</summary>
    [MemoryPackOrder(2)] public TimeSpan Uptime { get; set; }

    // 3
    /// <summary>Health of the underlying data store (database).</summary>
    [MemoryPackOrder(3)] public ComponentStatus Database { get; set; } = new ComponentStatus();

    // 4
    /// <summary>Application version, e.g. <c>1.0.0</c>.</summary>
    [MemoryPackOrder(4)] public string Version { get; set; } = "0.0.0";

    // 5
    /// <summary>Hosting environment, e.g. <c>Development</c>, <c>Production</c>.</summary>
    [MemoryPackOrder(5)] public string Environment { get; set; } = "Unknown";

    // 6
    /// <summary>Depth of the work queues.</summary>
    [MemoryPackOrder(6)] public int QueueDepth { get; set; }

    /// <summary>
    /// Every field is compared exactly. The tolerance goes unused because there are no
    /// floating-point members.
    /// </summary>
    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        // A null argument or another type returns false.
        if (modelBase is not SystemStatus m)
        {
            return false;
        }

        return Status.Is(m.Status)
               && StartedAtUtc.Is(m.StartedAtUtc)
               && Uptime.Is(m.Uptime)
               && Database.Is(m.Database)
               && Version.Is(m.Version)
               && Environment.Is(m.Environment)
               && QueueDepth.Is(m.QueueDepth);
    }

    /// <summary>
    /// Database is cloned so the copy doesn't share the mutable ComponentStatus with the source;
    /// strings are immutable and can be shared. The cast relies on ComponentStatus.Clone returning
    /// a ComponentStatus.
    /// </summary>
    public override ModelBase Clone() => new SystemStatus
    {
        Status = Status,
        StartedAtUtc = StartedAtUtc,
        Uptime = Uptime,
        Database = (ComponentStatus)Database.Clone(),
        Version = Version,
        Environment = Environment,
        QueueDepth = QueueDepth
    };
}
