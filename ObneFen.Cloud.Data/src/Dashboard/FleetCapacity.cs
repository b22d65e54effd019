namespace ObneFen.Cloud.Data.Dashboard;

using global::MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

/// <summary>
/// Computed fleet-capacity aggregate — sums of benchmark scores and hardware
/// specs across nodes.
/// </summary>
/// <remarks>
/// "Online" sums count only the nodes passed in as online; "registered" sums
/// count every registered node. See <see cref="FleetCapacityCalculator"/>.
/// </remarks>
[MemoryPackable]
public partial class FleetCapacity : ModelBase
{
    // 0, 1
    /// <summary>
    /// Sum of the CPU reference scores across currently-online nodes.
    /// </summary>
    [MemoryPackOrder(0)] public double CpuMarkOnline { get; set; }

    /// <summary>
    /// Sum of the CPU reference scores across every registered node. Same
    /// scale as <see cref="CpuMarkOnline"/> — the two differ only by which
    /// nodes were counted.
    /// </summary>
    [MemoryPackOrder(1)] public double CpuMarkRegistered { get; set; }

    // 2, 3
    /// <summary>
    /// Sum of the GPU reference scores across currently-online nodes.
    /// </summary>
    [MemoryPackOrder(2)] public double GpuMarkOnline { get; set; }

    /// <summary>
    /// Sum of the GPU reference scores across every registered node. Same
    /// scale as <see cref="GpuMarkOnline"/>.
    /// </summary>
    [MemoryPackOrder(3)] public double GpuMarkRegistered { get; set; }

    // 4, 5
    /// <summary>Sum of total RAM (MB) across currently-online nodes.</summary>
    [MemoryPackOrder(4)] public long RamMbOnline { get; set; }

    /// <summary>Sum of total RAM (MB) across every registered node.</summary>
    [MemoryPackOrder(5)] public long RamMbRegistered { get; set; }

    // 6, 7
    /// <summary>
    /// Sum of logical core counts across currently-online nodes; nodes that
    /// report no core count contribute 0.
    /// </summary>
    [MemoryPackOrder(6)] public long CoresOnline { get; set; }

    /// <summary>
    /// Sum of logical core counts across every registered node. Same caveat
    /// as <see cref="CoresOnline"/>.
    /// </summary>
    [MemoryPackOrder(7)] public long CoresRegistered { get; set; }

    // 8, 9
    /// <summary>Count of currently-online nodes.</summary>
    [MemoryPackOrder(8)] public int OnlineNodes { get; set; }

    /// <summary>Count of every registered node, online or not.</summary>
    [MemoryPackOrder(9)] public int RegisteredNodes { get; set; }

    // 10, 11
    /// <summary>
    /// How many registered nodes had a CPU reference score to count toward
    /// <see cref="CpuMarkRegistered"/>.
    /// </summary>
    [MemoryPackOrder(10)] public int CpuMatchedNodes { get; set; }

    /// <summary>
    /// How many registered nodes had a GPU reference score to count toward
    /// <see cref="GpuMarkRegistered"/>.
    /// </summary>
    [MemoryPackOrder(11)] public int GpuMatchedNodes { get; set; }

    // 12, 13
    /// <summary>
    /// Sum of measured CPU throughput (GFLOPS) across currently-online nodes.
    /// </summary>
    [MemoryPackOrder(12)] public double MeasuredGflopsOnline { get; set; }

    /// <summary>
    /// <see cref="MeasuredGflopsOnline"/>, but across every registered node
    /// (online or not). Nodes without a measured value contribute zero.
    /// </summary>
    [MemoryPackOrder(13)] public double MeasuredGflopsRegistered { get; set; }

    /// <summary>
    /// When the reference set was last fetched, or <c>null</c> if it has
    /// never been fetched.
    /// </summary>
    [MemoryPackOrder(14)] public DateTime? ReferenceFetchedAtUtc { get; set; }

    /// <summary>
    /// How many CPU reference entries are held by the reference store.
    /// </summary>
    [MemoryPackOrder(15)] public int CpuReferenceCount { get; set; }

