using System;
using System.Runtime.InteropServices;

namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Represents the OS capabilities.
/// </summary>
public interface IWitCapabilitiesOs: ICloneable
{
    /// <summary>
    /// Gets the OS platform.
    /// </summary>
    OSPlatform? Platform { get; }
    /// <summary>
    /// Gets the OS version.
    /// </summary>
    string Version { get; }
}
