/*
 * Builds a fleet capacity snapshot by running one summing pass over the online clients and a
 * second over all clients, both looking up scores in the same ratings dictionary. The two
 * resulting totals fill the paired online and registered columns. Node counts come from the
 * collection sizes, and reference metadata comes from the store.
 */
namespace ObneFen.Cloud.Data.Dashboard;

using ObneFen.Cloud.Data.Client;
using ObneFen.Cloud.Data.Rating;
using ObneFen.Engine.Data.Capabilities;

/// <summary>
/// Computation of <see cref="FleetCapacity"/> from
/// <see cref="CloudClient"/> rows and reference ratings.
/// </summary>
public static class FleetCapacityCalculator
{
    /// <summary>
    /// Mutable accumulator filled by a single pass of Sum and then copied field by field into the
    /// result.
    /// </summary>
    private sealed class Totals
    {
        public double CpuMark;
        public double GpuMark;
        public long RamMb;
        public long Cores;
        public int Gpus;
        public double MeasuredGflops;
        public int CpuMatched;
        public int GpuMatched;
    }

    /// <summary>
    /// Aggregates <paramref name="onlineClients"/> against
    /// <paramref name="ratingsById"/> and, for the "registered" columns,
    /// <paramref name="allClients"/>.
    /// </summary>
    /// <remarks>
    /// <paramref name="onlineClients"/> should already be filtered to the
    /// online nodes — this method doesn't re-derive "online" itself.
    /// </remarks>
    public static FleetCapacity Aggregate(
        IReadOnlyCollection<CloudClient> onlineClients,
        IReadOnlyCollection<CloudClient> allClients,
        IReadOnlyDictionary<Guid, ClientReferenceRating> ratingsById,
        IBenchmarkReferenceStore referenceStore)
    {
        // The passes are independent, so a client present in both collections is counted in each;
        // the online totals are not subtracted from the registered ones.
        Totals online = Sum(onlineClients, ratingsById);
        Totals registered = Sum(allClients, ratingsById);

        // The matched counts are read only from the registered pass, so they do not reflect which
        // online nodes had scores.
        return new FleetCapacity
        {
            CpuMarkOnline = online.CpuMark,
            CpuMarkRegistered = registered.CpuMark,
            GpuMarkOnline = online.GpuMark,
            GpuMarkRegistered = registered.GpuMark,
            RamMbOnline = online.RamMb,
            RamMbRegistered = registered.RamMb,
            CoresOnline = online.Cores,
            CoresRegistered = registered.Cores,
            OnlineNodes = onlineClients.Count,
            RegisteredNodes = allClients.Count,
            CpuMatchedNodes = registered.CpuMatched,
            GpuMatchedNodes = registered.GpuMatched,
            MeasuredGflopsOnline = online.MeasuredGflops,
            MeasuredGflopsRegistered = registered.MeasuredGflops,
            ReferenceFetchedAtUtc = referenceStore.FetchedAtUtc,
            CpuReferenceCount = referenceStore.Entries(BenchmarkDeviceKind.Cpu).Count,
            GpuReferenceCount = referenceStore.Entries(BenchmarkDeviceKind.Gpu).Count,
            GpusOnline = online.Gpus,
            GpusRegistered = registered.Gpus
        };
    }

    private static Totals Sum(
        IReadOnlyCollection<CloudClient> clients,
        IReadOnlyDictionary<Guid, ClientReferenceRating> ratingsById)
    {
        var totals = new Totals();

        foreach (CloudClient client in clients)
        {
            // When the id is missing, TryGetValue leaves rating null, and the null-conditional
            // checks below then skip both scores.
            ratingsById.TryGetValue(client.Id, out ClientReferenceRating? rating);

            // Only a non-null score matches: a CpuScore of 1200 adds 1200 and bumps CpuMatched by
            // one, while a null score adds nothing and leaves the count unchanged.
            if (rating?.CpuScore is { } cpu)
            {
                totals.CpuMark += cpu;
                totals.CpuMatched++;
            }

            if (rating?.GpuScore is { } gpu)
            {
                totals.GpuMark += gpu;
                totals.GpuMatched++;
            }

            WitCapabilities? capabilities = client.Capabilities;
            // A missing capabilities object, or a missing part of it, contributes 0 rather than
            // failing.
            totals.Cores += capabilities?.Cpu?.LogicalCoreCount ?? 0;
            totals.RamMb += capabilities?.Memory?.TotalRamMb ?? 0;
            totals.Gpus += capabilities?.Gpus?.Count ?? 0;

            // Throughput is added only when the calculator returns a value, so clients without one
            // add nothing.
            if (ComputeCapacityCalculator.TryGetCpuGflops(client) is { } gflops)
            {
                totals.MeasuredGflops += gflops;
            }
        }

        return totals;
    }
}
