namespace ObneFen.Cloud.Client.Runtime;

/// <summary>
/// A periodic background task with built-in overlap protection.
/// Unlike <see cref="System.Threading.Timer"/> alone, guarantees
/// the previous execution has completed before starting the next one —
/// prevents duplicate snapshots or heartbeats from piling up when
/// a cycle takes longer than the interval.
/// </summary>
internal class ScheduledTask : IDisposable
{
    private readonly Func<CancellationToken, Task> mAction;
    private readonly TimeSpan                      mInterval;
    private readonly Serilog.ILogger               mLogger;
    private readonly Func<bool>?                   mCanExecute;

    private System.Threading.Timer?       mTimer;
    private CancellationTokenSource?      mCts;
    private CancellationToken             mToken;
    private readonly object               mRunGate = new();
    private volatile bool                 mIsRunning;
    private bool                          mIsDisposed;
    private readonly string               mName;

    public ScheduledTask(
        string                         name,
        Func<CancellationToken, Task>  action,
        TimeSpan                       interval,
        Serilog.ILogger                logger,
        Func<bool>?                    canExecute = null)
    {
        mName       = name;
        mAction     = action;
        mInterval   = interval;
        mLogger     = logger;
        mCanExecute = canExecute;
    }

    /// <summary>Start the scheduled task. First execution happens after one interval.</summary>
    public void Start(CancellationToken externalToken) =>
        Start(mInterval, externalToken);

    /// <summary>Start with a custom initial delay.</summary>
    public void Start(TimeSpan initialDelay, CancellationToken externalToken)
    {
        // Restarting cancels the previous run's token, so an execution still in flight sees
        // cancellation.
        Stop();

        // Linked source lets either the caller's token or Stop cancel the action.
        mCts   = CancellationTokenSource.CreateLinkedTokenSource(externalToken);
        // Kept apart from the source: a tick that races Stop reads this cancelled token instead of
        // the disposed source's Token, which would throw.
        mToken = mCts.Token;
        mTimer = new System.Threading.Timer(
            OnTimerTick,
            null,
            initialDelay,
            mInterval);

        mLogger.Debug(Shared.Resources.Strings.LogTimerStarted, mName, mInterval.TotalSeconds);
    }

    /// <summary>Stop the timer and cancel any in-progress execution.</summary>
    public void Stop()
    {
        // Exchange ensures only one caller disposes a given timer when Stop races with itself.
        var timer = Interlocked.Exchange(ref mTimer, null);
        timer?.Dispose();

        mCts?.Cancel();
        mCts?.Dispose();
        mCts = null;

        mLogger.Debug(Shared.Resources.Strings.LogTimerStopped, mName);
    }

    /// <summary>Trigger an immediate execution (skips timer delay).</summary>
    public async Task TriggerNowAsync(CancellationToken cancellationToken)
    {
        // Shares the running flag with timer ticks, so a manual trigger is dropped while a cycle
        // is active.
        if (mIsRunning) return;

        await ExecuteAsync(cancellationToken);
    }

    /// <summary>
    /// Timer callbacks need a void signature; ExecuteAsync catches everything but
    /// OperationCanceledException, which it also swallows, so nothing escapes this async void.
    /// </summary>
    private async void OnTimerTick(object? _)
    {
        // A tick already queued when Stop ran can still arrive; the null timer or cancelled token
        // makes it return.
        if (mTimer is null || mCts?.IsCancellationRequested == true) return;
        // The timer keeps firing on its period regardless of run time; ticks during a long run are
        // dropped, not queued.
        if (mIsRunning) return; // Overlap protection
        if (mCanExecute is not null && !mCanExecute()) return;

        await ExecuteAsync(mToken);
    }

    private async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        // Checked and set together, so a tick and a manual trigger arriving at once cannot both run.
        lock (mRunGate)
        {
            if (mIsRunning) return;
            mIsRunning = true;
        }

        try
        {
            await mAction(cancellationToken);
        }
        catch (OperationCanceledException)
        {
            // Expected during shutdown
        }
        catch (Exception ex)
        {
            mLogger.Warning(ex, Shared.Resources.Strings.LogTimerTaskFailed, mName);
        }
        finally
        {
            // Cleared in finally so a failed or cancelled run never blocks later ticks.
            mIsRunning = false;
        }
    }

    public void Dispose()
    {
        // Second Dispose is a no-op; Stop alone can still be called repeatedly.
        if (mIsDisposed) return;
        Stop();
        mIsDisposed = true;
    }

    public string Name      => mName;
    public bool   IsExecuting => mIsRunning;
}
