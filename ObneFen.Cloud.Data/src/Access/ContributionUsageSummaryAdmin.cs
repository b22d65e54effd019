/*
 * Carries an aggregated usage summary for the admin view: three totals, two arrays of filter
 * options, and per-contribution and per-contributor rows, all serialized by MemoryPack in declared
 * order. Is checks the totals, then the array lengths, then the elements pairwise by position.
 * Clone deep-copies every array by cloning each element.
 */
using System.Linq;
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Access;

/// <summary>
/// Aggregated contribution usage summary (admin view).
/// </summary>
[MemoryPackable]
public partial class ContributionUsageSummaryAdmin : ModelBase
{
    /// <summary>
    /// MemoryPackOrder fixes each member's slot in the binary layout, so renumbering these breaks
    /// reading previously written data.
    /// </summary>
    [MemoryPackOrder(0)]
    public int TotalCount { get; set; }

    [MemoryPackOrder(1)]
    public long TotalDurationMs { get; set; }

    [MemoryPackOrder(2)]
    public int TotalUsageCount { get; set; }

    /// <summary>
    /// Arrays default to empty because Is and Clone read Length and enumerate them without null
    /// checks; a null array makes both methods throw.
    /// </summary>
    [MemoryPackOrder(3)]
    public UsageFilterOption[] AvailableProjects { get; set; } = [];

    [MemoryPackOrder(4)]
    public UsageFilterOption[] AvailableClientGroups { get; set; } = [];

    [MemoryPackOrder(5)]
    public ContributionUsageSummaryItem[] ContributionSummaries { get; set; } = [];

    [MemoryPackOrder(6)]
    public ContributionUsageUserSummaryItem[] ContributorSummaries { get; set; } = [];

    /// <inheritdoc/>
    public override bool Is(ModelBase modelBase, double tolerance = ValueUtils.Tolerance)
    {
        if (modelBase is not ContributionUsageSummaryAdmin other)
            return false;

        // Tolerance is not passed to these scalar comparisons; it only reaches the element Is
        // calls below.
        if (!ValueUtils.Is(TotalCount, other.TotalCount))
            return false;
        if (!ValueUtils.Is(TotalDurationMs, other.TotalDurationMs))
            return false;
        if (!ValueUtils.Is(TotalUsageCount, other.TotalUsageCount))
            return false;
        // These length checks are needed because Zip stops at the shorter array: without them, [a,
        // b] against [a] would compare equal on the single pair.
        if (AvailableProjects.Length != other.AvailableProjects.Length)
            return false;
        if (AvailableClientGroups.Length != other.AvailableClientGroups.Length)
            return false;
        if (ContributionSummaries.Length != other.ContributionSummaries.Length)
            return false;
        if (ContributorSummaries.Length != other.ContributorSummaries.Length)
            return false;

        // Matching is by position, so equal items in a different order compare unequal.
        if (!AvailableProjects.Zip(other.AvailableProjects, (me, otherItem) => me.Is(otherItem, tolerance)).All(me => me))
            return false;
        if (!AvailableClientGroups.Zip(other.AvailableClientGroups, (me, otherItem) => me.Is(otherItem, tolerance)).All(me => me))
            return false;
        if (!ContributionSummaries.Zip(other.ContributionSummaries, (me, otherItem) => me.Is(otherItem, tolerance)).All(me => me))
            return false;
        return ContributorSummaries.Zip(other.ContributorSummaries, (me, otherItem) => me.Is(otherItem, tolerance)).All(me => me);
    }

    /// <inheritdoc/>
    public override ModelBase Clone()
    {
        // Cloning each element keeps the copy from sharing element objects with this instance;
        // each cast requires the element's Clone to return its own type.
        return new ContributionUsageSummaryAdmin
        {
            TotalCount = TotalCount,
            TotalDurationMs = TotalDurationMs,
            TotalUsageCount = TotalUsageCount,
            AvailableProjects = AvailableProjects.Select(me => (UsageFilterOption)me.Clone()).ToArray(),
            AvailableClientGroups = AvailableClientGroups.Select(me => (UsageFilterOption)me.Clone()).ToArray(),
            ContributionSummaries = ContributionSummaries.Select(me => (ContributionUsageSummaryItem)me.Clone()).ToArray(),
            ContributorSummaries = ContributorSummaries.Select(me => (ContributionUsageUserSummaryItem)me.Clone()).ToArray()
        };
    }
}
