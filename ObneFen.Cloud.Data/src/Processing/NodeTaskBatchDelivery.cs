using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Processing;

/// <summary>
/// A coordinated batch of tasks the gateway pushes to a client in one message.
/// </summary>
[MemoryPackable]
public partial class NodeTaskBatchDelivery : ModelBase
{
    /// <summary>Batch id, echoed by <see cref="NodeTaskBatchResult.BatchId"/>.</summary>
    [MemoryPackOrder(0)] public Guid BatchId { get; set; }

    /// <summary>Job the batch belongs to.</summary>
    [MemoryPackOrder(1)] public Guid JobId { get; set; }

    /// <summary>Whether the client may run the tasks in parallel instead of one after another.</summary>
    [MemoryPackOrder(2)] public bool CanRunInParallelOnClient { get; set; }

    /// <summary>The tasks of the batch.</summary>
    [MemoryPackOrder(3)] public NodeTaskDelivery[] Tasks { get; set; } = [];

    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        if (modelBase is not NodeTaskBatchDelivery other) return false;

        return BatchId.Is(other.BatchId) &&
               JobId.Is(other.JobId) &&
               CanRunInParallelOnClient.Is(other.CanRunInParallelOnClient) &&
               Tasks.Check(other.Tasks);
    }

    public override ModelBase Clone() => new NodeTaskBatchDelivery
    {
        BatchId = BatchId,
        JobId = JobId,
        CanRunInParallelOnClient = CanRunInParallelOnClient,
        Tasks = Tasks.Select(t => (NodeTaskDelivery)t.Clone()).ToArray(),
    };
}
