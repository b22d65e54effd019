using ObneFen.Cloud.Client.Interfaces;

namespace ObneFen.Cloud.Client.Platform.Startup;

/// <summary>
/// Applies the "start with user session" choice to the platform's registration service.
/// </summary>
public static class StartupRegistration
{
    /// <summary>
    /// Registers or removes the login start. Returns null on success, else a status text for the user.
    /// </summary>
    public static string? TrySet(IStartupRegistrationService service, bool isRegistered)
    {
        if (!service.IsSupported)
            return "Management script required";

        try
        {
            service.SetRegistered(isRegistered);
        }
        catch (Exception exception)
        {
            return $"Startup registration failed: {exception.Message}";
        }

        // Read back, so a registration the platform silently dropped is reported.
        return service.IsRegistered() == isRegistered
            ? null
            : "Startup registration could not be changed";
    }
}
