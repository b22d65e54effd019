namespace ObneFen.Cloud.Client.Interfaces;

/// <summary>
/// Registration state for running the Client automatically after login on the
/// current operating-system user account.
/// </summary>
public interface IStartupRegistrationService
{
    /// <summary>
    /// Whether this implementation can mutate login-startup registration on the
    /// current platform.
    /// </summary>
    bool IsSupported { get; }

    /// <summary>
    /// Returns whether login callback registration currently references the
    /// current executable. The callback is always started hidden.
    /// </summary>
    bool IsRegistered();

    /// <summary>
    /// Registers or removes login-startup integration for the current OS user.
    /// Registration uses the current executable directly with maintenance
    /// arguments; implementations must not create startup shims.
    /// </summary>
    /// <param name="isRegistered">
    /// True to register the current executable, false to remove registration.
    /// </param>
    void SetRegistered(bool isRegistered);
}
