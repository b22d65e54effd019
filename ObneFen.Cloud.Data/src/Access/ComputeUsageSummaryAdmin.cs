using System.Linq;
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Access;

/// <summary>
/// Aggregated compute usage totals for the admin view, including per-user breakdowns by role.
/// </summary>
[MemoryPackable]
public partial class ComputeUsageSummaryAdmin : ModelBase
{
    #region Properties

    /// <summary>
    /// Gets or sets the total number of usage entries in the summary.
    /// </summary>
    [MemoryPackOrder(0)]
    public int TotalCount { get; set; }

    /// <summary>
    /// Gets or sets the total accumulated execution duration in milliseconds.
    /// </summary>
    [MemoryPackOrder(1)]
    public long TotalDurationMs { get; set; }

    /// <summary>
    /// Gets or sets the total number of completed tasks.
    /// </summary>
    [MemoryPackOrder(2)]
    public int TotalTaskCount { get; set; }

    /// <summary>
    /// Gets or sets the number of successfully completed tasks.
    /// </summary>
    [MemoryPackOrder(3)]
    public int SuccessCount { get; set; }

    /// <summary>
    /// Gets or sets the number of failed or cancelled tasks.
    /// </summary>
    [MemoryPackOrder(4)]
    public int FailureCount { get; set; }

    /// <summary>
    /// Gets or sets the usage counts grouped by project, available as filter options.
    /// </summary>
    [MemoryPackOrder(5)]
    public UsageFilterOption[] AvailableProjects { get; set; } = [];

    /// <summary>
    /// Gets or sets the usage counts grouped by client group, available as filter options.
    /// </summary>
    [MemoryPackOrder(6)]
    public UsageFilterOption[] AvailableClientGroups { get; set; } = [];

    /// <summary>
    /// Gets or sets usage summaries for users acting as providers.
    /// </summary>
    [MemoryPackOrder(7)]
    public ComputeUsageUserSummaryItem[] ProviderSummaries { get; set; } = [];

    /// <summary>
    /// Gets or sets usage summaries for users acting as consumers.
    /// </summary>
    [MemoryPackOrder(8)]
    public ComputeUsageUserSummaryItem[] ConsumerSummaries { get; set; } = [];

    #endregion

    #region ModelBase

    /// <inheritdoc />
    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        // Only another ComputeUsageSummaryAdmin can be equal, so a different ModelBase type gives
        // false rather than an exception.
        if (modelBase is not ComputeUsageSummaryAdmin other)
            return false;

        // Lengths are compared before the Zip calls because Zip stops at the shorter array, so
        // without them a summary with extra trailing items would compare equal to one without.
        // Array items are matched by position, so the same items in a different order make the
        // summaries unequal. The tolerance is passed down to each item's Is; the scalar totals
        // here are compared exactly.
        return ValueUtils.Is(TotalCount, other.TotalCount)
            && ValueUtils.Is(TotalDurationMs, other.TotalDurationMs)
            && ValueUtils.Is(TotalTaskCount, other.TotalTaskCount)
            && ValueUtils.Is(SuccessCount, other.SuccessCount)
            && ValueUtils.Is(FailureCount, other.FailureCount)
            && AvailableProjects.Length == other.AvailableProjects.Length
            && AvailableClientGroups.Length == other.AvailableClientGroups.Length
            && ProviderSummaries.Length == other.ProviderSummaries.Length
            && ConsumerSummaries.Length == other.ConsumerSummaries.Length
            && AvailableProjects.Zip(other.AvailableProjects, (me, otherItem) => me.Is(otherItem, tolerance)).All(me => me)
            && AvailableClientGroups.Zip(other.AvailableClientGroups, (me, otherItem) => me.Is(otherItem, tolerance)).All(me => me)
            && ProviderSummaries.Zip(other.ProviderSummaries, (me, otherItem) => me.Is(otherItem, tolerance)).All(me => me)
            && ConsumerSummaries.Zip(other.ConsumerSummaries, (me, otherItem) => me.Is(otherItem, tolerance)).All(me => me);
    }

    /// <inheritdoc />
    public override ModelBase Clone() => new ComputeUsageSummaryAdmin
    {
        TotalCount = TotalCount,
        TotalDurationMs = TotalDurationMs,
        TotalTaskCount = TotalTaskCount,
        SuccessCount = SuccessCount,
        FailureCount = FailureCount,
        AvailableProjects = AvailableProjects.Select(me => (UsageFilterOption)me.Clone()).ToArray(),
        AvailableClientGroups = AvailableClientGroups.Select(me => (UsageFilterOption)me.Clone()).ToArray(),
        ProviderSummaries = ProviderSummaries.Select(me => (ComputeUsageUserSummaryItem)me.Clone()).ToArray(),
        ConsumerSummaries = ConsumerSummaries.Select(me => (ComputeUsageUserSummaryItem)me.Clone()).ToArray()
    };

    #endregion
}
