using ObneFen.Cloud.Client.Interfaces;

namespace ObneFen.Cloud.Client.Platform.Startup;

/// <summary>
/// Fallback <see cref="IStartupRegistrationService"/> for platforms without a per-user
/// registration here: nothing is supported and nothing is registered.
/// </summary>
internal sealed class StartupRegistrationServiceUnsupported : IStartupRegistrationService
{
    /// <inheritdoc/>
    public bool IsSupported => false;

    /// <inheritdoc/>
    public bool IsRegistered() => false;

    /// <inheritdoc/>
    public void SetRegistered(bool isRegistered)
    {
    }
}
