using System;
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Access;

/// <summary>
/// Per-project rollup carried on <see cref="ComputeUsagePage.ProjectSummaries"/>.
/// One row per project referenced by entries in the visible scope. Provided
/// values reflect work performed on the caller's behalf by providers; consumed
/// values reflect work the caller caused others to perform.
/// </summary>
[MemoryPackable]
public partial class ComputeUsageProjectSummaryItem : ModelBase
{
    /// <summary>Project identifier. Null when the entry had no project ref.</summary>
    [MemoryPackOrder(0)]
    public Guid? ProjectId { get; set; }

    /// <summary>Resolved project name. Empty when an id is present but the project is not found.</summary>
    [MemoryPackOrder(1)]
    public string ProjectName { get; set; }

    /// <summary>Number of entries (stays and tasks) attributed to this project within the visible scope.</summary>
    [MemoryPackOrder(2)]
    public int EntryCount { get; set; }

    /// <summary>Sum of provided duration in milliseconds for this project.</summary>
    [MemoryPackOrder(3)]
    public long ProvidedDurationMs { get; set; }

    /// <summary>Sum of consumed duration in milliseconds for this project.</summary>
    [MemoryPackOrder(4)]
    public long ConsumedDurationMs { get; set; }

    /// <summary>Task entries with PerformerIndicator = Provided for this project.</summary>
    [MemoryPackOrder(5)]
    public int ProvidedTaskCount { get; set; }

    /// <summary>Task entries with PerformerIndicator = Consumed for this project.</summary>
    [MemoryPackOrder(6)]
    public int ConsumedTaskCount { get; set; }

    /// <summary>
    /// Field-by-field equality. Every field is an id, text or an integer, so tolerance is accepted
    /// only to match the base signature and is not used here.
    /// </summary>
    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
        {
                // Any other model type is never equal, including the page that carries this row.
                if (modelBase is not ComputeUsageProjectSummaryItem other)
                        return false;

                // ProjectName takes part in equality, so two rows with the same id compare unequal
                // if one resolved a name and the other left it empty because the project was not
                // found.
                return ProjectId.Is(other.ProjectId) &&
                           ProjectName.Is(other.ProjectName) &&
                           EntryCount.Is(other.EntryCount) &&
                           ProvidedDurationMs.Is(other.ProvidedDurationMs) &&
                           ConsumedDurationMs.Is(other.ConsumedDurationMs) &&
                           ProvidedTaskCount.Is(other.ProvidedTaskCount) &&
                           ConsumedTaskCount.Is(other.ConsumedTaskCount);
        }

        public override ModelBase Clone()
        {
                // A field-by-field copy is enough: Guid? is a value type and the string is
                // immutable, so the clone shares nothing mutable with this row.
                return new ComputeUsageProjectSummaryItem
                {
                        ProjectId = ProjectId,
                        ProjectName = ProjectName,
                        EntryCount = EntryCount,
                        ProvidedDurationMs = ProvidedDurationMs,
                        ConsumedDurationMs = ConsumedDurationMs,
                        ProvidedTaskCount = ProvidedTaskCount,
                        ConsumedTaskCount = ConsumedTaskCount
                };
        }
}
