using System;

namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Represents the status of an activity.
/// </summary>
public interface IWitActivityStatus: ICloneable
{
    /// <summary>
    /// Creates a child status.
    /// </summary>
    /// <returns>the created child status</returns>
    IWitActivityStatus Child();

    /// <summary>
    /// Requests the current loop to stop.
    /// </summary>
    void RequestBreak();

    /// <summary>
    /// Requests the current loop to continue.
    /// </summary>
    void RequestContinue();

    /// <summary>
    /// Set by RequestBreak; a loop reads it to decide whether to stop.
    /// </summary>
    bool ShouldBreak { get; }    

    /// <summary>
    /// Set by RequestContinue; a loop reads it to skip to its next iteration.
    /// </summary>
    bool ShouldContinue { get; }

    /// <summary>
    /// The status this one was created from through Child; a top-level status has none.
    /// </summary>
    IWitActivityStatus Parent { get; }
}
