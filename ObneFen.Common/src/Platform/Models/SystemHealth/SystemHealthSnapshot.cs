namespace ObneFen.Common.Platform.Models.SystemHealth;

/// <summary>
/// One sample of the machine's load.
/// </summary>
public sealed class SystemHealthSnapshot
{
    /// <summary>When the sample was taken.</summary>
    public DateTime TimestampUtc { get; init; }

    /// <summary>Share of CPU time spent busy since the previous sample, 0-100.</summary>
    public double CpuLoadPercent { get; init; }

    /// <summary>Memory available to new work, in megabytes.</summary>
    public long AvailableRamMb { get; init; }

    /// <summary>Total physical memory, in megabytes.</summary>
    public long TotalRamMb { get; init; }

    /// <summary>GPU load, 0-100, or null when it cannot be read.</summary>
    public double? GpuLoadPercent { get; init; }

    /// <summary>Whether a person is using the machine right now.</summary>
    public bool IsUserActive { get; init; }
}
