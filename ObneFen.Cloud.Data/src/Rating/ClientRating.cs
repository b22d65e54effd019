namespace ObneFen.Cloud.Data.Rating;

/// <summary>
/// A client's hardware rating as resolved against a reference snapshot — including the
/// resource fields capability-based sizing consumes, so one resolver owns both.
/// </summary>
public sealed class ClientRating
{
    #region Properties

    /// <summary>CPU reference score, or <c>null</c> when the CPU cannot be rated.</summary>
    public double? CpuScore { get; init; }

    /// <summary>How strongly the CPU model matched its benchmark row.</summary>
    public MatchConfidence CpuConfidence { get; init; }

    /// <summary>Total GPU reference score, or <c>null</c> when no GPU could be rated.</summary>
    public double? GpuScore { get; init; }

    /// <summary>
    /// Weakest match strength among the resolved GPUs — a total is only as good as its
    /// least certain component.
    /// </summary>
    public MatchConfidence GpuConfidence { get; init; }

    /// <summary>Total physical RAM in mebibytes as reported by the client; 0 when unavailable.</summary>
    public long RamMb { get; init; }

    /// <summary>Logical core count as reported by the client; 0 when unavailable.</summary>
    public int Cores { get; init; }

    /// <summary>GPU device records the client reported, including ones that could not be rated.</summary>
    public int GpuCount { get; init; }

    /// <summary>GPU device records that resolved to a benchmark row.</summary>
    public int MatchedGpuCount { get; init; }

    /// <summary>
    /// Measured CPU FP32 GFLOPs from the client payload, or <c>null</c> when the device has not
    /// run the benchmark. Not a reference-list number — the list's scores are CPUmark, which is
    /// NOT comparable to a FLOPs throughput figure.
    /// </summary>
    public double? MeasuredGflops { get; init; }

    #endregion
}
