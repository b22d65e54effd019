using System.Linq;
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Access;

/// <summary>
/// Filtered page returned to an end client from a filtered usage request. Carries
/// the requested slice (<see cref="Items"/>), a full-scope total count for
/// pagination, project-summary aggregates over the full filter scope so the
/// project card stays in sync with paging, and the distinct project options
/// available under the non-project filters so the project dropdown reflects
/// what is actually in scope.
/// </summary>
[MemoryPackable]
public partial class ComputeUsagePage : ModelBase
{
    /// <summary>Total number of entries across the full filter scope. Useful when the consumer asks for an
    /// empty range and only wants the totals.</summary>
    [MemoryPackOrder(0)]
    public int TotalCount { get; set; }

    /// <summary>Sum of provided duration in milliseconds across the full filter scope.</summary>
    [MemoryPackOrder(1)]
    public long ProvidedDurationMs { get; set; }

    /// <summary>Sum of consumed duration in milliseconds across the full filter scope.</summary>
    [MemoryPackOrder(2)]
    public long ConsumedDurationMs { get; set; }

    /// <summary>Number of task entries with PerformerIndicator = Provided across the full filter scope.</summary>
    [MemoryPackOrder(3)]
    public int ProvidedTaskCount { get; set; }

    /// <summary>Number of task entries with PerformerIndicator = Consumed across the full filter scope.</summary>
    [MemoryPackOrder(4)]
    public int ConsumedTaskCount { get; set; }

    /// <summary>
    /// Distinct projects present in the visible scope of the caller after the
    /// non-project filters and DS direction have been applied, so the project
    /// dropdown lines up with what the page actually contains even when the
    /// project filter is empty.
    /// </summary>
    [MemoryPackOrder(5)]
    public UsageFilterOption[] AvailableProjects { get; set; } = [];

    /// <summary>
    /// Distinct counterparty groups present in the visible scope of the
    /// caller, mirroring <see cref="AvailableProjects"/>: every option's
    /// <see cref="UsageFilterOption.Id"/> is the counterparty guid and
    /// <see cref="UsageFilterOption.Name"/> is the human-readable label.
    /// Rendered as multi-select chips rather than a dropdown so users can
    /// scope the page to several counterparties at once.
    /// </summary>
    [MemoryPackOrder(6)]
    public UsageFilterOption[] AvailableClientGroups { get; set; } = [];

    /// <summary>
    /// Per-project rollups over the full filter scope (paging-independent), so
    /// the project card's entry-count and duration totals do not bounce when
    /// the page changes.
    /// </summary>
    [MemoryPackOrder(7)]
    public ComputeUsageProjectSummaryItem[] ProjectSummaries { get; set; } = [];

    /// <summary>
    /// Per-counterparty rollups over the full filter scope, mirroring
    /// <see cref="ProjectSummaries"/> but keyed by counterparty id from the
    /// <c>Counterparty</c> table so the card paints a name without an
    /// extra round trip.
    /// </summary>
    [MemoryPackOrder(8)]
    public ComputeUsageCounterpartySummaryItem[] CounterpartySummaries { get; set; } = [];

    /// <summary>The requested page slice. May be empty when the range starts past the end.</summary>
    [MemoryPackOrder(9)]
    public ComputeUsageListItem[] Items { get; set; } = [];

    /// <summary>
    /// Structural equality with another page: every total must match, and every array must hold
    /// matching elements in the same order. The tolerance is only forwarded to the element
    /// comparisons, since the totals here are integers.
    /// </summary>
    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
        {
                // A null or any other model type is never equal, so a mismatched type returns
                // false instead of throwing.
                if (modelBase is not ComputeUsagePage other)
                        return false;

                // The five length checks must come before the Zip comparisons, because Zip stops
                // at the shorter array: [a, b] against [a] would otherwise compare only the first
                // pair and report equal. The && chain short-circuits, so a length mismatch skips
                // the element walk. The comparison is order-sensitive, so the same options in a
                // different order compare unequal. Every array is read without a null check, so
                // each must be non-null; the initializers supply [] for that.
                return TotalCount.Is(other.TotalCount) &&
                           ProvidedDurationMs.Is(other.ProvidedDurationMs) &&
                           ConsumedDurationMs.Is(other.ConsumedDurationMs) &&
                           ProvidedTaskCount.Is(other.ProvidedTaskCount) &&
                           ConsumedTaskCount.Is(other.ConsumedTaskCount) &&
                           AvailableProjects.Length == other.AvailableProjects.Length &&
                           AvailableClientGroups.Length == other.AvailableClientGroups.Length &&
                           ProjectSummaries.Length == other.ProjectSummaries.Length &&
                           CounterpartySummaries.Length == other.CounterpartySummaries.Length &&
                           Items.Length == other.Items.Length &&
                           AvailableProjects.Zip(other.AvailableProjects, (me, otherItem) => me.Is(otherItem, tolerance)).All(me => me) &&
                           AvailableClientGroups.Zip(other.AvailableClientGroups, (me, otherItem) => me.Is(otherItem, tolerance)).All(me => me) &&
                           ProjectSummaries.Zip(other.ProjectSummaries, (me, otherItem) => me.Is(otherItem, tolerance)).All(me => me) &&
                           CounterpartySummaries.Zip(other.CounterpartySummaries, (me, otherItem) => me.Is(otherItem, tolerance)).All(me => me) &&
                           Items.Zip(other.Items, (me, otherItem) => me.Is(otherItem, tolerance)).All(me => me);
        }

        /// <summary>
        /// Deep copy: each array is rebuilt and every element cloned, so editing an element of the
        /// copy never changes this page or its rollups.
        /// </summary>
        public override ModelBase Clone()
        {
                // Each cast assumes the element's Clone returns its own type; any other ModelBase
                // would throw InvalidCastException. Empty arrays clone to new empty arrays.
                return new ComputeUsagePage
                {
                        TotalCount = TotalCount,
                        ProvidedDurationMs = ProvidedDurationMs,
                        ConsumedDurationMs = ConsumedDurationMs,
                        ProvidedTaskCount = ProvidedTaskCount,
                        ConsumedTaskCount = ConsumedTaskCount,
                        AvailableProjects = AvailableProjects.Select(me => (UsageFilterOption)me.Clone()).ToArray(),
                        AvailableClientGroups = AvailableClientGroups.Select(me => (UsageFilterOption)me.Clone()).ToArray(),
                        ProjectSummaries = ProjectSummaries.Select(me => (ComputeUsageProjectSummaryItem)me.Clone()).ToArray(),
                        CounterpartySummaries = CounterpartySummaries.Select(me => (ComputeUsageCounterpartySummaryItem)me.Clone()).ToArray(),
                        Items = Items.Select(me => (ComputeUsageListItem)me.Clone()).ToArray()
                };
        }
}
