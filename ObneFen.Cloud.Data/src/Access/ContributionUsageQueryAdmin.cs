using MemoryPack;
using ObneFen.Cloud.Data.Accounting;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Access;

/// <summary>
/// Admin-scoped query parameters for contribution usage reports.
/// </summary>
[MemoryPackable(GenerateType.Object)]
public partial class ContributionUsageQueryAdmin : ModelBase
{
    /// <summary>UTC start of the date range. Null = no lower bound.</summary>
    [MemoryPackOrder(0)]
    public DateTime? FromUtc { get; set; }

    /// <summary>UTC end of the date range. Null = no upper bound.</summary>
    [MemoryPackOrder(1)]
    public DateTime? ToUtc { get; set; }

    /// <summary>Optional filter by project.</summary>
    [MemoryPackOrder(2)]
    public Guid? ProjectId { get; set; }

    /// <summary>Optional filter by client group.</summary>
    [MemoryPackOrder(3)]
    public Guid? ClientGroupId { get; set; }

    /// <summary>Optional filter by compute kind.</summary>
    [MemoryPackOrder(4)]
    public ContributionUsageKind? Kind { get; set; }

    /// <inheritdoc />
    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        // A ContributionUsageQuery with the same values does not match here, so results from the
        // two filter sets are never treated as equal.
        if (modelBase is not ContributionUsageQueryAdmin other) return false;

        // Kind is compared last here to follow its MemoryPack order 4. In the non-admin query,
        // Kind sits at order 2, so the two types' bytes are never interchangeable.
        return
            FromUtc.Is(other.FromUtc) &&
            ToUtc.Is(other.ToUtc) &&
            ProjectId.Is(other.ProjectId) &&
            ClientGroupId.Is(other.ClientGroupId) &&
            Kind.Is(other.Kind);
    }

    /// <inheritdoc />
    public override ModelBase Clone()
    {
        // Assigning every member keeps the clone equal under Is. A member added later must also be
        // added here and in Is.
        return new ContributionUsageQueryAdmin
        {
            FromUtc = FromUtc,
            ToUtc = ToUtc,
            ProjectId = ProjectId,
            ClientGroupId = ClientGroupId,
            Kind = Kind,
        };
    }
}
