/*
 * Holds one page of processing jobs together with a separate TotalCount, and supports value
 * comparison and deep copying through ModelBase.
 */
using ObneFen.Common.Abstract;
using ObneFen.Common.Collections;
using ObneFen.Common.Values;
using MemoryPack;

namespace ObneFen.Cloud.Data.Processing;

/// <summary>
/// Paginated processing job response.
/// </summary>
[MemoryPackable]
public partial class ProcessingJobsPage : ModelBase
{
    [MemoryPackOrder( 0 )]
    public ProcessingJob[] Items { get; set; } = [];

    [MemoryPackOrder( 1 )]
    public int TotalCount { get; set; }

    public override bool Is( ModelBase? modelBase, double tolerance = TOLERANCE )
    {
        if( modelBase is not ProcessingJobsPage to )
            return false;

        // The cheap TotalCount check runs first, so pages with different counts fail before any
        // item is compared.
        return TotalCount.Is( to.TotalCount )
            && Items.Is( to.Items );
    }

    public override ModelBase Clone()
    {
        // Each job is cloned on its own, so the copy gets a new array of new job objects rather
        // than sharing this page's jobs.
        return new ProcessingJobsPage
        {
            Items      = Items.Select( j => (ProcessingJob)j.Clone() ).ToArray(),
            TotalCount = TotalCount
        };
    }
}
