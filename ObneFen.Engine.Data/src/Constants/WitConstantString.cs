using MemoryPack;

namespace ObneFen.Engine.Data.Constants;

/// <summary>
/// A text literal.
/// </summary>
[MemoryPackable]
public partial class WitConstantString : WitConstant
{
    [MemoryPackConstructor]
    public WitConstantString(string value) : base(value)
    {
    }
}
