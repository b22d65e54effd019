using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Represents the manager handling execution-scoped processing notifications.
/// </summary>
public interface IWitProcessingManager
{
    /// <summary>
    /// Reports progress for the current activity.
    /// </summary>
    /// <param name="jobId">The Id of the job.</param>
    /// <param name="activity">The current activity.</param>
    void ReportProgress(Guid jobId, IWitActivity activity);

    /// <summary>
    /// Writes a trace message to the engine output.
    /// </summary>
    /// <param name="jobId">The Id of the job.</param>
    /// <param name="message">The message to trace.</param>
    void Trace(Guid jobId, string message);

    /// <summary>
    /// Returns values from the current execution.
    /// </summary>
    /// <param name="jobId">The Id of the job.</param>
    /// <param name="value">The values to return.</param>
    void Return(Guid jobId, IReadOnlyList<object> value);

    /// <summary>
    /// Gets the cancellation token registered for the current execution.
    /// </summary>
    /// <param name="jobId">The Id of the job.</param>
    /// <returns>The cancellation token for the current execution.</returns>
    CancellationToken CancellationToken(Guid jobId);

    /// <summary>
    /// Throws an exception if the current execution has been cancelled.
    /// </summary>
    /// <param name="jobId">The Id of the job.</param>
    void ThrowIfCancellationRequested(Guid jobId);

    /// <summary>
    /// Waits for a cancellation or completion signal of the current execution.
    /// </summary>
    /// <param name="jobId">The Id of the job.</param>
    /// <returns>A task completing when the execution is cancelled.</returns>
    Task WaitAsync(Guid jobId);
}
