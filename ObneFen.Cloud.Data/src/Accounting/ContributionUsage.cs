using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Accounting;

/// <summary>
/// Record of a skill or source being used to produce compute results.
/// Captures both the contribution owner and the
/// compute provider (who ran it).
/// One record per skill/source per job assignment.
/// </summary>
[MemoryPackable]
public partial class ContributionUsage : ModelBase
{
    /// <summary>Unique identifier.</summary>
    [MemoryPackOrder(0)]
    public Guid Id { get; set; }

    /// <summary>The job that used this contribution.</summary>
    [MemoryPackOrder(1)]
    public Guid JobId { get; set; }

    /// <summary>The node assignment that used this contribution.</summary>
    [MemoryPackOrder(2)]
    public Guid? NodeAssignmentId { get; set; }

    /// <summary>Whether this is a skill or source usage.</summary>
    [MemoryPackOrder(3)]
    public ContributionUsageKind Kind { get; set; }

    /// <summary>The skill or source entity ID.</summary>
    [MemoryPackOrder(4)]
    public Guid? ContributionEntityId { get; set; }

    /// <summary>The skill or source name at time of usage (denormalized for history).</summary>
    [MemoryPackOrder(5)]
    public string? ContributionName { get; set; }

    /// <summary>The skill or source owner user ID.</summary>
    [MemoryPackOrder(6)]
    public string? ContributorUserId { get; set; }

    /// <summary>The job consumer user ID.</summary>
    [MemoryPackOrder(7)]
    public string? ConsumerUserId { get; set; }

    /// <summary>The provider (worker owner) user ID.</summary>
    [MemoryPackOrder(8)]
    public string? ProviderUserId { get; set; }

    /// <summary>The provider client that executed with this contribution.</summary>
    [MemoryPackOrder(9)]
    public Guid? ProviderClientId { get; set; }

    /// <summary>The project the job belongs to (if applicable).</summary>
    [MemoryPackOrder(10)]
    public Guid? ProjectId { get; set; }

    /// <summary>The client group the job was executed within (if applicable).</summary>
    [MemoryPackOrder(11)]
    public Guid? ClientGroupId { get; set; }

    /// <summary>UTC time the usage record was created.</summary>
    [MemoryPackOrder(12)]
    public DateTime CreatedAtUtc { get; set; }

    /// <summary>Duration of contribution execution in milliseconds (if timed).</summary>
    [MemoryPackOrder(13)]
    public long DurationMs { get; set; }

    /// <summary>Number of times this contribution was used.</summary>
    [MemoryPackOrder(14)]
    public int UsageCount { get; set; }

    /// <inheritdoc />
    public override bool Is
    (
        ModelBase modelBase,
        double tolerance = TOLERANCE
    )
    {
        // This returns false for anything that is not a ContributionUsage, including a
        // ComputeUsage for the same job and assignment, since the two types record different
        // things. Tolerance goes unused because no field is a floating-point value.
        if(modelBase is not ContributionUsage other)
            return false;

        // Equality covers all fifteen serialized fields, Kind and the name kept at time of use
        // among them. Two records for the same entity still differ if the name they captured
        // differs, or if the UsageCount or DurationMs they summed differ. A property added with a
        // new MemoryPackOrder has to appear here and in Clone as well. Clone copies each field one
        // to one, so a clone compares equal through Is until a field on either side is changed.
        return Id                 .Is( other.Id                 )
            && JobId              .Is( other.JobId              )
            && NodeAssignmentId   .Is( other.NodeAssignmentId   )
            && Kind               .Is( other.Kind               )
            && ContributionEntityId.Is( other.ContributionEntityId)
            && ContributionName   .Is( other.ContributionName   )
            && ContributorUserId  .Is( other.ContributorUserId  )
            && ConsumerUserId     .Is( other.ConsumerUserId     )
            && ProviderUserId     .Is( other.ProviderUserId     )
            && ProviderClientId   .Is( other.ProviderClientId   )
            && ProjectId          .Is( other.ProjectId          )
            && ClientGroupId      .Is( other.ClientGroupId      )
            && CreatedAtUtc       .Is( other.CreatedAtUtc       )
            && DurationMs         .Is( other.DurationMs         )
            && UsageCount         .Is( other.UsageCount         );
    }

    /// <inheritdoc />
    public override ModelBase Clone()
      => new ContributionUsage
         {
             Id                  = Id,
             JobId               = JobId,
             NodeAssignmentId    = NodeAssignmentId,
             Kind                = Kind,
             ContributionEntityId = ContributionEntityId,
             ContributionName    = ContributionName,
             ContributorUserId   = ContributorUserId,
             ConsumerUserId      = ConsumerUserId,
             ProviderUserId      = ProviderUserId,
             ProviderClientId    = ProviderClientId,
             ProjectId           = ProjectId,
             ClientGroupId       = ClientGroupId,
             CreatedAtUtc        = CreatedAtUtc,
             DurationMs          = DurationMs,
             UsageCount          = UsageCount
         };
}
