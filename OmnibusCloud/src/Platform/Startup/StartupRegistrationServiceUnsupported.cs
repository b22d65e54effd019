using ObneFen.Cloud.Client.Interfaces;

namespace ObneFen.Cloud.Client.Platform.Startup;

/// <summary>
/// Used where the client has no login-start integration; registration is left to a management script.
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
        throw new PlatformNotSupportedException("Login start registration is not supported on this platform.");
    }
}
