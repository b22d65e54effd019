/*
 * Holds one serializable record of counts, timestamps, status and outcome, keyed by four Guids,
 * with a property-by-property equality test and a copy method built on ModelBase. MemoryPack
 * serializes the sixteen properties in the order their MemoryPackOrder indices set, while Is and
 * Clone each list all sixteen by hand, so a new property must be added to both methods and given
 * the next unused index.
 */
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Processing;

[MemoryPackable]
public partial class NodeAssignment : ModelBase
{
    #region Checking

    /// <summary>
    /// Returns false for any argument that is not a NodeAssignment, null included, and otherwise
    /// true only when every one of the sixteen properties matches under its own Is comparison.
    /// </summary>
    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        if (modelBase is not NodeAssignment model)
        {
            return false;
        }

        // The && chain stops at the first property that differs, so a mismatched Id returns false
        // without looking at the rest.
        return
            Id.Is(model.Id) &&
            JobId.Is(model.JobId) &&
            ClientId.Is(model.ClientId) &&
            AssignmentId.Is(model.AssignmentId) &&
            Mode.Is(model.Mode) &&
            AssignedTaskCount.Is(model.AssignedTaskCount) &&
            CompletedTaskCount.Is(model.CompletedTaskCount) &&
            FailedTaskCount.Is(model.FailedTaskCount) &&
            CreatedAtUtc.Is(model.CreatedAtUtc) &&
            DispatchedAtUtc.Is(model.DispatchedAtUtc) &&
            StartedAtUtc.Is(model.StartedAtUtc) &&
            CompletedAtUtc.Is(model.CompletedAtUtc) &&
            Status.Is(model.Status) &&
            Success.Is(model.Success) &&
            ErrorMessage.Is(model.ErrorMessage) &&
            DurationMs.Is(model.DurationMs);
    }

    #endregion

    #region Cloning

    public override ModelBase Clone()
    {
        // Builds a new instance by assigning each property; all of them are value types or
        // immutable strings, so changing the copy leaves this instance untouched.
        return new NodeAssignment
        {
            Id = Id,
            JobId = JobId,
            ClientId = ClientId,
            AssignmentId = AssignmentId,
            Mode = Mode,
            AssignedTaskCount = AssignedTaskCount,
            CompletedTaskCount = CompletedTaskCount,
            FailedTaskCount = FailedTaskCount,
            CreatedAtUtc = CreatedAtUtc,
            DispatchedAtUtc = DispatchedAtUtc,
            StartedAtUtc = StartedAtUtc,
            CompletedAtUtc = CompletedAtUtc,
            Status = Status,
            Success = Success,
            ErrorMessage = ErrorMessage,
            DurationMs = DurationMs
        };
    }

    #endregion

    #region Properties

    /// <summary>
    /// These indices fix the serialized layout; renumbering or reusing one changes how
    /// already-serialized data is read back.
    /// </summary>
    [MemoryPackOrder(0)]
    public Guid Id { get; set; }

    [MemoryPackOrder(1)]
    public Guid JobId { get; set; }

    [MemoryPackOrder(2)]
    public Guid ClientId { get; set; }

    [MemoryPackOrder(3)]
    public Guid AssignmentId { get; set; }

    [MemoryPackOrder(4)]
    public NodeAssignmentMode Mode { get; set; }

    [MemoryPackOrder(5)]
    public int AssignedTaskCount { get; set; }

    [MemoryPackOrder(6)]
    public int CompletedTaskCount { get; set; }

    [MemoryPackOrder(7)]
    public int FailedTaskCount { get; set; }

    [MemoryPackOrder(8)]
    public DateTime CreatedAtUtc { get; set; }

    /// <summary>
    /// Dispatch, start and completion times are nullable and may stay null, unlike CreatedAtUtc,
    /// which always holds a DateTime.
    /// </summary>
    [MemoryPackOrder(9)]
    public DateTime? DispatchedAtUtc { get; set; }

    [MemoryPackOrder(10)]
    public DateTime? StartedAtUtc { get; set; }

    [MemoryPackOrder(11)]
    public DateTime? CompletedAtUtc { get; set; }

    [MemoryPackOrder(12)]
    public NodeAssignmentStatus Status { get; set; }

    [MemoryPackOrder(13)]
    public bool Success { get; set; }

    [MemoryPackOrder(14)]
    public string? ErrorMessage { get; set; }

    [MemoryPackOrder(15)]
    public long DurationMs { get; set; }

    #endregion
}
