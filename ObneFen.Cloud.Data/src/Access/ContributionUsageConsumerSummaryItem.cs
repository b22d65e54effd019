using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Access;

/// <summary>
/// Aggregated contribution usage for a single consumer, showing how much resource a contributor
/// has granted to a specific consumer.
/// </summary>
[MemoryPackable]
public partial class ContributionUsageConsumerSummaryItem : ModelBase
{
    #region Properties

    /// <summary>
    /// Gets or sets the unique identifier of the consumer.
    /// </summary>
    [MemoryPackOrder(0)]
    public string ConsumerUserId { get; set; } = null!;

    /// <summary>
    /// Gets or sets the number of usage entries involving this consumer.
    /// </summary>
    [MemoryPackOrder(1)]
    public int EntryCount { get; set; }

    /// <summary>
    /// Gets or sets the total accumulated execution duration in milliseconds.
    /// </summary>
    [MemoryPackOrder(2)]
    public long TotalDurationMs { get; set; }

    /// <summary>
    /// Gets or sets the total number of times the contributor's resource was used by this consumer.
    /// </summary>
    [MemoryPackOrder(3)]
    public int TotalUsageCount { get; set; }

    #endregion

    #region ModelBase

    /// <inheritdoc />
    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE) =>
        modelBase is ContributionUsageConsumerSummaryItem other
        && ValueUtils.Is(ConsumerUserId, other.ConsumerUserId)
        && ValueUtils.Is(EntryCount, other.EntryCount)
        && ValueUtils.Is(TotalDurationMs, other.TotalDurationMs)
        && ValueUtils.Is(TotalUsageCount, other.TotalUsageCount);

    /// <inheritdoc />
    public override ModelBase Clone() => new ContributionUsageConsumerSummaryItem
    {
        ConsumerUserId = ConsumerUserId,
        EntryCount = EntryCount,
        TotalDurationMs = TotalDurationMs,
        TotalUsageCount = TotalUsageCount
    };

    #endregion
}
