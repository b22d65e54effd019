/*
 * Describes a machine's capabilities as a serializable model built from nested parts: OS, CPU,
 * memory, a list of GPUs, temporary storage, and free-form string properties. MemoryPack reads and
 * writes the six members in their declared order. Is compares two instances part by part. Clone
 * builds a copy whose nested models and collections are separate objects from the source's. The
 * explicit IWitCapabilities members return these same objects through read-only interface types,
 * without copying them.
 */
using ObneFen.Common.Abstract;
using ObneFen.Common.Attributes;
using ObneFen.Common.Collections;
using ObneFen.Engine.Interfaces;
using MemoryPack;

namespace ObneFen.Engine.Data.Capabilities;

/// <summary>
/// "os": { "family": "Windows", "version": "10.0.22631", "architecture": "X64" },
/// "cpu": { "architecture": "X64", "logicalCoreCount": 16, "modelName": "..." },
/// "gpus": [
///   { "vendor": "NVIDIA", "model": "RTX 4080" }
/// ],
/// "memory": { "totalRamMb": 32768 },
/// "tempStorage": { "totalBytes": 512000000000, "freeBytes": 120000000000 },
/// "customProperties": {
///   "wsl2": "true",
///   "dockerAvailable": "true"
/// }
/// </summary>
[MemoryPackable]
public partial class WitCapabilities : ModelBase, IWitCapabilities
{
    /// <summary>
    /// The MemoryPackOrder numbers fix the serialized layout, so renumbering or reordering them
    /// stops previously serialized payloads from reading back correctly.
    /// </summary>
    [MemoryPackOrder(0)]
    [ToString]
    public WitCapabilitiesOs Os { get; init; } = new ();

    [MemoryPackOrder(1)]
    [ToString]
    public WitCapabilitiesCpu Cpu { get; init; } = new ();

    [MemoryPackOrder(2)]
    [ToString]
    public WitCapabilitiesMemory Memory { get; init; } = new ();

    [MemoryPackOrder(3)]
    [ToString]
    public List<WitCapabilitiesGpu> Gpus { get; init; } = [];

    [MemoryPackOrder(4)]
    [ToString]
    public WitCapabilitiesStorage TempStorage { get; init; } = new ();

    /// <summary>
    /// Every member starts as an empty object or collection, so a freshly constructed instance has
    /// no null parts unless an initializer sets one.
    /// </summary>
    [MemoryPackOrder(5)]
    [ToString]
    public Dictionary<string, string> CustomProperties { get; init; } = [];
    
    /// <inheritdoc />
    public override bool Is(ModelBase? modelBase, double tolerance = TOLERANCE)
    {
        // Null, or any model that is not WitCapabilities, gives false.
        if (modelBase is not WitCapabilities properties)
            return false;
        
        // The checks short-circuit, so the first part that differs ends the comparison.
        return
            Os.Is(properties.Os) &&
            Cpu.Is(properties.Cpu) &&
            Memory.Is(properties.Memory) &&
            Gpus.Is(properties.Gpus) &&
            TempStorage.Is(properties.TempStorage) &&
            CustomProperties.Is(properties.CustomProperties);
    }

    /// <inheritdoc />
    public override WitCapabilities Clone() => new()
    {
        Os = Os.Clone(),
        Cpu = Cpu.Clone(),
        Memory = Memory.Clone(),
        Gpus = Gpus.Select(gpu => gpu.Clone()).ToList(),
        TempStorage = TempStorage.Clone(),
        CustomProperties = new Dictionary<string, string>(CustomProperties)
    };

    /// <inheritdoc />
    IWitCapabilitiesOs IWitCapabilities.Os => Os;

    /// <inheritdoc />
    IWitCapabilitiesCpu IWitCapabilities.Cpu => Cpu;

    /// <inheritdoc />
    IWitCapabilitiesMemory IWitCapabilities.Memory => Memory;

    /// <inheritdoc />
    IWitCapabilitiesStorage IWitCapabilities.TempStorage => TempStorage;

    /// <inheritdoc />
    IReadOnlyList<IWitCapabilitiesGpu> IWitCapabilities.Gpus => Gpus;

    /// <inheritdoc />
    IReadOnlyDictionary<string, string> IWitCapabilities.CustomProperties => CustomProperties;
}
