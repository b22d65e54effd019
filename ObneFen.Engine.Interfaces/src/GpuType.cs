namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Represents the GPU type.
/// </summary>
public enum GpuType
{
    /// <summary>
    /// Represents an unknown GPU type.
    /// </summary>
    Unknown,

    /// <summary>
    /// Represents an integrated GPU.
    /// </summary>
    Integrated,

    /// <summary>
    /// Represents a discrete GPU.
    /// </summary>
    Discrete,

    /// <summary>
    /// Represents a virtual GPU.
    /// </summary>
    Virtual
}
