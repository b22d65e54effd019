/*
 * Requests a second launch can carry: none, reveal the shell, or open a window.
 */
namespace ObneFen.Cloud.Client.Shell.SecondLaunch;

internal enum ClientSecondLaunchIntent
{
    None,
    RevealShell,
    OpenSettings,
    OpenControllers
}
