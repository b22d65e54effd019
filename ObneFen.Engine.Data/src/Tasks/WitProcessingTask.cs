/*
 * Holds the control and reporting state of one run of an IWitJob and relays it to subscribers
 * through events; the task does no processing itself. Run only raises RequestProcessingStart. The
 * Report methods update IsRunning, Status and the progress tally and then forward to the matching
 * events. Pause and Resume toggle a manual-reset event that WaitAsync blocks on. Cancel trips the
 * token that both WaitAsync and ThrowIfCancellationRequested observe.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ObneFen.Engine.Data.Status;
using ObneFen.Engine.Interfaces;

namespace ObneFen.Engine.Data.Tasks;

public class WitProcessingTask : IWitProcessingTask
{
    /// <summary>
    /// Its token is exposed as CancellationToken; Cancel trips it, and WaitAsync and
    /// ThrowIfCancellationRequested observe it.
    /// </summary>
    private readonly CancellationTokenSource     m_cancellationSource;
    /// <summary>
    /// Signalled means running. Pause resets it, so WaitAsync blocks until Resume sets it again.
    /// </summary>
    private readonly ManualResetEventSlim        m_pauseEvent;
    /// <summary>
    /// The operator type of every reported activity is added here, duplicates included, and the
    /// count alone drives the progress percentage.
    /// </summary>
    private readonly ConcurrentBag<string>       m_processedActivities;

    /// <summary>
    /// This overload gives the task a fresh random JobId.
    /// </summary>
    public WitProcessingTask(
        Guid                    engineId,
        IWitJob                 job) 
        : this(engineId, Guid.NewGuid(), job)
    {
    }

    public WitProcessingTask(
        Guid                    engineId,
        Guid                    jobId,
        IWitJob                 job)
    {
        EngineId               = engineId;
        JobId                  = jobId;
        Job                    = job;
        IsRunning              = false;
        Status                 = null;
        
        m_cancellationSource   = new CancellationTokenSource();
        m_pauseEvent           = new ManualResetEventSlim(true); // start unpaused
        m_processedActivities  = new ConcurrentBag<string>();

        // The token is captured once, so it belongs to m_cancellationSource for the task's whole
        // lifetime.
        CancellationToken      = m_cancellationSource.Token;
    }

    public void                                  Run()
    {
        // Raising the request does not change IsRunning; that flag changes only through
        // ReportStarted and ReportFinished.
        RequestProcessingStart?.Invoke(this, Array.Empty<object>());
    }

    /// <summary>
    /// The parameters are handed to RequestProcessingStart subscribers unchanged.
    /// </summary>
    public void                                  Run(params object[]    parameters)
    {
        RequestProcessingStart?.Invoke(this, parameters);
    }

    public void                                  Pause()
    {
        // Pausing does not interrupt work already under way; it only takes effect at the next
        // WaitAsync call.
        m_pauseEvent.Reset();
        IsPaused = true;
        
        ProcessingPaused?.Invoke(this);
    }

    public void                                  Resume()
    {
        m_pauseEvent.Set();
        IsPaused = false;

        ProcessingResumed?.Invoke(this);
    }

    public void                                  Cancel()
    {
        // Cancelling leaves IsRunning and Status untouched; only ReportFinished changes them.
        m_cancellationSource.Cancel();
    }

    public void                                  ReportStarted()
    {
        IsRunning = true;
        
        ProcessingStarted?.Invoke(this);
    }

    public void                                  ReportFinished(
        WitProcessingStatus          status)
    {
        IsRunning = false;
        // Status is stored before the event is raised, so handlers can read it from the task.
        Status    = status;
        
        ProcessingFinished?.Invoke(this, status.Result);
    }

    public void                                  ReportProgress(
        IWitActivity                 activity)
    {
        m_processedActivities.Add(activity.GetOperatorType());
        
        int completed = m_processedActivities.Count;
        int total     = Job.StagesCount;
        
        // The cast makes the division floating-point; without it, 3/4 would be 0. For example,
        // StagesCount 4 with 3 reports gives 3/4*100 = 75. Because duplicates are counted, more
        // reports than stages give more than 100, and a StagesCount of 0 gives positive infinity.
        ProgressChanged?.Invoke(this, (double)completed/total * 100);
    }

    public void                                  ReportTrace(
        string                       message)
    {
        Trace?.Invoke(this, message);
    }

    public void                                  ReportReturn(
        IReadOnlyList<object>        value)
    {
        ReturnValue?.Invoke(this, value);
    }

    public async Task                            WaitAsync()
    {
        // The wait runs on a thread-pool thread so the awaiting caller is not blocked. If the
        // token is cancelled while paused, the await ends with an OperationCanceledException.
        await Task.Run(() => m_pauseEvent.Wait(CancellationToken), CancellationToken);
    }

    public void                                  ThrowIfCancellationRequested()
    {
        // Throws OperationCanceledException once Cancel has been called; otherwise it does
        // nothing.
        CancellationToken.ThrowIfCancellationRequested();
    }

    #region Public Properties

    public IWitJob                               Job         { get; }
    public CancellationToken                     CancellationToken { get; }
    public Guid                                  EngineId    { get; }
    public Guid                                  JobId       { get; }
    public bool                                  IsRunning   { get; private set; }
    public bool                                  IsPaused    { get; private set; }
    /// <summary>
    /// Status stays null until ReportFinished is called.
    /// </summary>
    public IWitProcessingStatus                  Status      { get; private set; }

    #endregion
    #region Events

    /// <inheritdoc />
    public event WitProcessingTaskEventHandler   ProcessingStarted = _ => { };

    /// <inheritdoc />
    public event WitProcessingTaskEventHandler   ProcessingPaused = _ => { };
    
    /// <inheritdoc />
    public event WitProcessingTaskEventHandler   ProcessingResumed = _ => { };

    /// <inheritdoc />
    public event WitProcessingTaskFinishedEventHandler ProcessingFinished = (_, _) => { };

    /// <inheritdoc />
    public event WitProcessingTaskReturnValueEventHandler ReturnValue = (_, _) => { };

    /// <inheritdoc />
    public event WitProcessingTaskProgressChangedEventHandler ProgressChanged = (_, _) => { };
    
    /// <inheritdoc />
    public event WitProcessingTaskTraceEventHandler Trace = (_, _) => { };
    
    /// <inheritdoc />
    public event WitProcessingTaskStartedEventHandler RequestProcessingStart = (_, _) => { };

    #endregion
}
