using System;
using System.Collections.Generic;

namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Defines an activity status change events.
/// </summary>
/// <param name="sender">The task object.</param>
public delegate void WitProcessingTaskEventHandler(IWitProcessingTask sender);
/// <summary>
/// Raised once when the task ends, with the final result: Completed, Cancelled or Failed.
/// </summary>
public delegate void WitProcessingTaskFinishedEventHandler(IWitProcessingTask sender, WitProcessingResult result);
/// <summary>
/// Raised when the task's progress changes, with the new progress value.
/// </summary>
public delegate void WitProcessingTaskProgressChangedEventHandler(IWitProcessingTask sender, double progress);
/// <summary>
/// Raised each time the execution returns values, with the values it produced.
/// </summary>
public delegate void WitProcessingTaskReturnValueEventHandler(IWitProcessingTask sender, IReadOnlyList<object> value);
/// <summary>
/// Raised with each trace message written by the running execution.
/// </summary>
public delegate void WitProcessingTaskTraceEventHandler(IWitProcessingTask sender, string message);

/// <summary>
/// Defines an activity.
/// </summary>
public interface IWitProcessingTask
{
    /// <summary>
    /// Occurs when the processing task has been started.
    /// </summary>
    event WitProcessingTaskEventHandler ProcessingStarted;
    
    /// <summary>
    /// Occurs when the processing task has been paused.
    /// </summary>
    event WitProcessingTaskEventHandler ProcessingPaused;

    /// <summary>
    /// Occurs when the processing task has been resumed.
    /// </summary>
    event WitProcessingTaskEventHandler ProcessingResumed;
    
    /// <summary>
    /// Occurs when the processing task has finished.
    /// </summary>
    event WitProcessingTaskFinishedEventHandler ProcessingFinished;
    
    /// <summary>
    /// Occurs when the processing task has an additional value.
    /// </summary>
    event WitProcessingTaskReturnValueEventHandler ReturnValue;
    
    /// <summary>
    /// Occurs when the processing task has a progress change.
    /// </summary>
    event WitProcessingTaskProgressChangedEventHandler ProgressChanged;

    /// <summary>
    /// Occurs when the processing task has a trace.
    /// </summary>
    event WitProcessingTaskTraceEventHandler Trace; 

    /// <summary>
    /// Runs the activity.
    /// </summary>
    void Run();

    /// <summary>
    /// Runs the activity.
    /// </summary>
    void Run(params object[] parameters);
    
    /// <summary>
    /// Pauses the task/
    /// </summary>
    void Pause();
    
    /// <summary>
    /// Resumes the task.
    /// </summary>
    void Resume();

    /// <summary>
    /// Cancels the activity before it is finished.
    /// </summary>
    void Cancel();

    /// <summary>
    /// Gets the Id of the status.
    /// </summary>
    Guid EngineId { get; }
    
    /// <summary>
    /// Gets the Id of the status.
    /// </summary>
    Guid JobId { get; }
    
    /// <summary>
    /// Gets a value indicating whether this task is running.
    /// </summary>
    bool IsRunning { get; }
    
    /// <summary>
    /// Gets a value indicating whether this task is paused.
    /// </summary>
    bool IsPaused { get; }
    
    /// <summary>
    /// Gets the status of the activity.
    /// </summary>
    IWitProcessingStatus Status { get; }




}
