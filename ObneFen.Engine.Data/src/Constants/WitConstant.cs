using System.Globalization;
using ObneFen.Engine.Interfaces;

namespace ObneFen.Engine.Data.Constants;

/// <summary>
/// A literal parameter; <see cref="Value"/> keeps its text and <see cref="GetValue{TValue}"/> converts it.
/// </summary>
public abstract class WitConstant : IWitConstant
{
    protected WitConstant(string? value)
    {
        Value = value;
    }

    public string? Value { get; }

    /// <summary>
    /// Converts the text with the invariant culture; throws when it is not a <typeparamref name="TValue"/>
    /// (e.g. "1.5" as an int).
    /// </summary>
    public virtual TValue GetValue<TValue>()
    {
        return (TValue)Convert.ChangeType(Value, Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue), CultureInfo.InvariantCulture)!;
    }

    public object Clone()
    {
        // constants are immutable
        return MemberwiseClone();
    }

    public override string ToString()
    {
        return Value ?? "null";
    }
}
