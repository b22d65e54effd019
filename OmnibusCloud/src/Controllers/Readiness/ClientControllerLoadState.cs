/*
 * Load status of a controller; Unknown is the default value.
 */
namespace ObneFen.Cloud.Client.Controllers.Readiness;

public enum ClientControllerLoadState
{
    Unknown,
    WaitingForDownloadWindow,
    Loaded,
    Failed
}
