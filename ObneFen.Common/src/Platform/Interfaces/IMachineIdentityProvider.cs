namespace ObneFen.Common.Platform.Interfaces;

/// <summary>
/// Reads the operating system's stable identity of this machine.
/// </summary>
public interface IMachineIdentityProvider
{
    /// <summary>
    /// The machine identity; empty when the platform offers none. May throw.
    /// </summary>
    Task<string> GetMachineIdentityAsync();
}
