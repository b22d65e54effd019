/*
 * Names the compute usage perspectives: provider, consumer, or both in one value.
 */
namespace ObneFen.Cloud.Data.Access
{
    public enum ComputeUsagePerspective
    {
        Provider,
        Consumer,
        ProviderAndConsumer
    }
}
