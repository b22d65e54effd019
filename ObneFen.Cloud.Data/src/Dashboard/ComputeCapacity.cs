using ObneFen.Common.Abstract;
using ObneFen.Common.Values;
using MemoryPack;

namespace ObneFen.Cloud.Data.Dashboard;

/// <summary>
/// Sum of WOX engine CPU benchmark scores (GFlops) across active Clients, with
/// node counts for online and total registered.
/// </summary>
[MemoryPackable]
public partial class ComputeCapacity : ModelBase
{
    /// <summary>Total GFlops across Clients that are online (have at least one connection).</summary>
    [MemoryPackOrder( 0 )]
    public double OnlineGflops { get; set; }

    /// <summary>Total GFlops across all registered Clients (online + offline).</summary>
    [MemoryPackOrder( 1 )]
    public double RegisteredGflops { get; set; }

    /// <summary>Number of Clients currently online.</summary>
    [MemoryPackOrder( 2 )]
    public int OnlineNodes { get; set; }

    /// <summary>Number of Clients registered (online + offline).</summary>
    [MemoryPackOrder( 3 )]
    public int RegisteredNodes { get; set; }

    /// <summary>Number of registered Clients that reported a benchmark.</summary>
    [MemoryPackOrder( 4 )]
    public int MeasuredNodes { get; set; }

    /// <summary>
    /// The tolerance covers only the two GFlops totals, because they are floating-point sums. The
    /// node counts must match exactly.
    /// </summary>
    public override bool Is( ModelBase? modelBase, double tolerance = TOLERANCE )
    {
        if( modelBase is not ComputeCapacity to )
            return false;

        return OnlineGflops.Is( to.OnlineGflops, tolerance )
            && RegisteredGflops.Is( to.RegisteredGflops, tolerance )
            && OnlineNodes.Is( to.OnlineNodes )
            && RegisteredNodes.Is( to.RegisteredNodes )
            && MeasuredNodes.Is( to.MeasuredNodes );
    }

    /// <summary>
    /// Every field is a value type, so a copy of each field is a full copy.
    /// </summary>
    public override ModelBase Clone()
    {
        return new ComputeCapacity
        {
            OnlineGflops     = OnlineGflops,
            RegisteredGflops = RegisteredGflops,
            OnlineNodes      = OnlineNodes,
            RegisteredNodes  = RegisteredNodes,
            MeasuredNodes    = MeasuredNodes
        };
    }
}
