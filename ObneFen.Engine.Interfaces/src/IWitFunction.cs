using System;

namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Represents a function.
/// </summary>
public interface IWitFunction : IWitActivity, IWitOperator, ICloneable
{
    /// <summary>
    /// Sets the return reference.
    /// </summary>
    /// <param name="returnReference">The return reference.</param>
    void SetReturnReference(string returnReference);

    /// <summary>
    /// Gets the return reference.
    /// </summary>
    string ReturnReference { get; }    
}
