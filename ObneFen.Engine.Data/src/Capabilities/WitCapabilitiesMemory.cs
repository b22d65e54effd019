/*
 * Holds a total RAM figure as a MemoryPack model, with equality and a copying Clone.
 */
using ObneFen.Common.Abstract;
using ObneFen.Common.Attributes;
using ObneFen.Common.Values;
using ObneFen.Engine.Interfaces;
using MemoryPack;

namespace ObneFen.Engine.Data.Capabilities;

[MemoryPackable]
public partial class WitCapabilitiesMemory : ModelBase, IWitCapabilitiesMemory
{
    /// <summary>
    /// Stays zero when not set through its initializer.
    /// </summary>
    [MemoryPackOrder(0)]
    [ToString]
    public long TotalRamMb { get; init; }
    
    /// <inheritdoc />
    public override bool Is(ModelBase? modelBase, double tolerance = TOLERANCE)
    {
        // Null, or any other model type, gives false.
        if (modelBase is not WitCapabilitiesMemory memory)
            return false;

        return
            TotalRamMb.Is(memory.TotalRamMb);
    }

    /// <inheritdoc />
    public override WitCapabilitiesMemory Clone() => new()
    {
        TotalRamMb = TotalRamMb
    };
}
