using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Processing;

/// <summary>
/// Progress of a delivered batch: how many of its tasks are done.
/// </summary>
[MemoryPackable]
public partial class NodeTaskProgress : ModelBase
{
    [MemoryPackOrder(0)] public Guid BatchId { get; set; }
    [MemoryPackOrder(1)] public Guid JobId { get; set; }
    [MemoryPackOrder(2)] public int CompletedTasks { get; set; }
    [MemoryPackOrder(3)] public int TotalTasks { get; set; }

    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        if (modelBase is not NodeTaskProgress other) return false;

        return BatchId.Is(other.BatchId) &&
               JobId.Is(other.JobId) &&
               CompletedTasks.Is(other.CompletedTasks) &&
               TotalTasks.Is(other.TotalTasks);
    }

    public override ModelBase Clone() => new NodeTaskProgress
    {
        BatchId = BatchId,
        JobId = JobId,
        CompletedTasks = CompletedTasks,
        TotalTasks = TotalTasks,
    };
}
