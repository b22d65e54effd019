using MemoryPack;

namespace ObneFen.Engine.Data.Constants;

/// <summary>
/// A true/false literal.
/// </summary>
[MemoryPackable]
public partial class WitConstantBoolean : WitConstant
{
    [MemoryPackConstructor]
    public WitConstantBoolean(string value) : base(value)
    {
    }
}
