namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Requests the start of a processing task; the engine answers by starting the task.
/// </summary>
/// <param name="sender">The task to start.</param>
/// <param name="parameters">The parameters given to the run.</param>
public delegate void WitProcessingTaskStartedEventHandler(IWitProcessingTask sender, object[] parameters);
