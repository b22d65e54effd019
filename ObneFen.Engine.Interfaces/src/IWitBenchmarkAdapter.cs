using System.Threading;
using System.Threading.Tasks;

namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Defines an adapter for benchmark.
/// </summary>
public interface IWitBenchmarkAdapter : IWitBenchmarkAdapterBase
{
    /// <summary>
    /// Runs the benchmark.
    /// </summary>
    /// <param name="options">The options of the benchmark.</param>
    /// <param name="cancellationToken">The token used to cancel the benchmark.</param>
    /// <returns>The result of the benchmark.</returns>
    Task<IWitBenchmarkResult> RunBenchmark(IWitBenchmarkOptions options, CancellationToken cancellationToken);
}
