using System;

namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Represents the storage capabilities.
/// </summary>
public interface IWitCapabilitiesStorage: ICloneable
{
    /// <summary>
    /// Gets the available space.
    /// </summary>
    long AvailableSpaceMb { get; }
    /// <summary>
    /// Gets the storage type.
    /// </summary>
    StorageType StorageType { get; }
    /// <summary>
    /// Get a value indicating whether the local file access is allowed.
    /// </summary>
    bool IsLocalAccessAllowed { get; }
}
