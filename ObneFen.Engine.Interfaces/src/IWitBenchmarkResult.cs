using System;
using System.Collections.Generic;

namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Represents the result of an engine benchmark.
/// </summary>
public interface IWitBenchmarkResult : ICloneable
{
    /// <summary>
    /// Gets the measured processing rate.
    /// </summary>
    double Rate { get; }

    /// <summary>
    /// Gets the unit of measurement.
    /// </summary>
    string Unit { get; }

    /// <summary>
    /// Gets the effective elapsed time.
    /// </summary>
    TimeSpan Elapsed { get; }

    /// <summary>
    /// Gets the number of iterations performed.
    /// </summary>
    long Iterations { get; }

    /// <summary>
    /// Gets an optional dataset identifier or path.
    /// </summary>
    string DatasetId { get; }

    /// <summary>
    /// Gets custom benchmark properties.
    /// </summary>
    IReadOnlyDictionary<string, string> Custom { get; }
}
