using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Client;

/// <summary>
/// Health of a client machine at one instant, sent whole on every health report.
/// </summary>
[MemoryPackable]
public partial class ClientHealthSnapshot : ModelBase
{
    /// <summary>Client the snapshot belongs to.</summary>
    [MemoryPackOrder(0)] public Guid ClientId { get; set; }

    /// <summary>When the snapshot was taken (UTC).</summary>
    [MemoryPackOrder(1)] public DateTime TimestampUtc { get; set; }

    /// <summary>Overall CPU load in percent.</summary>
    [MemoryPackOrder(2)] public double CpuLoadPercent { get; set; }

    /// <summary>Available memory in MB.</summary>
    [MemoryPackOrder(3)] public long AvailableRamMb { get; set; }

    /// <summary>GPU load in percent; null when unknown.</summary>
    [MemoryPackOrder(4)] public double? GpuLoadPercent { get; set; }

    /// <summary>Whether a user is active at the machine.</summary>
    [MemoryPackOrder(5)] public bool IsUserActive { get; set; }

    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        if (modelBase is not ClientHealthSnapshot other) return false;

        return ClientId.Is(other.ClientId) &&
               TimestampUtc.Is(other.TimestampUtc) &&
               CpuLoadPercent.Is(other.CpuLoadPercent, tolerance) &&
               AvailableRamMb.Is(other.AvailableRamMb) &&
               GpuLoadPercent.Is(other.GpuLoadPercent, tolerance) &&
               IsUserActive.Is(other.IsUserActive);
    }

    public override ModelBase Clone() => new ClientHealthSnapshot
    {
        ClientId = ClientId,
        TimestampUtc = TimestampUtc,
        CpuLoadPercent = CpuLoadPercent,
        AvailableRamMb = AvailableRamMb,
        GpuLoadPercent = GpuLoadPercent,
        IsUserActive = IsUserActive,
    };
}
