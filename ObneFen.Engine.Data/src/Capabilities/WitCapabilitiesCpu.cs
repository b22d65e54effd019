/*
 * Holds a CPU's architecture, logical core count and model name as a MemoryPack model, with
 * part-wise equality and a Clone that copies each value.
 */
using System.Runtime.InteropServices;
using ObneFen.Common.Abstract;
using ObneFen.Common.Attributes;
using ObneFen.Common.Values;
using ObneFen.Engine.Interfaces;
using MemoryPack;

namespace ObneFen.Engine.Data.Capabilities;

[MemoryPackable]
public partial class WitCapabilitiesCpu : ModelBase, IWitCapabilitiesCpu
{
    /// <summary>
    /// This is the System.Runtime.InteropServices enum; when left unset it holds its zero value,
    /// X86.
    /// </summary>
    [MemoryPackOrder(0)]
    [ToString]
    public Architecture Architecture { get; init; }

    [MemoryPackOrder(1)]
    [ToString]
    public int LogicalCoreCount { get; init; }

    /// <summary>
    /// Defaults to an empty string, so an unset name compares and clones without null.
    /// </summary>
    [MemoryPackOrder(2)]
    [ToString]
    public string ModelName { get; init; } = string.Empty;
    
    /// <inheritdoc />
    public override bool Is(ModelBase? modelBase, double tolerance = TOLERANCE)
    {
        if (modelBase is not WitCapabilitiesCpu cpu)
            return false;

        // All three fields must match for the result to be true.
        return
            Architecture.Is(cpu.Architecture) &&
            LogicalCoreCount.Is(cpu.LogicalCoreCount) &&
            ModelName.Is(cpu.ModelName);
    }

    /// <inheritdoc />
    public override WitCapabilitiesCpu Clone() => new()
    {
        Architecture = Architecture,
        LogicalCoreCount = LogicalCoreCount,
        ModelName = ModelName
    };
}
