using System;
using System.Collections.Generic;

namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Represents the capabilities of an engine.
/// </summary>
public interface IWitCapabilities : ICloneable
{
    /// <summary>
    /// Gets the OS capabilities.
    /// </summary>
    IWitCapabilitiesOs Os { get; }
    /// <summary>
    /// Gets the CPU capabilities.
    /// </summary>
    IWitCapabilitiesCpu Cpu { get; }
    /// <summary>
    /// Gets the memory capabilities.
    /// </summary>
    IWitCapabilitiesMemory Memory { get; }
    /// <summary>
    /// Gets the GPU capabilities.
    /// </summary>
    IReadOnlyList<IWitCapabilitiesGpu> Gpus { get; }
    /// <summary>
    /// Gets the temp storage capabilities.
    /// </summary>
    IWitCapabilitiesStorage TempStorage { get; }
        
    /// <summary>
    /// Gets free-form key/value properties describing the engine beyond the OS, CPU, memory, GPU
    /// and storage data.
    /// </summary>
    IReadOnlyDictionary<string, string> CustomProperties { get; }
}
