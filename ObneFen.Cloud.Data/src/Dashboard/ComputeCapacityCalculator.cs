using System.Globalization;
using ObneFen.Cloud.Data.Client;

namespace ObneFen.Cloud.Data.Dashboard;

/// <summary>
/// Sums the WOX engine's <c>cpu-benchmark-gflops</c> capability
/// across connected and registered Clients.
/// </summary>
public static class ComputeCapacityCalculator
{
    /// <summary>Returns the GFlops a Client reported, or null if its custom property is missing or malformed.</summary>
    public static double? TryGetCpuGflops( CloudClient client )
    {
        // Parsing uses the invariant culture, so "12.5" reads the same on every machine locale. A
        // missing dictionary, a missing key or unparsable text all give null.
        if( client.Capabilities?.CustomProperties is { } props
            && props.TryGetValue( CapabilityKeys.CpuBenchmarkGflops, out var raw )
            && double.TryParse( raw, NumberStyles.Float, CultureInfo.InvariantCulture, out var v ) )
        {
            return v;
        }

        return null;
    }

    /// <summary>
    /// Aggregates GFlops over the supplied online and registered Client sets.
    /// Clients without a reported benchmark contribute zero to the totals but still
    /// count toward <c>RegisteredNodes</c>; <c>MeasuredNodes</c> tracks how many had one.
    /// </summary>
    public static ComputeCapacity Aggregate(
        IReadOnlyCollection<CloudClient> onlineClients,
        IReadOnlyCollection<CloudClient> allClients )
    {
        // Online clients without a benchmark add nothing. OnlineNodes still counts them, because
        // it comes from the collection size.
        double online = 0;
        foreach( var client in onlineClients )
        {
            if( TryGetCpuGflops( client ) is { } v )
                online += v;
        }

        double registered = 0;
        int measured = 0;
        // Example: three registered clients reporting 10, none and 2.5 give RegisteredGflops 12.5,
        // MeasuredNodes 2 and RegisteredNodes 3.
        foreach( var client in allClients )
        {
            if( TryGetCpuGflops( client ) is { } v )
            {
                registered += v;
                measured++;
            }
        }

        // The two collections are summed separately, and nothing checks that online clients are
        // also in allClients. With empty input every total and count is zero.
        return new ComputeCapacity
        {
            OnlineGflops     = online,
            RegisteredGflops = registered,
            OnlineNodes      = onlineClients.Count,
            RegisteredNodes  = allClients.Count,
            MeasuredNodes    = measured
        };
    }
}
