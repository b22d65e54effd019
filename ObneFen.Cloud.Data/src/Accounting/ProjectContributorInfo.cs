/*
 * Records one user's share of a project's work, a duration in milliseconds and a task count, as a
 * serializable model whose Is compares all three values and whose Clone copies them.
 */
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Accounting
{
    [MemoryPackable]
    public partial class ProjectContributorInfo : ModelBase
    {
        public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
        {
            if (modelBase is not ProjectContributorInfo model)
                return false;

            return UserId.Is(model.UserId)
                && DurationMs.Is(model.DurationMs)
                && TaskCount.Is(model.TaskCount);
        }

        public override ModelBase Clone() => new ProjectContributorInfo
        {
            UserId = UserId,
            DurationMs = DurationMs,
            TaskCount = TaskCount
        };

        [MemoryPackOrder(0)] public string? UserId { get; set; }
        /// <summary>
        /// A long holds millisecond totals past int's limit of 2,147,483,647, which is about 24.8
        /// days.
        /// </summary>
        [MemoryPackOrder(1)] public long DurationMs { get; set; }
        [MemoryPackOrder(2)] public int TaskCount { get; set; }
    }
}
