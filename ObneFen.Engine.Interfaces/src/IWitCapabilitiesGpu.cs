using System;

namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Represents the GPU capabilities.
/// </summary>
public interface IWitCapabilitiesGpu : ICloneable
{
    /// <summary>
    /// Gets the GPU type.
    /// </summary>
    GpuType GpuType { get; }
    /// <summary>
    /// Gets the GPU model name.
    /// </summary>
    string ModelName { get; }
    /// <summary>
    /// Gets the number of VRAM.
    /// </summary>
    long VRamMb { get; }
    /// <summary>
    /// Gets the GPU features supported.
    /// </summary>
    GpuFeatures SupportedFeatures { get; }
}
