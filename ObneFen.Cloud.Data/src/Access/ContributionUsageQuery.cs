using MemoryPack;
using ObneFen.Cloud.Data.Accounting;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Access;

/// <summary>
/// Query parameters for contribution usage reports.
/// </summary>
[MemoryPackable(GenerateType.Object)]
public partial class ContributionUsageQuery : ModelBase
{
    /// <summary>UTC start of the date range. Null = no lower bound.</summary>
    [MemoryPackOrder(0)]
    public DateTime? FromUtc { get; set; }

    /// <summary>UTC end of the date range. Null = no upper bound.</summary>
    [MemoryPackOrder(1)]
    public DateTime? ToUtc { get; set; }

    /// <summary>Optional filter by compute kind.</summary>
    [MemoryPackOrder(2)]
    public ContributionUsageKind? Kind { get; set; }

    /// <summary>Optional filter by project.</summary>
    [MemoryPackOrder(3)]
    public Guid? ProjectId { get; set; }

    /// <summary>Optional filter by client group.</summary>
    [MemoryPackOrder(4)]
    public Guid? ClientGroupId { get; set; }

    /// <inheritdoc />
    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        // Only another ContributionUsageQuery can match. An admin query with identical values
        // returns false, because its serialized field order differs.
        if (modelBase is not ContributionUsageQuery other) return false;

        // Every filter is nullable, so equality requires both sides to agree on presence as well
        // as value. A set date on one side and null on the other counts as different. The
        // tolerance argument plays no part in these comparisons.
        return
            FromUtc.Is(other.FromUtc) &&
            ToUtc.Is(other.ToUtc) &&
            Kind.Is(other.Kind) &&
            ProjectId.Is(other.ProjectId) &&
            ClientGroupId.Is(other.ClientGroupId);
    }

    /// <inheritdoc />
    public override ModelBase Clone()
    {
        // All members are value types or nullable value types, so this copy shares no state with
        // the source.
        return new ContributionUsageQuery
        {
            FromUtc = FromUtc,
            ToUtc = ToUtc,
            Kind = Kind,
            ProjectId = ProjectId,
            ClientGroupId = ClientGroupId,
        };
    }
}
