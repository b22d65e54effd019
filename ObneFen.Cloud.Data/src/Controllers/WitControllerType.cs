/*
 * Names where a controller runs: host and node, host only, or node only.
 */
namespace ObneFen.Cloud.Data.Controllers
{
    public enum WitControllerType
    {
        HostAndNode,
        HostOnly,
        NodeOnly
    }
}
