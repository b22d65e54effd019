using ObneFen.Common.Exceptions;
using ObneFen.Engine.Data.Attributes;
using ObneFen.Engine.Data.Benchmark;
using ObneFen.Engine.Data.Variables;
using ObneFen.Engine.Interfaces;
using Xunit;

namespace OmnibusCloud.Tests.Engine;

[Collection(EngineCollection.Name)]
public class WitEngineNodeTests(EngineFixture engine)
{
    [Activity("NoSuchOperator")]
    private sealed class UnknownActivity : IWitActivity
    {
        public string GetOperatorType() => "NoSuchOperator";
        public int StagesCount => 1;
        public bool CanReportProgress => false;
        public object Clone() => this;
    }

    private static WitVariableCollection Pool(params (string name, object? value)[] variables)
    {
        var pool = new WitVariableCollection();

        foreach (var (name, value) in variables)
            pool.Add(new WitVariableObject(name, value!));

        return pool;
    }

    [Fact]
    public void Reload_ListsTheActivityUnderItsPluginFolder()
    {
        Assert.Contains("SampleSum", engine.Node.RegisteredActivities);
        Assert.Equal(["SampleSum"], engine.Node.ActivitiesByPlugin["Sample"]);
    }

    [Fact]
    public async Task Process_ReturnsTheComputedVariableAndReportsProgress()
    {
        var jobId = Guid.NewGuid();
        var progress = new List<double>();
        Action<Guid, double, string> onProgress = (job, value, _) => { if (job == jobId) lock (progress) progress.Add(value); };
        engine.Node.ActivityProgress += onProgress;

        try
        {
            var (status, variables) = await engine.Node.Process(jobId, engine.Sum("a", "b", "sum"),
                Pool(("a", 2), ("b", 3.5), ("sum", null)), ["sum"]);

            Assert.Equal(WitProcessingResult.Completed, status.Result);
            Assert.Equal(5.5, Assert.Single(variables, v => v.Name == "sum").Value);
            Assert.Equal([25.0, 50.0, 75.0, 100.0], progress);
        }
        finally
        {
            engine.Node.ActivityProgress -= onProgress;
        }
    }

    [Fact]
    public async Task Process_FiltersTheReturnedVariables()
    {
        var pool = Pool(("a", 1), ("b", 2));

        var (_, none) = await engine.Node.Process(Guid.NewGuid(), engine.Sum("a", "b", "sum"), pool, []);
        var (_, all) = await engine.Node.Process(Guid.NewGuid(), engine.Sum("a", "b", "sum"), pool, null);

        Assert.Empty(none);
        Assert.Equal(["a", "b", "sum"], all.Select(v => v.Name).Order());
    }

    [Fact]
    public async Task Process_MissingInputGivesFailedStatusWithMessage()
    {
        var (status, _) = await engine.Node.Process(Guid.NewGuid(), engine.Sum("a", "missing", "sum"), Pool(("a", 1)), null);

        Assert.Equal(WitProcessingResult.Failed, status.Result);
        Assert.Contains("missing", status.Message);
    }

    [Fact]
    public async Task Cancel_EndsARunningJob()
    {
        var jobId = Guid.NewGuid();
        var running = engine.Node.Process(jobId, engine.Sum("a", "b", "sum", 20_000), Pool(("a", 1), ("b", 2)), ["sum"]);

        await Task.Delay(200);
        engine.Node.Cancel(jobId);
        var (status, variables) = await running.WaitAsync(TimeSpan.FromSeconds(5));

        Assert.Equal(WitProcessingResult.Cancelled, status.Result);
        Assert.Empty(variables);
    }

    [Fact]
    public async Task Process_UnknownOperatorThrows()
    {
        var error = await Assert.ThrowsAsync<ExceptionOf<IWitProcessingAdapter>>(() =>
            engine.Node.Process(Guid.NewGuid(), new UnknownActivity(), Pool(), null));

        Assert.EndsWith(" NoSuchOperator", error.Message);
    }

    [Fact]
    public async Task RunBenchmark_MeasuresARate()
    {
        var result = await engine.Node.RunBenchmark("SampleSum", new WitBenchmarkOptions { MinDuration = TimeSpan.FromMilliseconds(200) });

        Assert.True(result.Iterations > 0);
        Assert.True(result.Elapsed >= TimeSpan.FromMilliseconds(200));
        Assert.Equal(result.Iterations / result.Elapsed.TotalSeconds, result.Rate, 6);
    }

    [Fact]
    public async Task RunBenchmark_UnknownActivityThrows()
    {
        await Assert.ThrowsAsync<ExceptionOf<IWitBenchmarkAdapter>>(() => engine.Node.RunBenchmark("NoSuchOperator"));
    }
}
