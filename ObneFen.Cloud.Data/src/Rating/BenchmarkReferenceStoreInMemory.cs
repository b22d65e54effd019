using System;
using System.Collections.Generic;

namespace ObneFen.Cloud.Data.Rating;

/// <summary>
/// An in-memory benchmark reference snapshot, indexed by normalized name per device kind.
/// </summary>
public sealed class BenchmarkReferenceStoreInMemory :
    IBenchmarkReferenceStore
{
    #region Members

    private readonly IReadOnlyDictionary<string, BenchmarkReference> m_cpuByName;
    private readonly IReadOnlyDictionary<string, BenchmarkReference> m_gpuByName;

    private readonly IReadOnlyList<BenchmarkReference> m_cpus;
    private readonly IReadOnlyList<BenchmarkReference> m_gpus;

    #endregion

    #region Constructors

    /// <summary>
    /// Creates a store over a snapshot's references.
    /// </summary>
    /// <param name="references">
    /// Every row of the snapshot; rows with an empty normalized name are skipped, and a duplicate
    /// normalized name within one kind keeps its first occurrence.
    /// </param>
    /// <param name="fetchedAtUtc">When the snapshot was fetched, or <c>null</c> when there is none.</param>
    public BenchmarkReferenceStoreInMemory(
        IEnumerable<BenchmarkReference> references,
        DateTime?                       fetchedAtUtc = null )
    {
        var cpus      = new List<BenchmarkReference>();
        var gpus      = new List<BenchmarkReference>();
        var cpuByName = new Dictionary<string, BenchmarkReference>();
        var gpuByName = new Dictionary<string, BenchmarkReference>();

        foreach (BenchmarkReference reference in references)
        {
            // An empty key can never come out of the matcher, which returns early on an empty
            // normalised name, so such rows could never be found anyway.
            if (string.IsNullOrEmpty(reference.NormalizedName))
            {
                continue;
            }

            // Every kind other than Cpu is filed under the GPU indexes.
            if (reference.Kind == BenchmarkDeviceKind.Cpu)
            {
                // TryAdd keeps the first row for a duplicate name, and the list is only appended
                // when the key is new, so Entries and Find always agree.
                if (cpuByName.TryAdd(reference.NormalizedName, reference))
                {
                    cpus.Add(reference);
                }
            }
            else if (gpuByName.TryAdd(reference.NormalizedName, reference))
            {
                gpus.Add(reference);
            }
        }

        // Everything is built locally and assigned once, so the store never changes after
        // construction.
        m_cpus        = cpus;
        m_gpus        = gpus;
        m_cpuByName   = cpuByName;
        m_gpuByName   = gpuByName;
        FetchedAtUtc  = fetchedAtUtc;
    }

    #endregion

    #region IBenchmarkReferenceStore

    /// <inheritdoc />
    public BenchmarkReference? Find( BenchmarkDeviceKind kind, string normalizedName )
    {
        // Any kind other than Cpu looks in the GPU index, matching how the constructor filed it.
        IReadOnlyDictionary<string, BenchmarkReference> byName = kind == BenchmarkDeviceKind.Cpu
            ? m_cpuByName
            : m_gpuByName;

        // The lookup key must already be normalised; raw names will not match.
        return byName.TryGetValue(normalizedName, out BenchmarkReference? match) ? match : null;
    }

    /// <inheritdoc />
    public IReadOnlyList<BenchmarkReference> Entries( BenchmarkDeviceKind kind ) =>
        kind == BenchmarkDeviceKind.Cpu ? m_cpus : m_gpus;

    /// <inheritdoc />
    public DateTime? FetchedAtUtc { get; }

    #endregion
}
