/*
 * Holds one contributor's aggregated row in the admin usage summary: a user id with an entry
 * count, a duration in milliseconds and a usage count. MemoryPack serializes these in declared
 * order, and Is and Clone compare and copy them field by field.
 */
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Access;

/// <summary>
/// Aggregated contribution usage per contributor for admin summary.
/// </summary>
[MemoryPackable]
public partial class ContributionUsageUserSummaryItem : ModelBase
{
    /// <summary>
    /// Despite the non-nullable type, this starts as null until it is assigned or deserialized.
    /// </summary>
    [MemoryPackOrder(0)]
    public string UserId { get; set; } = null!;

    [MemoryPackOrder(1)]
    public int EntryCount { get; set; }

    [MemoryPackOrder(2)]
    public long DurationMs { get; set; }

    [MemoryPackOrder(3)]
    public int UsageCount { get; set; }

    /// <inheritdoc/>
    public override bool Is(ModelBase modelBase, double tolerance = ValueUtils.Tolerance)
    {
        if (modelBase is not ContributionUsageUserSummaryItem other)
            return false;

        // Fields are compared in declared order, stopping at the first mismatch; tolerance goes
        // unused here.
        return ValueUtils.Is(UserId, other.UserId)
            && ValueUtils.Is(EntryCount, other.EntryCount)
            && ValueUtils.Is(DurationMs, other.DurationMs)
            && ValueUtils.Is(UsageCount, other.UsageCount);
    }

    /// <inheritdoc/>
    public override ModelBase Clone()
    {
        return new ContributionUsageUserSummaryItem
        {
            UserId = UserId,
            EntryCount = EntryCount,
            DurationMs = DurationMs,
            UsageCount = UsageCount
        };
    }
}
