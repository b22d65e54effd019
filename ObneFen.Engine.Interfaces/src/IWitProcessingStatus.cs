using System;
using System.Collections;
using System.Collections.Generic;

namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Defines the status of a running process.
/// </summary>
public interface IWitProcessingStatus: IEnumerable<IWitProcessingStatus>, ICloneable
{
    /// <summary>
    /// Gets the Id of the engine node processing this job/
    /// </summary>
    Guid EngineId { get; }

    /// <summary>
    /// Gets the Id of the current job.
    /// </summary>
    Guid JobId { get; }

    /// <summary>
    /// Gets the date when the process started.
    /// </summary>
    DateTimeOffset Started { get; }

    /// <summary>
    /// Gets the duration of the operation.
    /// </summary>
    TimeSpan? Duration { get; }

    /// <summary>
    /// Gets the result of the process. The result can be InProgress, Completed (ie success)
    /// Cancelled or Failed. For the latter, the message is most likely filled up.
    /// </summary>
    WitProcessingResult Result { get; }
    
    /// <summary>
    /// Gets the message related to this process. Used in case of failure to display a message;
    /// </summary>
    string Message { get; }

    /// <summary>
    /// Gets a list of children statuses.
    /// </summary>
    IReadOnlyList<IWitProcessingStatus> Children { get; }
}
