/*
 * Carries the outcome of one repair pass as a MemoryPack-serializable record: a scanned count, the
 * names of repaired and suspended controllers, a capture time, a derived change flag and a copy
 * method.
 */
using MemoryPack;

namespace ObneFen.Cloud.Data.Startup
{
    /// <summary>
    /// Summary of the last startup self-heal pass — the controllers
    /// that were auto-repaired and the ones that had to be suspended.
    /// </summary>
    [MemoryPackable]
    public sealed partial class StartupControllerRepairSummary
    {
        #region Properties
        [MemoryPackOrder(0)]
        public int ControllersScanned { get; set; }

        [MemoryPackOrder(1)]
        public List<string> RepairedControllers { get; set; } = new();

        [MemoryPackOrder(2)]
        public List<string> SuspendedControllers { get; set; } = new();

        [MemoryPackOrder(3)]
        public DateTime CapturedAtUtc { get; set; }

        /// <summary>
        /// Computed from the two lists and excluded from serialization; true when either list has
        /// an entry, so zero repaired and one suspended gives true.
        /// </summary>
        [MemoryPackIgnore]
        public bool HasChanges => RepairedControllers.Count > 0
            || SuspendedControllers.Count > 0;
        #endregion

        #region Methods
        /// <summary>
        /// ToList gives the copy its own lists, so adding or removing names on the copy leaves the
        /// original unchanged.
        /// </summary>
        public StartupControllerRepairSummary Clone()
        {
            return new StartupControllerRepairSummary
            {
                ControllersScanned = ControllersScanned,
                CapturedAtUtc = CapturedAtUtc,
                RepairedControllers = RepairedControllers.ToList(),
                SuspendedControllers = SuspendedControllers.ToList()
            };
        }
        #endregion
    }
}