    /// <summary>
    /// How many GPU reference entries are held by the reference store.
    /// </summary>
    [MemoryPackOrder(16)] public int GpuReferenceCount { get; set; }

    // 17, 18
    /// <summary>
    /// Sum of GPU counts across currently-online nodes; 0 for nodes that
    /// report no GPUs.
    /// </summary>
    [MemoryPackOrder(17)] public int GpusOnline { get; set; }

    /// <summary>
    /// Sum of GPU counts across every registered node. Same caveat as
    /// <see cref="GpusOnline"/>.
    /// </summary>
    [MemoryPackOrder(18)] public int GpusRegistered { get; set; }

    /// <summary>
    /// Scores and GFLOPS are compared within the tolerance. Counts, RAM, cores and the fetch time
    /// are compared exactly, so the tolerance never loosens them.
    /// </summary>
    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        // A null argument, or any object that isn't a FleetCapacity or a subclass of it, returns
        // false rather than throwing.
        if (modelBase is not FleetCapacity m)
        {
            return false;
        }

        // Every packed property appears here. A property added to the class but left out of this
        // chain would let two differing snapshots compare as equal.
        return CpuMarkOnline.Is(m.CpuMarkOnline, tolerance)
               && CpuMarkRegistered.Is(m.CpuMarkRegistered, tolerance)
               && GpuMarkOnline.Is(m.GpuMarkOnline, tolerance)
               && GpuMarkRegistered.Is(m.GpuMarkRegistered, tolerance)
               && RamMbOnline.Is(m.RamMbOnline)
               && RamMbRegistered.Is(m.RamMbRegistered)
               && CoresOnline.Is(m.CoresOnline)
               && CoresRegistered.Is(m.CoresRegistered)
               && OnlineNodes.Is(m.OnlineNodes)
               && RegisteredNodes.Is(m.RegisteredNodes)
               && CpuMatchedNodes.Is(m.CpuMatchedNodes)
               && GpuMatchedNodes.Is(m.GpuMatchedNodes)
               && MeasuredGflopsOnline.Is(m.MeasuredGflopsOnline, tolerance)
               && MeasuredGflopsRegistered.Is(m.MeasuredGflopsRegistered, tolerance)
               && ReferenceFetchedAtUtc.Is(m.ReferenceFetchedAtUtc)
               && CpuReferenceCount.Is(m.CpuReferenceCount)
               && GpuReferenceCount.Is(m.GpuReferenceCount)
               && GpusOnline.Is(m.GpusOnline)
               && GpusRegistered.Is(m.GpusRegistered);
    }

    /// <summary>
    /// All properties are value types, so this member-wise copy shares nothing with the source. A
    /// new property must be copied here, compared in Is, and given the next free MemoryPackOrder
    /// (19). Existing order numbers shouldn't be renumbered, because bytes packed with the old
    /// numbering would then be read into the wrong fields.
    /// </summary>
    public override ModelBase Clone() => new FleetCapacity
    {
        CpuMarkOnline = CpuMarkOnline,
        CpuMarkRegistered = CpuMarkRegistered,
        GpuMarkOnline = GpuMarkOnline,
        GpuMarkRegistered = GpuMarkRegistered,
        RamMbOnline = RamMbOnline,
        RamMbRegistered = RamMbRegistered,
        CoresOnline = CoresOnline,
        CoresRegistered = CoresRegistered,
        OnlineNodes = OnlineNodes,
        RegisteredNodes = RegisteredNodes,
        CpuMatchedNodes = CpuMatchedNodes,
        GpuMatchedNodes = GpuMatchedNodes,
        MeasuredGflopsOnline = MeasuredGflopsOnline,
        MeasuredGflopsRegistered = MeasuredGflopsRegistered,
        ReferenceFetchedAtUtc = ReferenceFetchedAtUtc,
        CpuReferenceCount = CpuReferenceCount,
        GpuReferenceCount = GpuReferenceCount,
        GpusOnline = GpusOnline,
        GpusRegistered = GpusRegistered
    };
}
