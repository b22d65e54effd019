using System.Diagnostics;
using ObneFen.Engine.Data.Benchmark;
using ObneFen.Engine.Data.Status;
using ObneFen.Engine.Data.Utils;
using ObneFen.Engine.Interfaces;

namespace ObneFen.Engine.Data.ActivityAdapters;

/// <summary>
/// Base of a controller's activity adapter: it creates the activity from its parameters, processes it on a pool and
/// benchmarks it. A controller registers it with <c>ServicesUtils.AddActivityAdapter</c>; the engine finds the activity
/// type from the generic argument.
/// </summary>
/// <typeparam name="TActivity">The activity handled.</typeparam>
public abstract class WitActivityAdapterBase<TActivity> : IWitActivityAdapter, IWitProcessingAdapter, IWitBenchmarkAdapter
    where TActivity : IWitActivity
{
    protected WitActivityAdapterBase(IWitProcessingManager processingManager)
    {
        ProcessingManager = processingManager;
    }

    /// <summary>
    /// The engine's processing manager: cancellation, progress and trace of the jobs.
    /// </summary>
    protected IWitProcessingManager ProcessingManager { get; }

    /// <inheritdoc />
    public abstract IWitActivity CreateActivity(IWitParameter[] parameters);

    /// <summary>
    /// Runs the activity on the pool. The job's cancellation ends it as Cancelled, any other exception as Failed with
    /// the exception's text as message.
    /// </summary>
    public async Task<IWitProcessingStatus> Process(Guid engineId, Guid jobId, IWitActivity activity,
        IWitActivityStatus? activityStatus, IWitVariablesCollection pool, bool reportProgress)
    {
        var status = new WitProcessingStatus
        {
            EngineId = engineId,
            JobId    = jobId,
            Started  = DateTimeOffset.UtcNow,
            Result   = WitProcessingResult.InProgress
        };
        var stopwatch = Stopwatch.StartNew();

        try
        {
            await ProcessActivity(jobId, (TActivity)activity, activityStatus, pool, reportProgress,
                ProcessingManager.CancellationToken(jobId));

            status.Result = WitProcessingResult.Completed;
        }
        catch (OperationCanceledException)
        {
            status.Result = WitProcessingResult.Cancelled;
        }
        catch (Exception exception)
        {
            status.Result  = WitProcessingResult.Failed;
            status.Message = exception.GetText();
        }

        status.Duration = stopwatch.Elapsed;

        return status;
    }

    /// <summary>
    /// Processes the activity: reads its inputs from the pool and writes its outputs there. When
    /// <paramref name="reportProgress"/> is set it reports each finished stage with
    /// <see cref="IWitProcessingManager.ReportProgress"/>.
    /// </summary>
    protected abstract Task ProcessActivity(Guid jobId, TActivity activity, IWitActivityStatus? activityStatus,
        IWitVariablesCollection pool, bool reportProgress, CancellationToken cancellationToken);

    /// <summary>
    /// The activity and pool one benchmark iteration processes.
    /// </summary>
    protected abstract (TActivity activity, IWitVariablesCollection pool) CreateBenchmark(IWitBenchmarkOptions options);

    /// <summary>
    /// Processes the benchmark activity, after the warm-up iterations, on <see cref="IWitBenchmarkOptions.DegreeOfParallelism"/>
    /// workers until <see cref="IWitBenchmarkOptions.MinDuration"/> has passed; the rate is the iterations per second.
    /// </summary>
    public virtual async Task<IWitBenchmarkResult> RunBenchmark(IWitBenchmarkOptions options, CancellationToken cancellationToken)
    {
        var (activity, pool) = CreateBenchmark(options);

        for (var i = 0; i < options.WarmupIterations; i++)
            await RunIteration();

        long iterations = 0;
        var stopwatch = Stopwatch.StartNew();
        var workers = Enumerable.Range(0, Math.Max(1, options.DegreeOfParallelism ?? 1)).Select(_ => Task.Run(async () =>
        {
            while (stopwatch.Elapsed < options.MinDuration)
            {
                await RunIteration();
                Interlocked.Increment(ref iterations);
            }
        }, cancellationToken));

        await Task.WhenAll(workers);

        var elapsed = stopwatch.Elapsed;

        return new WitBenchmarkResult
        {
            Rate       = iterations / elapsed.TotalSeconds,
            Unit       = "tasks/s",
            Elapsed    = elapsed,
            Iterations = iterations,
            DatasetId  = options.DatasetPath
        };

        Task RunIteration() => ProcessActivity(Guid.Empty, activity, null, (IWitVariablesCollection)pool.Clone(), false, cancellationToken);
    }

    /// <summary>
    /// The activity's stages.
    /// </summary>
    public virtual double EstimateWork(IWitActivity activity, IWitVariablesCollection pool)
    {
        return activity.StagesCount;
    }
}
