using System;

namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Represents a constant.
/// </summary>
public interface IWitConstant : IWitParameter, ICloneable
{
    /// <summary>
    /// Gets the value of a constant.
    /// </summary>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    /// <returns>The value of the constant.</returns>
    TValue GetValue<TValue>();
    /// <summary>
    /// Gets the unparsed value of the constant.
    /// </summary>
    string Value { get; }
}
