using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Access;

/// <summary>
/// Aggregation shape for the activity chart (<c>ListComputeUsages</c>): the "Client" dimension
/// is the counterparty user:
/// Provider's vantage — <see cref="CounterpartyUserId"/> is the <b>consumer user</b>
/// (the old "consumer group" notion collapses to a user — a provider's container
/// boundary is a user core, not a client group);
/// Consumer's vantage — <see cref="CounterpartyUserId"/> is the executing
/// <b>provider user</b>.
/// </summary>
[MemoryPackable]
public partial class ComputeUsageCounterpartySummaryItem : ModelBase
{
    /// <summary>Which vantage this row was mirrored from.</summary>
    [MemoryPackOrder(0)]
    public ComputeUsagePerspective Perspective { get; set; }

    /// <summary>
    /// The counterparty user id — the consumer user (Provider vantage) or the
    /// executing provider user (Consumer vantage).
    /// </summary>
    [MemoryPackOrder(1)]
    public string CounterpartyUserId { get; set; }

    /// <summary>Number of usage records in the bucket.</summary>
    [MemoryPackOrder(2)]
    public int EntryCount { get; set; }

    /// <summary>Summed wall-clock duration in milliseconds.</summary>
    [MemoryPackOrder(3)]
    public long DurationMs { get; set; }

    /// <summary>Summed executed-task counts.</summary>
    [MemoryPackOrder(4)]
    public int TaskCount { get; set; }

    /// <inheritdoc />
    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        // As in the list row, only this exact type can match and null returns false; tolerance
        // goes unused since all five fields are exact values.
        if (modelBase is not ComputeUsageCounterpartySummaryItem other)
            return false;

        // Perspective is compared too, so the same counterparty summed from the Provider and the
        // Consumer vantage gives two unequal buckets. DurationMs is a long sum, while TaskCount is
        // an int sum and can overflow on very large buckets; equality compares the stored totals
        // as they are.
        return Perspective.Is(other.Perspective) &&
               CounterpartyUserId.Is(other.CounterpartyUserId) &&
               EntryCount.Is(other.EntryCount) &&
               DurationMs.Is(other.DurationMs) &&
               TaskCount.Is(other.TaskCount);
    }

    /// <inheritdoc />
    public override ModelBase Clone() =>
        new ComputeUsageCounterpartySummaryItem
        {
            Perspective = Perspective,
            CounterpartyUserId = CounterpartyUserId,
            EntryCount = EntryCount,
            DurationMs = DurationMs,
            TaskCount = TaskCount
        };
}
