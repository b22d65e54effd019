namespace ObneFen.Cloud.Data.Rating;

/// <summary>
/// Read-only access to a hardware benchmark reference catalog.
/// </summary>
public interface IBenchmarkReferenceStore
{
    /// <summary>Look up a device by exact normalized name. Returns <c>null</c> if not catalogued.</summary>
    BenchmarkReference? Find(BenchmarkDeviceKind kind, string normalizedName);

    /// <summary>All entries for a given kind, in catalog order.</summary>
    IReadOnlyList<BenchmarkReference> Entries(BenchmarkDeviceKind kind);

    /// <summary>Timestamp the catalog was generated (informational).</summary>
    DateTime? FetchedAtUtc { get; }
}

/// <summary>
/// Chooses which device family Find and Entries work on. Cpu is 0 and Gpu is 1, by declaration
/// order.
/// </summary>
public enum BenchmarkDeviceKind
{
    Cpu,
    Gpu
}
