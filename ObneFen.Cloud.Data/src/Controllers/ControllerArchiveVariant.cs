using System;
using System.Collections.Generic;
using System.Linq;
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Collections;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Controllers
{
    /// <summary>
    /// Compatibility projection over a runtime-specific controller publication.
    /// The real variant contract lives in <c>WitCloudControllerVariant</c> and
    /// the server-computed runtime compatibility fields live in
    /// <c>WitCloudControllerReleaseRuntime</c>.
    /// </summary>
    [MemoryPackable]
    public partial class ControllerArchiveVariant : ModelBase
    {
        /// <summary>Gets or sets the runtime target.</summary>
        [MemoryPackOrder(0)]
        public string? RuntimeTarget { get; set; }

        /// <summary>Gets or sets the operating system.</summary>
        [MemoryPackOrder(1)]
        public string? OperatingSystem { get; set; }

        /// <summary>Gets or sets the CPU architecture.</summary>
        [MemoryPackOrder(2)]
        public string? Architecture { get; set; }

        /// <summary>Gets or sets the capability constraints.</summary>
        [MemoryPackOrder(3)]
        public Dictionary<string, string> RequiredCapabilities { get; set; } = new();

        /// <summary>Gets or sets the blob id of the artifact.</summary>
        [MemoryPackOrder(4)]
        public Guid? ArchiveBlobId { get; set; }

        /// <summary>Gets or sets the artifact size in bytes.</summary>
        [MemoryPackOrder(5)]
        public long ArchiveSizeBytes { get; set; }

        /// <summary>Gets or sets whether this is the default variant.</summary>
        [MemoryPackOrder(6)]
        public bool IsDefault { get; set; }

        /// <inheritdoc />
        public override bool Is(ModelBase? modelBase, double tolerance = TOLERANCE)
        {
            // Only another ControllerArchiveVariant can compare equal. Any other type or null
            // gives false.
            if (modelBase is not ControllerArchiveVariant other)
                return false;

            return ValueUtils.Is(RuntimeTarget, other.RuntimeTarget)
                && ValueUtils.Is(OperatingSystem, other.OperatingSystem)
                && ValueUtils.Is(Architecture, other.Architecture)
                && CollectionUtils.Is(RequiredCapabilities, other.RequiredCapabilities)
                && ValueUtils.Is(ArchiveBlobId, other.ArchiveBlobId)
                && ValueUtils.Is(ArchiveSizeBytes, other.ArchiveSizeBytes)
                && ValueUtils.Is(IsDefault, other.IsDefault);
        }

        /// <inheritdoc />
        public override ModelBase Clone()
        {
            // The capability dictionary is copied, so changing the clone's constraints leaves the
            // source unchanged. Every other member is a value type or a string.
            return new ControllerArchiveVariant
            {
                RuntimeTarget = RuntimeTarget,
                OperatingSystem = OperatingSystem,
                Architecture = Architecture,
                RequiredCapabilities = RequiredCapabilities.ToDictionary(kv => kv.Key, kv => kv.Value),
                ArchiveBlobId = ArchiveBlobId,
                ArchiveSizeBytes = ArchiveSizeBytes,
                IsDefault = IsDefault
            };
        }
    }
}
