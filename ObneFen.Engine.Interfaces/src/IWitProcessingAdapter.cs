using System;
using System.Threading.Tasks;

namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Represents an adapter for processing an activity.
/// </summary>
public interface IWitProcessingAdapter
{
    /// <summary>
    /// Processes an activity.
    /// </summary>
    /// <param name="engineId">The Id of the engine related to this processing.</param>
    /// <param name="jobId">The Id of the job related to this processing.</param>
    /// <param name="activity">The activity to process.</param>
    /// <param name="activityStatus">The status of the activity.</param>
    /// <param name="pool">The pool.</param>
    /// <param name="reportProgress">The value indicating whether this operation should report progress.</param>
    /// <returns>The result of the operation.</returns>
    Task<IWitProcessingStatus> Process(Guid engineId, Guid jobId, IWitActivity activity, IWitActivityStatus activityStatus, IWitVariablesCollection pool, bool reportProgress);
}
