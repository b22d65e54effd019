/*
 * Pipe name and one-second connect timeout for second-launch communication.
 */
namespace ObneFen.Cloud.Client.Shell.SecondLaunch;

internal static class ClientSecondLaunchIpcConstants
{
    public const string PIPE_NAME = "ObneFen.Cloud.Client.SecondLaunch";
    public const int CONNECT_TIMEOUT_MS = 1000;
}
