/*
 * States of a node assignment, from Pending and Dispatched through Completed, Failed, TimedOut and
 * Cancelled.
 */
namespace ObneFen.Cloud.Data.Processing
{
    public enum NodeAssignmentStatus
    {
        Pending,
        Dispatched,
        Running,
        Completed,
        Failed,
        TimedOut,
        Cancelled
    }
}
