using System;
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Controllers
{
    /// <summary>
    /// Metadata-only controller descriptor. Organization lifecycle selection lives in
    /// <c>ObneFen.Cloud.Contracts.WitCloudControllerRelease</c>.
    /// </summary>
    [MemoryPackable]
    public partial class ControllerInfo : ModelBase
    {
        /// <summary>Gets or sets the unique identifier.</summary>
        [MemoryPackOrder(0)]
        public Guid Id { get; set; }

        /// <summary>Gets or sets the controller name.</summary>
        [MemoryPackOrder(1)]
        public string Name { get; set; }

        /// <summary>Gets or sets the controller version.</summary>
        [MemoryPackOrder(2)]
        public string Version { get; set; }

        /// <summary>Gets or sets the controller description.</summary>
        [MemoryPackOrder(3)]
        public string? Description { get; set; }

        /// <summary>Gets or sets the archive size in bytes.</summary>
        [MemoryPackOrder(4)]
        public long ArchiveSizeBytes { get; set; }

        /// <summary>Gets or sets the blob id of the archive.</summary>
        [MemoryPackOrder(5)]
        public Guid? ArchiveBlobId { get; set; }

        /// <summary>
        /// Gets or sets the runtime target identifier (e.g. <c>"win-x64"</c>, <c>"linux-x64"</c>).
        /// Used to route commands to nodes that match this controller's runtime.
        /// </summary>
        [MemoryPackOrder(6)]
        public string? RuntimeTarget { get; set; }

        /// <summary>Gets or sets how this controller interacts with nodes.</summary>
        [MemoryPackOrder(7)]
        public WitControllerType ControllerType { get; set; }

        /// <inheritdoc />
        public override bool Is(ModelBase? modelBase, double tolerance = TOLERANCE)
        {
            // Only another ControllerInfo can compare equal. Any other type or null gives false.
            if (modelBase is not ControllerInfo other)
                return false;

            // Every serialized member takes part, including Id, so two descriptors with the same
            // name and version but different ids are not equal.
            return ValueUtils.Is(Id, other.Id)
                && ValueUtils.Is(Name, other.Name)
                && ValueUtils.Is(Version, other.Version)
                && ValueUtils.Is(Description, other.Description)
                && ValueUtils.Is(ArchiveSizeBytes, other.ArchiveSizeBytes)
                && ValueUtils.Is(ArchiveBlobId, other.ArchiveBlobId)
                && ValueUtils.Is(RuntimeTarget, other.RuntimeTarget)
                && ValueUtils.Is(ControllerType, other.ControllerType);
        }

        /// <inheritdoc />
        public override ModelBase Clone()
        {
            // A member-by-member copy. Every member is a value type, an enum or a string, so the
            // clone shares no mutable state with the source.
            return new ControllerInfo
            {
                Id = Id,
                Name = Name,
                Version = Version,
                Description = Description,
                ArchiveSizeBytes = ArchiveSizeBytes,
                ArchiveBlobId = ArchiveBlobId,
                RuntimeTarget = RuntimeTarget,
                ControllerType = ControllerType
            };
        }
    }
}
