/*
 * Decides how the shell responds when a second launch passes an intent to the running instance. It
 * takes the current visibility of the login, settings and controllers windows and returns a
 * transition. The transition pairs one-shot show or activate flags with the visibility each window
 * should have afterwards. It never hides a window. A visible login window takes priority over
 * every intent, so the user is kept on the login screen.
 */
using ObneFen.Cloud.Client.Shell.SecondLaunch;

namespace ObneFen.Cloud.Client.Shell;

internal static class ClientDesktopShellIntentRouter
{
    /// <summary>
    /// The result is pure: the caller must apply the Show or Activate flags and then store the
    /// returned Is*Visible values as its new state.
    /// </summary>
    public static ClientDesktopShellIntentTransition Resolve(
        ClientSecondLaunchIntent intent,
        bool isLoginWindowVisible,
        bool isSettingsWindowVisible,
        bool isControllersWindowVisible)
    {
        // While login is showing, every intent, including OpenSettings and OpenControllers, only
        // reactivates login. Settings and controllers visibility pass through unchanged.
        if (isLoginWindowVisible)
            return BuildLoginFocusedTransition(isSettingsWindowVisible, isControllersWindowVisible);

        // Open intents show the window when it is hidden and only activate it when it is already
        // open. For example, OpenSettings with settings visible gives ActivateSettingsWindow true
        // and ShowSettingsWindow false. None and any unknown value change nothing and request no
        // action.
        return intent switch
        {
            ClientSecondLaunchIntent.RevealShell => ResolveRevealShellTransition(
                isLoginWindowVisible,
                isSettingsWindowVisible,
                isControllersWindowVisible),
            ClientSecondLaunchIntent.OpenSettings => new ClientDesktopShellIntentTransition
            {
                ShowSettingsWindow = !isSettingsWindowVisible,
                ActivateSettingsWindow = isSettingsWindowVisible,
                IsLoginWindowVisible = isLoginWindowVisible,
                IsSettingsWindowVisible = true,
                IsControllersWindowVisible = isControllersWindowVisible
            },
            ClientSecondLaunchIntent.OpenControllers => new ClientDesktopShellIntentTransition
            {
                ShowControllersWindow = !isControllersWindowVisible,
                ActivateControllersWindow = isControllersWindowVisible,
                IsLoginWindowVisible = isLoginWindowVisible,
                IsSettingsWindowVisible = isSettingsWindowVisible,
                IsControllersWindowVisible = true
            },
            _ => new ClientDesktopShellIntentTransition
            {
                IsLoginWindowVisible = isLoginWindowVisible,
                IsSettingsWindowVisible = isSettingsWindowVisible,
                IsControllersWindowVisible = isControllersWindowVisible
            }
        };
    }

    /// <summary>
    /// Used for every intent while login is visible, so login stays visible and focused.
    /// </summary>
    private static ClientDesktopShellIntentTransition BuildLoginFocusedTransition(
        bool isSettingsWindowVisible,
        bool isControllersWindowVisible)
    {
        return new ClientDesktopShellIntentTransition
        {
            ActivateLoginWindow = true,
            IsLoginWindowVisible = true,
            IsSettingsWindowVisible = isSettingsWindowVisible,
            IsControllersWindowVisible = isControllersWindowVisible
        };
    }

    /// <summary>
    /// RevealShell brings forward the most relevant window already open, checking settings before
    /// controllers. With nothing open, it shows settings.
    /// </summary>
    private static ClientDesktopShellIntentTransition ResolveRevealShellTransition(
        bool isLoginWindowVisible,
        bool isSettingsWindowVisible,
        bool isControllersWindowVisible)
    {
        if (isLoginWindowVisible)
            return BuildLoginFocusedTransition(isSettingsWindowVisible, isControllersWindowVisible);

        if (isSettingsWindowVisible)
            return new ClientDesktopShellIntentTransition
            {
                ActivateSettingsWindow = true,
                IsLoginWindowVisible = false,
                IsSettingsWindowVisible = true,
                IsControllersWindowVisible = isControllersWindowVisible
            };

        if (isControllersWindowVisible)
            return new ClientDesktopShellIntentTransition
            {
                ActivateControllersWindow = true,
                IsLoginWindowVisible = false,
                IsSettingsWindowVisible = false,
                IsControllersWindowVisible = true
            };

        // With no window open, settings is shown, so RevealShell always leaves a window on screen.
        return new ClientDesktopShellIntentTransition
        {
            ShowSettingsWindow = true,
            IsLoginWindowVisible = false,
            IsSettingsWindowVisible = true,
            IsControllersWindowVisible = false
        };
    }
}
