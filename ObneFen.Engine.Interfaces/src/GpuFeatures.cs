using System;

namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Represents GPU features.
/// </summary>
[Flags]
public enum GpuFeatures
{
    /// <summary>
    /// Represents no GPU features.
    /// </summary>
    None = 0,
    
    /// <summary>
    /// Represents DirectX.
    /// </summary>
    DirectX = 1 << 0,

    /// <summary>
    /// Represents OpenGL.
    /// </summary>
    OpenGL = 1 << 1,

    /// <summary>
    /// Represents OpenCL.
    /// </summary>
    OpenCL = 1 << 2, 

    /// <summary>
    /// Represents Vulkan.
    /// </summary>
    Vulkan = 1 << 3,

    /// <summary>
    /// Represents CUDA.
    /// </summary>
    Cuda = 1 << 4,

    /// <summary>
    /// Represents Metal.
    /// </summary>
    Metal = 1 << 5,

    /// <summary>
    /// Represents ROCm.
    /// </summary>
    ROCm = 1 << 6
}
