using System.Threading.Tasks;

namespace ObneFen.Cloud.Client.Interfaces;

/// <summary>
/// Obtains a stable, user-space-readable id for the current machine.
/// Used to pick a client instance number and to scope its data directory.
/// </summary>
public interface IMachineIdProvider
{
    /// <summary>
    /// The value must stay stable across runs, because it picks the instance number and data
    /// directory.
    /// </summary>
    Task<string> GetMachineIdAsync();
}
