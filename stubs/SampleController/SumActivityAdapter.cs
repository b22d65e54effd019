// Stand-in controller plug-in (see SampleControllerNode): creates, processes and benchmarks SumActivity.
using System.Globalization;
using ObneFen.Engine.Data.ActivityAdapters;
using ObneFen.Engine.Data.Variables;
using ObneFen.Engine.Interfaces;

namespace ObneFen.Controller.Sample;

public sealed class SumActivityAdapter : WitActivityAdapterBase<SumActivity>
{
    public SumActivityAdapter(IWitProcessingManager processingManager) : base(processingManager)
    {
    }

    /// <summary>
    /// Parameters: left, right and result variable names, then optionally the delay in milliseconds.
    /// </summary>
    public override IWitActivity CreateActivity(IWitParameter[] parameters)
    {
        return new SumActivity
        {
            Left              = ((IWitConstant)parameters[0]).Value,
            Right             = ((IWitConstant)parameters[1]).Value,
            Result            = ((IWitConstant)parameters[2]).Value,
            DelayMilliseconds = parameters.Length > 3 ? ((IWitConstant)parameters[3]).GetValue<int>() : 0
        };
    }

    protected override async Task ProcessActivity(Guid jobId, SumActivity activity, IWitActivityStatus? activityStatus,
        IWitVariablesCollection pool, bool reportProgress, CancellationToken cancellationToken)
    {
        for (var stage = 0; stage < activity.StagesCount; stage++)
        {
            if (activity.DelayMilliseconds > 0)
                await Task.Delay(activity.DelayMilliseconds / activity.StagesCount, cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();

            if (stage == activity.StagesCount - 1)
            {
                var sum = Read(pool, activity.Left) + Read(pool, activity.Right);

                if (!pool.TrySetValue<object>(activity.Result, sum))
                    pool.Merge([new WitVariableObject(activity.Result, sum)]);
            }

            if (reportProgress)
                ProcessingManager.ReportProgress(jobId, activity);
        }
    }

    protected override (SumActivity activity, IWitVariablesCollection pool) CreateBenchmark(IWitBenchmarkOptions options)
    {
        var pool = new WitVariableCollection();

        pool.Add(new WitVariableObject("a", 1.5));
        pool.Add(new WitVariableObject("b", 2));

        return (new SumActivity { Left = "a", Right = "b", Result = "sum" }, pool);
    }

    private static double Read(IWitVariablesCollection pool, string name)
    {
        if (!pool.TryGetObject(name, out var value))
            throw new KeyNotFoundException($"No variable {name} in the pool.");

        return Convert.ToDouble(value, CultureInfo.InvariantCulture);
    }
}
