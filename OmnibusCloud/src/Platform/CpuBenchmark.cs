using System.Diagnostics;
using System.Numerics;

namespace ObneFen.Cloud.Client.Platform;

/// <summary>
/// Cross-platform SIMD-throughput self-report used by the client agent.
/// One thread per logical processor; SIMD width is the runtime's
/// <see cref="Vector{T}.Count"/>; four independent multiply-add
/// accumulators per iteration let the out-of-order core overlap the chains.
///
/// Returned units: SIMD-FLOPs in GFLOPS — chosen so the headline number
/// is comparable across our own builds. Not equivalent to
/// SPEC FP / Geekbench output, which use different method assumptions.
/// </summary>
internal static class CpuBenchmark
{
    // Length of the warm-up pass.
    private static readonly TimeSpan WarmUpDuration = TimeSpan.FromMilliseconds(150);
    /// <summary>
    /// Each measured pass runs longer than the warm-up so that thread start-up cost takes up a
    /// smaller share of the elapsed time.
    /// </summary>
    private static readonly TimeSpan MeasuredPassDuration = TimeSpan.FromMilliseconds(250);

    /// <summary>
    /// Best-effort throughput measurement: one warm-up pass, then the best
    /// of four measured passes. Safe to call repeatedly; a volatile
    /// destination defeats dead-code elimination.
    /// </summary>
    public static double MeasureGflops()
    {
        // The warm-up result is thrown away. It lets the JIT and clock ramp-up settle before any
        // pass is counted.
        Run(WarmUpDuration);

        var best = 0.0;
        for (var i = 0; i < 4; i++)
        {
            // The fastest pass is kept rather than the mean, so a pass slowed by other load on the
            // machine does not pull the figure down.
            best = Math.Max(best, Run(MeasuredPassDuration));
        }

        return best;
    }

    /// <summary>
    /// Run one SIMD-throughput pass in-process. If
    /// <see cref="Vector.IsHardwareAccelerated"/> is false we still get a
    /// valid measurement (vectors run on scalar fallback) but it won't
    /// reflect real CPU peak.
    /// </summary>
    private static double Run(TimeSpan duration)
    {
        var threads = Math.Max(1, Environment.ProcessorCount);

        var vectorWidth = Vector<float>.Count;

        var perThreadMultiplyAdds = new long[threads];

        var sw = Stopwatch.StartNew();

        // Independent accumulators per thread so the out-of-order core can
        // keep several FP units busy instead of waiting on a single chain.
        // Vector<float> provides portable SIMD-width semantics (256-bit on
        // AVX2, 128-bit elsewhere).
        Parallel.For(0, threads, threadIndex =>
        {
            // Each thread starts all four accumulators at 1. Multiplying by 0.9999999 and adding
            // 1e-7 keeps the values near 1, so they never overflow or turn denormal across long
            // runs.
            var accA0 = new Vector<float>(1f);
            var accB0 = new Vector<float>(1f);
            var accA1 = new Vector<float>(1f);
            var accB1 = new Vector<float>(1f);
            var mul = new Vector<float>(0.9999999f);
            var add = new Vector<float>(0.0000001f);
            long localMultiplyAdds = 0;

            const int burstIterations = 2048;

            // The clock is checked once per 2048-iteration burst, not every iteration, so reading
            // Stopwatch does not dominate the work. Each thread can therefore run up to one burst
            // past the set duration.
            while (sw.Elapsed < duration)
            {
                for (var iter = 0; iter < burstIterations; iter++)
                {
                    accA0 = accA0 * mul + add;
                    accB0 = accB0 * mul + add;
                    accA1 = accA1 * mul + add;
                    accB1 = accB1 * mul + add;
                }

                // Four vector multiply-adds per iteration.
                localMultiplyAdds += 4L * burstIterations;
            }

            // Every thread writes only its own slot, so the array needs no locking. The totals are
            // summed only after Parallel.For returns.
            perThreadMultiplyAdds[threadIndex] = localMultiplyAdds;

            // Publish the accumulators so the JIT can't drop the chains.
            _sink = (accA0 + accB0 + accA1 + accB1)[0];
        });

        // The elapsed time includes scheduling and the final burst overrun, so the result slightly
        // understates the true rate.
        var seconds = sw.Elapsed.TotalSeconds;

        if (seconds <= 0)
        {
            return 0;
        }

        // SIMD-FLOPs = vector multiply-adds × vectorWidth × 2 (multiply + add).
        var totalFlops = (double)perThreadMultiplyAdds.Sum() * vectorWidth * 2.0;

        // Worked example: 8 threads each doing 1e9 multiply-adds, at a width of 8 floats, comes to
        // 8e9 × 8 × 2 = 1.28e11 FLOPs. Over 0.25 s that is 512 GFLOPS.
        return totalFlops / seconds / 1e9;
    }

    // Volatile destination that keeps the benchmark results observably live.
    private static volatile float _sink;
}
