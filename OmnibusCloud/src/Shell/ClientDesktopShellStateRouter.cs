/*
 * Maps a runtime host state to login window and tray icon changes. Authentication shows login,
 * running states hide it and ensure the tray icon, and other states keep the current flags.
 */
using ObneFen.Cloud.Client.Runtime;

namespace ObneFen.Cloud.Client.Shell;

internal static class ClientDesktopShellStateRouter
{
    public static ClientDesktopShellTransition Resolve(
        ClientRuntimeHostState state,
        bool isLoginWindowVisible,
        bool hasTrayIcon,
        bool canShowDesktopShell,
        bool canUseTrayIcon)
    {
        // For example, AuthenticationRequired with the shell showable and login hidden gives
        // ShowLoginWindow true and IsLoginWindowVisible true. With the shell not showable, both
        // are false. In running states, HasTrayIcon becomes false when either capability is off,
        // even if an icon existed.
        return state switch
        {
            ClientRuntimeHostState.AuthenticationRequired => new ClientDesktopShellTransition
            {
                ShowLoginWindow = canShowDesktopShell && !isLoginWindowVisible,
                IsLoginWindowVisible = canShowDesktopShell,
                HasTrayIcon = hasTrayIcon
            },
            ClientRuntimeHostState.AuthenticatedReady or ClientRuntimeHostState.StartingRuntime or ClientRuntimeHostState.Active => new ClientDesktopShellTransition
            {
                HideLoginWindow = isLoginWindowVisible,
                EnsureTrayIcon = canShowDesktopShell && canUseTrayIcon && !hasTrayIcon,
                IsLoginWindowVisible = false,
                HasTrayIcon = canShowDesktopShell && canUseTrayIcon
            },
            _ => new ClientDesktopShellTransition
            {
                IsLoginWindowVisible = isLoginWindowVisible,
                HasTrayIcon = hasTrayIcon
            }
        };
    }
}
