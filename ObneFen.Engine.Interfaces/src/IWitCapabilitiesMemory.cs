using System;

namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Represents the memory capabilities.
/// </summary>
public interface IWitCapabilitiesMemory : ICloneable
{
    /// <summary>
    /// Gets the total RAM.
    /// </summary>
    long TotalRamMb { get; }
}
