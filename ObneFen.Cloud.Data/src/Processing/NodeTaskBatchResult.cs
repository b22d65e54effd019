using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Processing;

/// <summary>
/// Outcome of a batch delivered with <see cref="NodeTaskBatchDelivery"/>: one result per task.
/// </summary>
[MemoryPackable]
public partial class NodeTaskBatchResult : ModelBase
{
    /// <summary>Batch the results belong to.</summary>
    [MemoryPackOrder(0)] public Guid BatchId { get; set; }

    /// <summary>Job the batch belongs to.</summary>
    [MemoryPackOrder(1)] public Guid JobId { get; set; }

    /// <summary>The result of each task of the batch.</summary>
    [MemoryPackOrder(2)] public NodeTaskResult[] Results { get; set; } = [];

    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        if (modelBase is not NodeTaskBatchResult other) return false;

        return BatchId.Is(other.BatchId) &&
               JobId.Is(other.JobId) &&
               Results.Check(other.Results);
    }

    public override ModelBase Clone() => new NodeTaskBatchResult
    {
        BatchId = BatchId,
        JobId = JobId,
        Results = Results.Select(r => (NodeTaskResult)r.Clone()).ToArray(),
    };
}
