using ObneFen.Cloud.Client.Interfaces;

namespace ObneFen.Cloud.Client.Platform.Startup;

/// <summary>
/// Applies the "start with user session" choice through an <see cref="IStartupRegistrationService"/>.
/// </summary>
public static class StartupRegistration
{
    /// <summary>
    /// Registers or removes login startup. Returns null when the registration now matches
    /// <paramref name="isEnabled"/>, else a status text saying why it does not.
    /// </summary>
    public static string? TrySet(IStartupRegistrationService service, bool isEnabled)
    {
        if (!service.IsSupported)
            return "Management script required";

        try
        {
            service.SetRegistered(isEnabled);
        }
        catch (Exception exception)
        {
            return $"Startup registration failed: {exception.Message}";
        }

        // Read back, so a registration the OS did not keep is reported rather than assumed.
        return service.IsRegistered() == isEnabled
            ? null
            : "Startup registration was not applied";
    }
}
