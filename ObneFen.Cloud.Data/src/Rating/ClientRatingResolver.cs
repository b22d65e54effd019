using System.Linq;
using ObneFen.Cloud.Data.Client;
using ObneFen.Cloud.Data.Dashboard;
using ObneFen.Engine.Data.Capabilities;

namespace ObneFen.Cloud.Data.Rating;

/// <summary>
/// Rates a client's hardware against a benchmark reference snapshot.
/// Stateless over an already-fetched store, so it is cheap and side-effect-free to call.
/// </summary>
public static class ClientRatingResolver
{
    #region Resolve

    /// <summary>
    /// Weight applied to an <b>integrated</b> GPU that has no row of its own in the GPU list,
    /// resolved against the CPU list instead.
    /// </summary>
    private const double INTEGRATED_GPU_CPU_PROXY_FACTOR = 0.5;

    /// <summary>
    /// Resolves CPU and GPU scores for one client.
    /// The CPU is matched against the CPU list; every GPU once against the GPU list and, when an
    /// integrated GPU has no row of its own, against the CPU list at a reduced weight.
    /// </summary>
    /// <param name="client">Client whose currently reported hardware is rated.</param>
    /// <param name="store">Reference snapshot to rate against.</param>
    /// <returns>The resolved rating; absent scores and an empty confidence on no match.</returns>
    public static ClientRating Resolve( CloudClient client, IBenchmarkReferenceStore store )
    {
        // A client without capabilities still produces a rating, with null scores and zero counts.
        WitCapabilities? capabilities = client.Capabilities;

        BenchmarkMatch? cpu = BenchmarkMatcher.Resolve(
            BenchmarkDeviceKind.Cpu,
            capabilities?.Cpu?.ModelName,
            store );

        double?           gpuScore = null;
        MatchConfidence?  gpuConfidence = null;

        int gpuCount = 0;
        int matchedGpuCount = 0;

        if (capabilities?.Gpus != null)
        {
            foreach (WitCapabilitiesGpu? gpu in capabilities.Gpus)
            {
                // Null GPU entries are counted too, so GpuCount can exceed MatchedGpuCount even
                // when every real device matched.
                gpuCount++;

                BenchmarkMatch? match = BenchmarkMatcher.Resolve(
                    BenchmarkDeviceKind.Gpu,
                    gpu?.ModelName,
                    store );

                // An integrated GPU absent from the GPU list is matched against the CPU list at a
                // reduced weight; that can still only ever return a score already in the list.
                double weight = 1;

                // The type is compared by its string name, so renaming that enum member would
                // silently disable the CPU fallback.
                if ((match == null)
                    && (gpu != null)
                    && (gpu.GpuType.ToString() == "Integrated"))
                {
                    match  = BenchmarkMatcher.Resolve(BenchmarkDeviceKind.Cpu, gpu.ModelName, store);
                    weight = INTEGRATED_GPU_CPU_PROXY_FACTOR;
                }

                if (match != null)
                {
                    matchedGpuCount++;
                    // Scores are summed across GPUs; for example a 20000 discrete card plus an
                    // integrated part scored through a 10000 CPU row totals 20000 + 10000 × 0.5 =
                    // 25000.
                    gpuScore = (gpuScore ?? 0) + match.Reference.Score * weight;

                    // Confidence reports the weakest link: a total built on one weak match is no
                    // stronger than that match, however strong the rest.
                    gpuConfidence = gpuConfidence == null
                        ? match.Confidence
                        : Weaker(gpuConfidence.Value, match.Confidence);
                }
            }
        }

        // When no GPU matched, GetValueOrDefault yields the enum's zero value for GpuConfidence.
        return new ClientRating
        {
            CpuScore       = cpu?.Reference.Score,
            CpuConfidence  = cpu?.Confidence ?? MatchConfidence.None,
            GpuScore       = gpuScore,
            GpuConfidence  = gpuConfidence.GetValueOrDefault(),

            // What the client reports.
            RamMb  = capabilities?.Memory?.TotalRamMb ?? 0,
            Cores  = capabilities?.Cpu?.LogicalCoreCount ?? 0,

            GpuCount        = gpuCount,
            MatchedGpuCount = matchedGpuCount,

            MeasuredGflops  = ComputeCapacityCalculator.TryGetCpuGflops(client),
        };
    }

    /// <summary>
    /// This relies on weaker confidences having lower enum values.
    /// </summary>
    private static MatchConfidence Weaker( MatchConfidence a, MatchConfidence b ) =>
        a < b ? a : b;

    #endregion
}
