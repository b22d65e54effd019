namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Represents the type of storage.
/// </summary>
public enum StorageType
{
    /// <summary>
    /// Represents an unknown storage type.
    /// </summary>
    Unknown,

    /// <summary>
    /// Represents an HDD storage.
    /// </summary>
    HDD,

    /// <summary>
    /// Represents an SSD storage.
    /// </summary>
    SSD,

    /// <summary>
    /// Represents an NVMe storage.
    /// </summary>
    NVMe
}
