/*
 * Reasons a node assignment attempt may end with; None is the zero and default value.
 */
namespace ObneFen.Cloud.Data.Processing
{
    public enum NodeAssignmentAttemptReason
    {
        None,
        DeliveryFailed,
        TimedOut,
        Disconnected,
        ExecutionFailed,
        InfrastructureError,
        Cancelled,
        ServerRestarted
    }
}
