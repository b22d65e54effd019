/*
 * Holds one activity's benchmark outcome for binding, with stored properties marked Notify and
 * display values derived from them. Is treats two instances as the same item when their activity
 * names match ordinally, ignoring tolerance; Clone copies all ten stored properties. ScoreText,
 * ShowMetrics and IsProcessingOnly are recomputed from the flags on every read.
 */
using System;
using ObneFen.Common.Abstract;
using ObneFen.Common.Aspects;

namespace ObneFen.Cloud.Client.ViewModels;

public class ActivityBenchmarkViewModel : ModelBase
{
    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        if (modelBase is not ActivityBenchmarkViewModel other)
            return false;

        // Identity rests on the name alone, so two results for one activity with different rates
        // still match.
        return string.Equals(ActivityName, other.ActivityName, StringComparison.Ordinal);
    }

    public override ModelBase Clone() => new ActivityBenchmarkViewModel
    {
        ActivityName              = ActivityName,
        Rate                      = Rate,
        Unit                      = Unit,
        Elapsed                   = Elapsed,
        Iterations                = Iterations,
        HasResult                 = HasResult,
        HasMeaningfulBenchmark    = HasMeaningfulBenchmark,
        RunAtUtc                  = RunAtUtc,
        StatusText                = StatusText,
        BenchmarkSourceText       = BenchmarkSourceText
    };

    [Notify] public string ActivityName { get; set; }

    [Notify] public double Rate { get; set; }

    [Notify] public string Unit { get; set; }

    [Notify] public TimeSpan Elapsed { get; set; }

    [Notify] public long Iterations { get; set; }

    [Notify] public bool HasResult { get; set; }

    [Notify] public bool HasMeaningfulBenchmark { get; set; }

    [Notify] public DateTime RunAtUtc { get; set; }

    [Notify] public string StatusText { get; set; } = "Not benchmarked";

    [Notify] public string BenchmarkSourceText { get; set; } = string.Empty;

    /// <summary>
    /// For example, Rate 12.345 with Unit "ops/s" gives "12.3 ops/s"; without a meaningful
    /// benchmark, StatusText is shown instead.
    /// </summary>
    public string ScoreText =>
        HasMeaningfulBenchmark
            ? $"{Rate:F1} {Unit}"
            : StatusText;

    public bool ShowMetrics => HasMeaningfulBenchmark;

    public bool IsProcessingOnly => HasResult && !HasMeaningfulBenchmark;
}
