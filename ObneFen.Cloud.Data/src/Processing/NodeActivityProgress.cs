/*
 * Holds one job's progress within a batch as a MemoryPack-serializable model, with tolerance-based
 * equality and member-wise copying.
 */
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Processing;

/// <summary>
/// Resource-agnostic periodic progress snapshot of a job within a batch. Stage is
/// resource-dependent free text.
/// </summary>
[MemoryPackable]
public partial class NodeActivityProgress : ModelBase
{
    /// <summary>
    /// The MemoryPackOrder numbers fix each member's position in the serialized layout, so
    /// renumbering or reordering them breaks reading of previously serialized data.
    /// </summary>
    [MemoryPackOrder(0)] public Guid BatchId { get; set; }
    [MemoryPackOrder(1)] public Guid JobId { get; set; }
    [MemoryPackOrder(2)] public double Progress { get; set; }
    [MemoryPackOrder(3)] public string? Stage { get; set; }

    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        if(modelBase is not NodeActivityProgress other)
            return false;
        // Only Progress receives the tolerance; the two identifiers and Stage are compared without
        // it.
        return BatchId.Is(other.BatchId)
            && JobId.Is(other.JobId)
            && Progress.Is(other.Progress, tolerance)
            && Stage.Is(other.Stage);
    }
    /// <summary>
    /// Stage can be shared by the copy because strings are immutable.
    /// </summary>
    public override ModelBase Clone() => new NodeActivityProgress
    {
        BatchId = BatchId,
        JobId = JobId,
        Progress = Progress,
        Stage = Stage,
    };
}
