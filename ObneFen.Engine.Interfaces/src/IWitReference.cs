using System;

namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Represents a reference to a variable.
/// </summary>
public interface IWitReference : IWitParameter, ICloneable
{
    /// <summary>
    /// Gets the reference.
    /// </summary>
    string Reference { get; }
}
