/*
 * Holds one page of job models and a total count that is stored separately from the page's length,
 * and gives the pair model equality and copying.
 */
using System.Linq;
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Collections;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Processing
{
    [MemoryPackable]
    public partial class ProcessingJobInfoPage : ModelBase
    {
        [MemoryPackOrder(0)]
        public ProcessingJobInfo[] Items { get; set; } = [];

        [MemoryPackOrder(1)]
        public int TotalCount { get; set; }

        #region Overrides

        /// <summary>
        /// Null or another model type yields false. The tolerance argument is not passed on to the
        /// item comparison.
        /// </summary>
        public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
        {
            if (modelBase is not ProcessingJobInfoPage other)
                return false;

            return TotalCount.Is(other.TotalCount) &&
                   Items.Is(other.Items);
        }

        /// <summary>
        /// Each job is cloned through ProcessingJobInfo.Clone, so the new array holds separate
        /// copies instead of shared references.
        /// </summary>
        public override ModelBase Clone() =>
            new ProcessingJobInfoPage
            {
                Items = Items.Select(job => (ProcessingJobInfo) job.Clone()).ToArray(),
                TotalCount = TotalCount
            };

        #endregion
    }
}
