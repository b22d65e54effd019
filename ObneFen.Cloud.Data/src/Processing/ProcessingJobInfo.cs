/*
 * Describes one submitted processing job as a MemoryPack-serializable model: who submitted it, for
 * which script, project and client group, its status, its timestamps, two progress values and a
 * resource-wait attempt counter. Is compares two such models field by field and uses the tolerance
 * only for the two progress doubles. Clone builds a separate copy with its own controller list.
 * Both methods treat a null RequiredControllers as an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Processing
{
    [MemoryPackable]
    public partial class ProcessingJobInfo : ModelBase
    {
        [MemoryPackOrder(0)]
        public Guid Id { get; set; }

        [MemoryPackOrder(1)]
        public string ScriptName { get; set; }

        [MemoryPackOrder(2)]
        public string SubmittedByUserId { get; set; }

        [MemoryPackOrder(3)]
        public Guid? ProjectId { get; set; }

        [MemoryPackOrder(4)]
        public Guid? SelectedClientGroupId { get; set; }

        [MemoryPackOrder(5)]
        public DateTime SubmittedAtUtc { get; set; }

        [MemoryPackOrder(6)]
        public ProcessingJobStatus Status { get; set; }

        [MemoryPackOrder(7)]
        public DateTime? ScheduledForUtc { get; set; }

        [MemoryPackOrder(8)]
        public DateTime? EnqueuedAtUtc { get; set; }

        [MemoryPackOrder(9)]
        public DateTime? CompletedAtUtc { get; set; }

        [MemoryPackOrder(10)]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Starts as an empty list but can still be set to null. Is and Clone both turn null into
        /// empty, so a null list and an empty list compare equal.
        /// </summary>
        [MemoryPackOrder(11)]
        public List<string> RequiredControllers { get; set; } = [];

        [MemoryPackOrder(12)]
        public double OverallProgress { get; set; }

        /// <summary>
        /// Carries order 16 even though it sits between orders 12 and 13. MemoryPack places members
        /// by their order number, not by where they appear here, so this number sets the member's
        /// place in the binary form. Changing it would keep already-serialized data from reading
        /// back correctly.
        /// </summary>
        [MemoryPackOrder(16)]
        public double DistributedProgress { get; set; }

        [MemoryPackOrder(13)]
        public DateTime? StartedAtUtc { get; set; }

        [MemoryPackOrder(14)]
        public int ResourceWaitAttemptCount { get; set; }

        [MemoryPackOrder(15)]
        public DateTime? LastEligibilityCheckUtc { get; set; }

        #region Overrides

        /// <summary>
        /// Returns false for null and for any other model type. Only OverallProgress and
        /// DistributedProgress receive the tolerance; every other field uses the Is overload
        /// without it.
        /// </summary>
        public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
        {
            if (modelBase is not ProcessingJobInfo other)
                return false;

            // Null lists become empty lists so SequenceEqual never receives null. The comparison
            // depends on order, so ["a","b"] and ["b","a"] count as different.
            var requiredControllers = RequiredControllers ?? [];
            var otherRequiredControllers = other.RequiredControllers ?? [];

            return Id.Is(other.Id) &&
                   ScriptName.Is(other.ScriptName) &&
                   SubmittedByUserId.Is(other.SubmittedByUserId) &&
                   ProjectId.Is(other.ProjectId) &&
                   SelectedClientGroupId.Is(other.SelectedClientGroupId) &&
                   SubmittedAtUtc.Is(other.SubmittedAtUtc) &&
                   Status.Is(other.Status) &&
                   ScheduledForUtc.Is(other.ScheduledForUtc) &&
                   EnqueuedAtUtc.Is(other.EnqueuedAtUtc) &&
                   CompletedAtUtc.Is(other.CompletedAtUtc) &&
                   ErrorMessage.Is(other.ErrorMessage) &&
                   requiredControllers.SequenceEqual(otherRequiredControllers) &&
                   OverallProgress.Is(other.OverallProgress, tolerance) &&
                   DistributedProgress.Is(other.DistributedProgress, tolerance) &&
                   StartedAtUtc.Is(other.StartedAtUtc) &&
                   ResourceWaitAttemptCount.Is(other.ResourceWaitAttemptCount) &&
                   LastEligibilityCheckUtc.Is(other.LastEligibilityCheckUtc);
        }

        /// <summary>
        /// Value-type and string fields are assigned directly. The controller list is copied with
        /// ToList, so edits to the clone's list leave this instance unchanged, and a null list
        /// comes out as an empty one.
        /// </summary>
        public override ModelBase Clone() =>
            new ProcessingJobInfo
            {
                Id = Id,
                ScriptName = ScriptName,
                SubmittedByUserId = SubmittedByUserId,
                ProjectId = ProjectId,
                SelectedClientGroupId = SelectedClientGroupId,
                SubmittedAtUtc = SubmittedAtUtc,
                Status = Status,
                ScheduledForUtc = ScheduledForUtc,
                EnqueuedAtUtc = EnqueuedAtUtc,
                CompletedAtUtc = CompletedAtUtc,
                ErrorMessage = ErrorMessage,
                RequiredControllers = RequiredControllers?.ToList() ?? [],
                OverallProgress = OverallProgress,
                DistributedProgress = DistributedProgress,
                StartedAtUtc = StartedAtUtc,
                ResourceWaitAttemptCount = ResourceWaitAttemptCount,
                LastEligibilityCheckUtc = LastEligibilityCheckUtc
            };

        #endregion
    }
}
