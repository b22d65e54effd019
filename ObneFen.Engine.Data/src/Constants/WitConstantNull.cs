using MemoryPack;

namespace ObneFen.Engine.Data.Constants;

/// <summary>
/// The null literal: it has no text and resolves to null.
/// </summary>
[MemoryPackable]
public partial class WitConstantNull : WitConstant
{
    public WitConstantNull() : base(null)
    {
    }

    /// <summary>
    /// Null for a type that accepts it; throws for a value type.
    /// </summary>
    public override TValue GetValue<TValue>()
    {
        return default(TValue) is null ? default! : throw new InvalidCastException($"null is not a {typeof(TValue).Name}");
    }
}
