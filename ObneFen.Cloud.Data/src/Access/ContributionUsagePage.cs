using ObneFen.Common.Attributes;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

using MemoryPack;

namespace ObneFen.Cloud.Data.Access;

/// <summary>
/// Aggregate response for the Contribution Usage rubric: the dropdown source
/// for filters, an overall summary line, contribution/consumer summaries, and
/// a paged item list.
/// </summary>
[MemoryPackable]
public partial class ContributionUsagePage : ModelBase
{
    /// <summary>Total contribution usage entries matching the filters.</summary>
    [MemoryPackOrder(0)]
    public int TotalCount { get; set; }

    /// <summary>Sum of usage durations across the whole filtered scope.</summary>
    [MemoryPackOrder(1)]
    public long TotalDurationMs { get; set; }

    /// <summary>Sum of usage counts across the whole filtered scope.</summary>
    [MemoryPackOrder(2)]
    public int TotalUsageCount { get; set; }

    /// <summary>Project names available to filter on (project dropdown source).</summary>
    [MemoryPackOrder(3)]
    public UsageFilterOption[] AvailableProjects { get; set; } = [];

    /// <summary>Client groups available to filter on (client-group dropdown source).</summary>
    [MemoryPackOrder(4)]
    public UsageFilterOption[] AvailableClientGroups { get; set; } = [];

    /// <summary>Aggregated usage per contribution (origin project + datasource).</summary>
    [MemoryPackOrder(5)]
    public ContributionUsageSummaryItem[] ContributionSummaries { get; set; } = [];

    /// <summary>Aggregated usage per consuming project.</summary>
    [MemoryPackOrder(6)]
    public ContributionUsageConsumerSummaryItem[] ConsumerSummaries { get; set; } = [];

    /// <summary>Aggregated usage per provider user.</summary>
    [MemoryPackOrder(7)]
    public ContributionUsageProviderSummaryItem[] ProviderSummaries { get; set; } = [];

    /// <summary>One page of contribution usage entries.</summary>
    [MemoryPackOrder(8)]
    public ContributionUsageListItem[] Items { get; set; } = [];

    #region ModelBase

    /// <inheritdoc />
    public override bool Is(ModelBase? modelBase, double tolerance = TOLERANCE)
    {
        // Only another ContributionUsagePage can match; null or any other ModelBase type yields
        // false.
        if (modelBase is not ContributionUsagePage other)
        {
            // Returning false here means a page never equals a model of a different type, even one
            // with the same totals.
            return false;
        }

        // Lengths are compared before the element-wise checks because Zip stops at the shorter
        // array, so without them a page whose arrays are a prefix of the other's would compare
        // equal. The && chain short-circuits, so the costlier per-element comparisons run only
        // once every count and length already matches.
        return ValueUtils.Is(TotalCount, other.TotalCount)
            && ValueUtils.Is(TotalDurationMs, other.TotalDurationMs)
            && ValueUtils.Is(TotalUsageCount, other.TotalUsageCount)
            && AvailableProjects.Length == other.AvailableProjects.Length
            && AvailableClientGroups.Length == other.AvailableClientGroups.Length
            && ContributionSummaries.Length == other.ContributionSummaries.Length
            && ConsumerSummaries.Length == other.ConsumerSummaries.Length
            && ProviderSummaries.Length == other.ProviderSummaries.Length
            && Items.Length == other.Items.Length
            && AvailableProjects.Zip(other.AvailableProjects, (me, otherItem) => me.Is(otherItem, tolerance)).All(me => me)
            && AvailableClientGroups.Zip(other.AvailableClientGroups, (me, otherItem) => me.Is(otherItem, tolerance)).All(me => me)
            && ContributionSummaries.Zip(other.ContributionSummaries, (me, otherItem) => me.Is(otherItem, tolerance)).All(me => me)
            && ConsumerSummaries.Zip(other.ConsumerSummaries, (me, otherItem) => me.Is(otherItem, tolerance)).All(me => me)
            && ProviderSummaries.Zip(other.ProviderSummaries, (me, otherItem) => me.Is(otherItem, tolerance)).All(me => me)
            && Items.Zip(other.Items, (me, otherItem) => me.Is(otherItem, tolerance)).All(me => me);
    }

    /// <inheritdoc />
    public override ModelBase Clone()
    {
        // Every array is rebuilt from element clones rather than shared, so changing an item in
        // the copy leaves the source page untouched. The element casts hold only while each
        // element type's Clone returns its own type.
        return new ContributionUsagePage
        {
            TotalCount = TotalCount,
            TotalDurationMs = TotalDurationMs,
            TotalUsageCount = TotalUsageCount,
            AvailableProjects = AvailableProjects.Select(me => (UsageFilterOption)me.Clone()).ToArray(),
            AvailableClientGroups = AvailableClientGroups.Select(me => (UsageFilterOption)me.Clone()).ToArray(),
            ContributionSummaries = ContributionSummaries.Select(me => (ContributionUsageSummaryItem)me.Clone()).ToArray(),
            ConsumerSummaries = ConsumerSummaries.Select(me => (ContributionUsageConsumerSummaryItem)me.Clone()).ToArray(),
            ProviderSummaries = ProviderSummaries.Select(me => (ContributionUsageProviderSummaryItem)me.Clone()).ToArray(),
            Items = Items.Select(me => (ContributionUsageListItem)me.Clone()).ToArray(),
        };
    }

    #endregion
}

/// <summary>
/// Contribution usage of one provider user, aggregated across all
/// their usage entries.
/// </summary>
[MemoryPackable]
public partial class ContributionUsageProviderSummaryItem : ModelBase
{
    /// <summary>Provider user ID.</summary>
    [MemoryPackOrder(0)]
    public string ProviderUserId { get; set; }

    /// <summary>Number of their contribution usage entries.</summary>
    [MemoryPackOrder(1)]
    public int EntryCount { get; set; }

    /// <summary>Sum of usage durations across those entries.</summary>
    [MemoryPackOrder(2)]
    public long TotalDurationMs { get; set; }

    /// <summary>Sum of usage counts across those entries.</summary>
    [MemoryPackOrder(3)]
    public int TotalUsageCount { get; set; }

    #region ModelBase

    /// <inheritdoc />
    public override bool Is(ModelBase? modelBase, double tolerance = TOLERANCE)
    {
        // Only another provider summary can match; null or any other ModelBase type yields false.
        if (modelBase is not ContributionUsageProviderSummaryItem other)
        {
            // Returning false here means a provider summary never equals a model of a different
            // type.
            return false;
        }

        // The tolerance is not passed on because every field here is a string or an integer.
        return ValueUtils.Is(ProviderUserId, other.ProviderUserId)
            && ValueUtils.Is(EntryCount, other.EntryCount)
            && ValueUtils.Is(TotalDurationMs, other.TotalDurationMs)
            && ValueUtils.Is(TotalUsageCount, other.TotalUsageCount);
    }

    /// <inheritdoc />
    public override ModelBase Clone()
    {
        // Every member is a string or a value type, so copying them field by field is a full deep
        // copy.
        return new ContributionUsageProviderSummaryItem
        {
            ProviderUserId = ProviderUserId,
            EntryCount = EntryCount,
            TotalDurationMs = TotalDurationMs,
            TotalUsageCount = TotalUsageCount,
        };
    }

    #endregion
}
