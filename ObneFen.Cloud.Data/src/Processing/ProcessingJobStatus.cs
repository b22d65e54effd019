namespace ObneFen.Cloud.Data.Processing;

/// <summary>
/// Status of a processing job.
/// </summary>
public enum ProcessingJobStatus
{
    /// <summary>Job is waiting to be distributed.</summary>
    Pending = 0,

    /// <summary>Job is being distributed to Clients.</summary>
    Distributing = 1,

    /// <summary>Job is currently being processed.</summary>
    Processing = 2,

    /// <summary>Job completed successfully.</summary>
    Completed = 3,

    /// <summary>Job failed with an error.</summary>
    Failed = 4,

    /// <summary>Job was cancelled.</summary>
    Cancelled = 5,

    /// <summary>Job has been registered for persisted scheduling but has not reached its trigger point.</summary>
    Scheduled = 6,

    /// <summary>Job has reached its timing constraint but is waiting for an allowed Client.</summary>
    WaitingForResources = 7
}
