/*
 * Where a controller benchmark result came from; None is the default.
 */
namespace ObneFen.Cloud.Client.Controllers.Readiness;

public enum ClientControllerBenchmarkSource
{
    None,
    Cache,
    Fresh
}
