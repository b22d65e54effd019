using MemoryPack;

namespace ObneFen.Engine.Data.Constants;

/// <summary>
/// A number literal, e.g. 3 or 1.5.
/// </summary>
[MemoryPackable]
public partial class WitConstantNumeric : WitConstant
{
    [MemoryPackConstructor]
    public WitConstantNumeric(string value) : base(value)
    {
    }
}
