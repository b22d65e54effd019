/*
 * Two launch modes for the Client: visible desktop shell or background.
 */
namespace ObneFen.Cloud.Client.Bootstrap;

internal enum ClientLaunchMode
{
    DesktopShell,
    Background
}
