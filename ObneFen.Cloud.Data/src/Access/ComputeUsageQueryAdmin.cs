/*
 * Holds the administrative set of optional compute usage filters: a UTC time range, a project, a
 * client group and a success flag, with no perspective. It is a MemoryPack-serializable model
 * whose Is compares every filter and whose Clone copies each one into a new instance.
 */
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;
using System;

namespace ObneFen.Cloud.Data.Access
{
    /// <summary>
    /// Administrative query object used when reading compute usage summaries.
    /// </summary>
    [MemoryPackable]
    public partial class ComputeUsageQueryAdmin : ModelBase
    {
        [MemoryPackOrder(0)]
        public DateTime? FromUtc { get; set; }

        [MemoryPackOrder(1)]
        public DateTime? ToUtc { get; set; }

        /// <summary>
        /// Without a perspective field, ProjectId takes index 2 here but index 3 in
        /// ComputeUsageQuery, so neither type's serialized form can be read as the other.
        /// </summary>
        [MemoryPackOrder(2)]
        public Guid? ProjectId { get; set; }

        [MemoryPackOrder(3)]
        public Guid? ClientGroupId { get; set; }

        [MemoryPackOrder(4)]
        public bool? Success { get; set; }

        public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
        {
            if (modelBase is not ComputeUsageQueryAdmin other)
                return false;

            return FromUtc.Is(other.FromUtc) &&
                   ToUtc.Is(other.ToUtc) &&
                   ProjectId.Is(other.ProjectId) &&
                   ClientGroupId.Is(other.ClientGroupId) &&
                   Success.Is(other.Success);
        }

        public override ModelBase Clone() =>
            new ComputeUsageQueryAdmin
            {
                FromUtc = FromUtc,
                ToUtc = ToUtc,
                ProjectId = ProjectId,
                ClientGroupId = ClientGroupId,
                Success = Success
            };
    }
}
