using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ObneFen.Engine.Interfaces;

namespace ObneFen.Engine.Shared.Managers;

/// <summary>
/// Keeps one cancellation token and one progress count per running job, and re-raises the progress the adapters report
/// as <see cref="ActivityProgressReported"/>. A job that is not registered (e.g. a benchmark iteration) is never
/// cancelled and reports nothing.
/// </summary>
public sealed class ProcessingManager : IWitProcessingManager
{
    private readonly ConcurrentDictionary<Guid, Job> _jobs = new();

    private readonly IServiceProvider _serviceProvider;
    private readonly ILogger _logger;

    public ProcessingManager(IServiceProvider serviceProvider, ILogger logger)
    {
        _serviceProvider = serviceProvider;
        _logger          = logger;
    }

    /// <summary>
    /// Raised with the job, its progress in percent and the operator type of the stage done.
    /// </summary>
    public event Action<Guid, double, string>? ActivityProgressReported;

    public void RegisterJob(Guid jobId)
    {
        _jobs[jobId] = new Job();
    }

    public void ReleaseJob(Guid jobId)
    {
        // not disposed: a Cancel racing with the release must not throw (the source holds no timer)
        _jobs.TryRemove(jobId, out _);
    }

    public void Cancel(Guid jobId)
    {
        if (_jobs.TryGetValue(jobId, out var job))
            job.Cancellation.Cancel();
    }

    public Task<IWitBenchmarkResult> RunBenchmark<TActivity>(IWitBenchmarkOptions options, CancellationToken cancellationToken)
        where TActivity : IWitActivity
    {
        return _serviceProvider.GetRequiredService<IWitControllerManager>().Benchmark<TActivity>()
            .RunBenchmark(options, cancellationToken);
    }

    /// <summary>
    /// Counts a finished stage of the job; the progress is the stages done over the activity's stages, at most 100.
    /// </summary>
    public void ReportProgress(Guid jobId, IWitActivity activity)
    {
        if (!_jobs.TryGetValue(jobId, out var job))
            return;

        var done = Interlocked.Increment(ref job.Stages);
        var progress = Math.Min(100.0, 100.0 * done / Math.Max(1, activity.StagesCount));

        ActivityProgressReported?.Invoke(jobId, progress, activity.GetOperatorType());
    }

    public void Trace(Guid jobId, string message)
    {
        _logger.LogTrace("{JobId}: {Message}", jobId, message);
    }

    public void Return(Guid jobId, IReadOnlyList<object> value)
    {
        _logger.LogDebug("{JobId} returned {Value}", jobId, string.Join(", ", value));
    }

    public CancellationToken CancellationToken(Guid jobId)
    {
        return _jobs.TryGetValue(jobId, out var job) ? job.Cancellation.Token : System.Threading.CancellationToken.None;
    }

    public void ThrowIfCancellationRequested(Guid jobId)
    {
        CancellationToken(jobId).ThrowIfCancellationRequested();
    }

    /// <summary>
    /// A node job is never paused: this only ends with the job's cancellation when it is cancelled.
    /// </summary>
    public Task WaitAsync(Guid jobId)
    {
        var token = CancellationToken(jobId);

        return token.IsCancellationRequested ? Task.FromCanceled(token) : Task.CompletedTask;
    }

    private sealed class Job
    {
        public readonly CancellationTokenSource Cancellation = new();

        public int Stages;
    }
}
