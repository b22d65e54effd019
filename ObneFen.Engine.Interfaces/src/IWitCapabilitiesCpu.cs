using System;
using System.Runtime.InteropServices;

namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Represents the CPU capabilities.
/// </summary>
public interface IWitCapabilitiesCpu: ICloneable
{
    /// <summary>
    /// Gets the OS architecture.
    /// </summary>
    Architecture Architecture { get; }
    /// <summary>
    /// Gets the number of logical cores.
    /// </summary>
    int LogicalCoreCount { get; }
    /// <summary>
    /// Gets the model name.
    /// </summary>
    string ModelName { get; }
}
