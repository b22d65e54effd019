/*
 * Builds a ProcessingJobInfo from a ProcessingJob through one extension method, copying the job's
 * id, ownership, scheduling, progress and error fields across property by property;
 * RequiredControllers is the only value that is transformed rather than assigned directly.
 */
namespace ObneFen.Cloud.Data.Processing;

/// <summary>
/// Extensions for converting ProcessingJob to ProcessingJobInfo.
/// </summary>
public static class ProcessingJobMappingExtensions
{
    /// <summary>
    /// Converts a ProcessingJob to its info DTO.
    /// </summary>
    public static ProcessingJobInfo ToInfo( this ProcessingJob job )
    {
        // RequiredControllers is materialised into a new list with ToList, so later changes to the
        // info's list do not touch the job's collection, and a null source becomes an empty list,
        // so callers of the info never see null there.
        return new ProcessingJobInfo
        {
            Id = job.Id,
            ScriptName = job.ScriptName,
            SubmittedByUserId = job.SubmittedByUserId,
            ProjectId = job.ProjectId,
            SelectedClientGroupId = job.SelectedClientGroupId,
            RequiredControllers = job.RequiredControllers?.ToList() ?? new(),
            SubmittedAtUtc = job.SubmittedAtUtc,
            Status = job.Status,
            ScheduledForUtc = job.ScheduledForUtc,
            EnqueuedAtUtc = job.EnqueuedAtUtc,
            CompletedAtUtc = job.CompletedAtUtc,
            ErrorMessage = job.ErrorMessage,
            OverallProgress = job.OverallProgress,
            DistributedProgress = job.DistributedProgress,
            StartedAtUtc = job.StartedAtUtc,
            ResourceWaitAttemptCount = job.ResourceWaitAttemptCount,
            LastEligibilityCheckUtc = job.LastEligibilityCheckUtc
        };
    }
}
