/*
 * String names for desktop shell actions: showing or activating the login, settings and
 * controllers windows, hiding the login window, ensuring the tray icon, showing the
 * duplicate-instance dialog and sending a second-launch request.
 */
namespace ObneFen.Cloud.Client.Shell;

internal static class ClientDesktopShellActions
{
    /// <summary>
    /// Each value is a plain string, so every sender and receiver must spell it exactly.
    /// </summary>
    public const string SHOW_DUPLICATE_INSTANCE_DIALOG = "ShowDuplicateInstanceDialog";
    public const string SHOW_LOGIN_WINDOW = "ShowLoginWindow";
    public const string ACTIVATE_LOGIN_WINDOW = "ActivateLoginWindow";
    public const string HIDE_LOGIN_WINDOW = "HideLoginWindow";
    public const string ENSURE_TRAY_ICON = "EnsureTrayIcon";
    public const string SEND_SECOND_LAUNCH_REQUEST = "SendSecondLaunchRequest";
    public const string SHOW_SETTINGS_WINDOW = "ShowSettingsWindow";
    public const string ACTIVATE_SETTINGS_WINDOW = "ActivateSettingsWindow";
    public const string SHOW_CONTROLLERS_WINDOW = "ShowControllersWindow";
    public const string ACTIVATE_CONTROLLERS_WINDOW = "ActivateControllersWindow";
}
