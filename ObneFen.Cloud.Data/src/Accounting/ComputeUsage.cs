using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Accounting;

/// <summary>
/// Attributed compute usage of a job's execution on a provider client.
/// Records timing of the execution and the number of executed tasks.
/// One record per job assignment.
/// </summary>
[MemoryPackable]
public partial class ComputeUsage : ModelBase
{
    /// <summary>Unique identifier.</summary>
    [MemoryPackOrder(0)]
    public Guid Id { get; set; }

    /// <summary>The job that was executed.</summary>
    [MemoryPackOrder(1)]
    public Guid JobId { get; set; }

    /// <summary>The node assignment that was executed.</summary>
    [MemoryPackOrder(2)]
    public Guid? NodeAssignmentId { get; set; }

    /// <summary>The provider client that executed the job.</summary>
    [MemoryPackOrder(3)]
    public Guid? ProviderClientId { get; set; }

    /// <summary>The provider (worker owner) user ID.</summary>
    [MemoryPackOrder(4)]
    public string? ProviderUserId { get; set; }

    /// <summary>The job consumer user ID.</summary>
    [MemoryPackOrder(5)]
    public string? ConsumerUserId { get; set; }

    /// <summary>The project the job belongs to (if applicable).</summary>
    [MemoryPackOrder(6)]
    public Guid? ProjectId { get; set; }

    /// <summary>The client group the job was executed within (if applicable).</summary>
    [MemoryPackOrder(7)]
    public Guid? ClientGroupId { get; set; }

    /// <summary>UTC time the usage record was created.</summary>
    [MemoryPackOrder(8)]
    public DateTime CreatedAtUtc { get; set; }

    /// <summary>UTC time the job execution started on the provider client.</summary>
    [MemoryPackOrder(9)]
    public DateTime? StartedAtUtc { get; set; }

    /// <summary>UTC time the job execution completed on the provider client.</summary>
    [MemoryPackOrder(10)]
    public DateTime? CompletedAtUtc { get; set; }

    /// <summary>Duration of execution in milliseconds.</summary>
    [MemoryPackOrder(11)]
    public long DurationMs { get; set; }

    /// <summary>Number of tasks executed in this usage record.</summary>
    [MemoryPackOrder(12)]
    public int ExecutedTaskCount { get; set; }

    /// <summary>Whether execution completed successfully.</summary>
    [MemoryPackOrder(13)]
    public bool Success { get; set; }

    /// <inheritdoc />
    public override bool Is
    (
        ModelBase modelBase,
        double tolerance = TOLERANCE
    )
    {
        // A record of any other type, including another ModelBase subclass with the same fields,
        // is never equal to this one. Tolerance is accepted for the base signature but nothing
        // here passes it on, so every field is compared through its own Is overload.
        if(modelBase is not ComputeUsage other)
            return false;

        // Every serialized field takes part, so two records are equal only when all fourteen
        // match, nullable ones included. A new MemoryPackOrder property must be added here and in
        // Clone, or equality and copies will silently ignore it. Clone assigns each value
        // directly, so the nullable Guid and DateTime values and the two user ID strings end up
        // shared or equal on both sides, and Is on the copy returns true.
        return Id               .Is( other.Id               )
            && JobId            .Is( other.JobId            )
            && NodeAssignmentId .Is( other.NodeAssignmentId )
            && ProviderClientId .Is( other.ProviderClientId )
            && ProviderUserId   .Is( other.ProviderUserId   )
            && ConsumerUserId   .Is( other.ConsumerUserId   )
            && ProjectId        .Is( other.ProjectId        )
            && ClientGroupId    .Is( other.ClientGroupId    )
            && CreatedAtUtc     .Is( other.CreatedAtUtc     )
            && StartedAtUtc     .Is( other.StartedAtUtc     )
            && CompletedAtUtc   .Is( other.CompletedAtUtc   )
            && DurationMs       .Is( other.DurationMs       )
            && ExecutedTaskCount.Is( other.ExecutedTaskCount)
            && Success          .Is( other.Success          );
    }

    /// <inheritdoc />
    public override ModelBase Clone()
      => new ComputeUsage
         {
             Id                = Id,
             JobId             = JobId,
             NodeAssignmentId  = NodeAssignmentId,
             ProviderClientId  = ProviderClientId,
             ProviderUserId    = ProviderUserId,
             ConsumerUserId    = ConsumerUserId,
             ProjectId         = ProjectId,
             ClientGroupId     = ClientGroupId,
             CreatedAtUtc      = CreatedAtUtc,
             StartedAtUtc      = StartedAtUtc,
             CompletedAtUtc    = CompletedAtUtc,
             DurationMs        = DurationMs,
             ExecutedTaskCount = ExecutedTaskCount,
             Success           = Success
         };
}
