/*
 * Holds one serializable record of a numbered attempt, with three Guid keys, timestamps, a status
 * and a reason, plus an equality test and a copy method over ModelBase. Is and Clone each name all
 * fourteen properties by hand, and MemoryPack lays them out by their MemoryPackOrder indices, so a
 * property added in one place must be added in all three.
 */
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Processing;

[MemoryPackable]
public partial class NodeAssignmentAttempt : ModelBase
{
    #region Checking

    /// <summary>
    /// Any argument that is not a NodeAssignmentAttempt, null included, yields false; otherwise all
    /// fourteen properties must match, and the first mismatch ends the check.
    /// </summary>
    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        if (modelBase is not NodeAssignmentAttempt model)
        {
            return false;
        }

        return
            Id.Is(model.Id) &&
            JobId.Is(model.JobId) &&
            AssignmentId.Is(model.AssignmentId) &&
            ClientId.Is(model.ClientId) &&
            AttemptNumber.Is(model.AttemptNumber) &&
            CreatedAtUtc.Is(model.CreatedAtUtc) &&
            DispatchedAtUtc.Is(model.DispatchedAtUtc) &&
            StartedAtUtc.Is(model.StartedAtUtc) &&
            CompletedAtUtc.Is(model.CompletedAtUtc) &&
            Status.Is(model.Status) &&
            Reason.Is(model.Reason) &&
            Success.Is(model.Success) &&
            ErrorMessage.Is(model.ErrorMessage) &&
            DurationMs.Is(model.DurationMs);
    }

    #endregion

    #region Cloning

    public override ModelBase Clone()
    {
        // Every property is a value type or an immutable string, so this copy shares no mutable
        // state with the source.
        return new NodeAssignmentAttempt
        {
            Id = Id,
            JobId = JobId,
            AssignmentId = AssignmentId,
            ClientId = ClientId,
            AttemptNumber = AttemptNumber,
            CreatedAtUtc = CreatedAtUtc,
            DispatchedAtUtc = DispatchedAtUtc,
            StartedAtUtc = StartedAtUtc,
            CompletedAtUtc = CompletedAtUtc,
            Status = Status,
            Reason = Reason,
            Success = Success,
            ErrorMessage = ErrorMessage,
            DurationMs = DurationMs
        };
    }

    #endregion

    #region Properties

    [MemoryPackOrder(0)]
    public Guid Id { get; set; }

    [MemoryPackOrder(1)]
    public Guid JobId { get; set; }

    /// <summary>
    /// AssignmentId takes index 2 and ClientId index 3 here, the reverse of NodeAssignment, so the
    /// two serialized layouts differ even for these shared keys.
    /// </summary>
    [MemoryPackOrder(2)]
    public Guid AssignmentId { get; set; }

    [MemoryPackOrder(3)]
    public Guid ClientId { get; set; }

    [MemoryPackOrder(4)]
    public int AttemptNumber { get; set; }

    [MemoryPackOrder(5)]
    public DateTime CreatedAtUtc { get; set; }

    [MemoryPackOrder(6)]
    public DateTime? DispatchedAtUtc { get; set; }

    [MemoryPackOrder(7)]
    public DateTime? StartedAtUtc { get; set; }

    [MemoryPackOrder(8)]
    public DateTime? CompletedAtUtc { get; set; }

    [MemoryPackOrder(9)]
    public NodeAssignmentStatus Status { get; set; }

    [MemoryPackOrder(10)]
    public NodeAssignmentAttemptReason Reason { get; set; }

    [MemoryPackOrder(11)]
    public bool Success { get; set; }

    [MemoryPackOrder(12)]
    public string? ErrorMessage { get; set; }

    [MemoryPackOrder(13)]
    public long DurationMs { get; set; }

    #endregion
}
