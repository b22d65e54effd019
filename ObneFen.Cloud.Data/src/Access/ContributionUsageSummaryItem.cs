/*
 * Holds one aggregated row of the admin usage summary: a usage kind and a contribution name, with
 * entry, duration and usage totals. MemoryPack serializes the five members in declared order, and
 * Is and Clone compare and copy them field by field.
 */
using MemoryPack;
using ObneFen.Cloud.Data.Accounting;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Access;

/// <summary>
/// Aggregated contribution usage entry for admin summary.
/// </summary>
[MemoryPackable]
public partial class ContributionUsageSummaryItem : ModelBase
{
    [MemoryPackOrder(0)]
    public ContributionUsageKind Kind { get; set; }

    /// <summary>
    /// null! only silences the nullable warning; a new instance holds null here until the name is
    /// assigned or deserialized.
    /// </summary>
    [MemoryPackOrder(1)]
    public string ContributionName { get; set; } = null!;

    [MemoryPackOrder(2)]
    public int EntryCount { get; set; }

    [MemoryPackOrder(3)]
    public long TotalDurationMs { get; set; }

    [MemoryPackOrder(4)]
    public int TotalUsageCount { get; set; }

    /// <inheritdoc/>
    public override bool Is(ModelBase modelBase, double tolerance = ValueUtils.Tolerance)
    {
        if (modelBase is not ContributionUsageSummaryItem other)
            return false;

        // The && chain stops at the first differing field, and tolerance is not passed to any of
        // these comparisons.
        return ValueUtils.Is(Kind, other.Kind)
            && ValueUtils.Is(ContributionName, other.ContributionName)
            && ValueUtils.Is(EntryCount, other.EntryCount)
            && ValueUtils.Is(TotalDurationMs, other.TotalDurationMs)
            && ValueUtils.Is(TotalUsageCount, other.TotalUsageCount);
    }

    /// <inheritdoc/>
    public override ModelBase Clone()
    {
        // Members are copied by plain assignment, with no nested Clone calls.
        return new ContributionUsageSummaryItem
        {
            Kind = Kind,
            ContributionName = ContributionName,
            EntryCount = EntryCount,
            TotalDurationMs = TotalDurationMs,
            TotalUsageCount = TotalUsageCount
        };
    }
}
