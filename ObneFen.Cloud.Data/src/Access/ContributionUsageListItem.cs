/*
 * Holds one contribution usage record as a MemoryPack-serializable model, with value comparison
 * and copying as ModelBase requires. Each property carries a fixed MemoryPackOrder index, so the
 * binary layout follows those numbers rather than declaration order. Is compares every property
 * with its counterpart, and Clone copies all of them into a new instance.
 */
using MemoryPack;
using ObneFen.Cloud.Data.Accounting;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;
using System;

namespace ObneFen.Cloud.Data.Access
{
    /// <summary>
    /// Wire / list projection of a single contribution usage record.
    /// </summary>
    [MemoryPackable]
    public partial class ContributionUsageListItem : ModelBase
    {
        #region Properties

        /// <summary>
        /// The order indexes define the serialized layout: changing or reusing an index breaks
        /// reading data written under the old layout, so a new property needs the next unused
        /// index.
        /// </summary>
        [MemoryPackOrder(0)]
        public Guid UsageId { get; set; }

        [MemoryPackOrder(1)]
        public DateTime CreatedAtUtc { get; set; }

        [MemoryPackOrder(2)]
        public ContributionUsageKind Kind { get; set; }

        [MemoryPackOrder(3)]
        public string? ContributionName { get; set; }

        [MemoryPackOrder(4)]
        public string? ConsumerUserId { get; set; }

        [MemoryPackOrder(5)]
        public string? ProviderUserId { get; set; }

        [MemoryPackOrder(6)]
        public Guid? ProjectId { get; set; }

        [MemoryPackOrder(7)]
        public string? ProjectName { get; set; }

        [MemoryPackOrder(8)]
        public Guid? ClientGroupId { get; set; }

        [MemoryPackOrder(9)]
        public string? ClientGroupName { get; set; }

        [MemoryPackOrder(10)]
        public long DurationMs { get; set; }

        [MemoryPackOrder(11)]
        public int UsageCount { get; set; }

        #endregion

        #region ModelBase Overrides

        /// <summary>
        /// When adding a property, extend this comparison and Clone together, or equality and
        /// copies will silently ignore it.
        /// </summary>
        public override bool Is(ModelBase? modelBase, double tolerance = TOLERANCE)
        {
            // Null or an object of another type yields false, so comparison never throws on
            // mismatched input.
            if (modelBase is not ContributionUsageListItem item)
            {
                return false;
            }

            // Each property goes through its Is extension, and && stops at the first mismatch, so
            // later properties are skipped once one differs.
            return
                UsageId             .Is(item.UsageId) &&
                CreatedAtUtc        .Is(item.CreatedAtUtc) &&
                Kind                .Is(item.Kind) &&
                ContributionName    .Is(item.ContributionName) &&
                ConsumerUserId      .Is(item.ConsumerUserId) &&
                ProviderUserId      .Is(item.ProviderUserId) &&
                ProjectId           .Is(item.ProjectId) &&
                ProjectName         .Is(item.ProjectName) &&
                ClientGroupId       .Is(item.ClientGroupId) &&
                ClientGroupName     .Is(item.ClientGroupName) &&
                DurationMs          .Is(item.DurationMs) &&
                UsageCount          .Is(item.UsageCount);
        }

        /// <inheritdoc />
        public override ModelBase Clone()
        {
            // Every property is an immutable string or a value type, so this member-wise copy
            // leaves the clone sharing no mutable state with the source.
            return new ContributionUsageListItem
            {
                UsageId             = UsageId,
                CreatedAtUtc        = CreatedAtUtc,
                Kind                = Kind,
                ContributionName    = ContributionName,
                ConsumerUserId      = ConsumerUserId,
                ProviderUserId      = ProviderUserId,
                ProjectId           = ProjectId,
                ProjectName         = ProjectName,
                ClientGroupId       = ClientGroupId,
                ClientGroupName     = ClientGroupName,
                DurationMs          = DurationMs,
                UsageCount          = UsageCount
            };
        }

        #endregion
    }
}
