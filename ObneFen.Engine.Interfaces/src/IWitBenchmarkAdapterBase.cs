namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Defines an adapter for benchmark.
/// </summary>
public interface IWitBenchmarkAdapterBase
{
    /// <summary>
    /// Estimates the amount of work represented by the activity and pool.
    /// </summary>
    /// <param name="activity">The activity to estimate.</param>
    /// <param name="pool">The context on which to estimate.</param>
    /// <returns>The estimated amount of work.</returns>
    double EstimateWork(IWitActivity activity, IWitVariablesCollection pool);
}
