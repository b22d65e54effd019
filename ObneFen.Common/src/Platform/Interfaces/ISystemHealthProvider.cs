using ObneFen.Common.Platform.Models.SystemHealth;

namespace ObneFen.Common.Platform.Interfaces;

/// <summary>
/// Samples the machine's current load. Implementations may hold resources and be <see cref="IDisposable"/>.
/// </summary>
public interface ISystemHealthProvider
{
    /// <summary>
    /// Takes one snapshot of the machine's current load.
    /// </summary>
    Task<SystemHealthSnapshot> CollectAsync();
}
