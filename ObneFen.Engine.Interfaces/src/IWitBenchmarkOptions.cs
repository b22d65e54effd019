using System;

namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Defines the options used to benchmark the compatibility of an engine.
/// </summary>
public interface IWitBenchmarkOptions : ICloneable
{
    /// <summary>
    /// Gets or sets the minimum duration used to run benchmark.
    /// </summary>
    TimeSpan MinDuration { get; }

    /// <summary>
    /// Gets or sets the number of warmup iterations used before measurement.
    /// </summary>
    int WarmupIterations { get; }

    /// <summary>
    /// Gets or sets the desired parallelism degree.
    /// </summary>
    int? DegreeOfParallelism { get; }

    /// <summary>
    /// Gets or sets an optional dataset path or dataset identifier.
    /// </summary>
    string DatasetPath { get; }
        
    /// <summary>
    /// Gets a value indicating whether the benchmark should collect diagnostic information
    /// alongside the measured rate.
    /// </summary>
    bool Diagnostics { get; }
}
