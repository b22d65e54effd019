namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Represents the result of the job processing.
/// </summary>
public enum WitProcessingResult
{
    /// <summary>
    /// The job is always in progress, so still running.
    /// </summary>
    InProgress,

    /// <summary>
    /// The job is completed, that is Schedule and Finish operators have been processed.
    /// </summary>
    Completed,

    /// <summary>
    /// The job has been cancelled by a controller.
    /// </summary>
    Cancelled,

    /// <summary>
    /// The job has failed for some reason. This is typically a failure of an activity and
    /// an exception was thrown. In this case the message of the status will be filled up.
    /// </summary>
    Failed
}
