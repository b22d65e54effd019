/*
 * Holds the optional filters for reading compute usage summaries: a UTC time range, a perspective,
 * a project, a client group and a success flag. It is a MemoryPack-serializable model with value
 * comparison and copying. Is and Clone each list every property by hand, so any new filter must be
 * added to both and given its own MemoryPackOrder.
 */
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;
using System;

namespace ObneFen.Cloud.Data.Access
{
    /// <summary>
    /// Query object used when reading compute usage summaries.
    /// </summary>
    [MemoryPackable]
    public partial class ComputeUsageQuery : ModelBase
    {
        /// <summary>
        /// MemoryPackOrder fixes each property's position in the serialized layout, so renumbering
        /// or reusing an index makes previously serialized queries load into the wrong properties.
        /// </summary>
        [MemoryPackOrder(0)]
        public DateTime? FromUtc { get; set; }

        [MemoryPackOrder(1)]
        public DateTime? ToUtc { get; set; }

        [MemoryPackOrder(2)]
        public ComputeUsagePerspective? Perspective { get; set; }

        [MemoryPackOrder(3)]
        public Guid? ProjectId { get; set; }

        [MemoryPackOrder(4)]
        public Guid? ClientGroupId { get; set; }

        [MemoryPackOrder(5)]
        public bool? Success { get; set; }

        public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
        {
            // A null argument, or any other ModelBase subtype including ComputeUsageQueryAdmin,
            // fails this pattern and yields false before any field is compared.
            if (modelBase is not ComputeUsageQuery other)
                return false;

            return FromUtc.Is(other.FromUtc) &&
                   ToUtc.Is(other.ToUtc) &&
                   Perspective.Is(other.Perspective) &&
                   ProjectId.Is(other.ProjectId) &&
                   ClientGroupId.Is(other.ClientGroupId) &&
                   Success.Is(other.Success);
        }

        public override ModelBase Clone() =>
            new ComputeUsageQuery
            {
                FromUtc = FromUtc,
                ToUtc = ToUtc,
                Perspective = Perspective,
                ProjectId = ProjectId,
                ClientGroupId = ClientGroupId,
                Success = Success
            };
    }
}
