/*
 * Describes a submitted script job: its owner, project, scheduling timestamps, status, progress
 * and eligibility-retry bookkeeping, with field-by-field equality and copying. Most properties are
 * serialized by MemoryPack under explicit order numbers that do not follow declaration order, so
 * each property's place in the data is set by its number, not its position. The two snapshot
 * properties are left out of serialization but still take part in Is and Clone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Processing;

[MemoryPackable]
public partial class ProcessingJob : ModelBase
{
    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        // Null or a different model type compares unequal.
        if (modelBase is not ProcessingJob other) return false;

        // A null controller list is treated as empty, so a null list and an empty list compare
        // equal.
        var thisControllers = RequiredControllers ?? [];
        var otherControllers = other.RequiredControllers ?? [];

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
               thisControllers.SequenceEqual(otherControllers) &&
               OverallProgress.Is(other.OverallProgress, tolerance) &&
               DistributedProgress.Is(other.DistributedProgress, tolerance) &&
               ResourceWaitAttemptCount.Is(other.ResourceWaitAttemptCount) &&
               LastEligibilityCheckUtc.Is(other.LastEligibilityCheckUtc) &&
               (StoredParameters is null ? other.StoredParameters is null : other.StoredParameters is not null && StoredParameters.Is(other.StoredParameters)) &&
               (StoredResult is null ? other.StoredResult is null : other.StoredResult is not null && StoredResult.Is(other.StoredResult)) &&
               StartedAtUtc.Is(other.StartedAtUtc);
    }

    public override ModelBase Clone()
    {
        return new ProcessingJob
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
            ResourceWaitAttemptCount = ResourceWaitAttemptCount,
            LastEligibilityCheckUtc = LastEligibilityCheckUtc,
            StoredParameters = StoredParameters is not null ? (JobParametersSnapshot)StoredParameters.Clone() : null,
            StoredResult = StoredResult is not null ? (JobResultSnapshot)StoredResult.Clone() : null,
            StartedAtUtc = StartedAtUtc
        };
    }

    [MemoryPackOrder(0)] public Guid                     Id                      { get; set; }
    [MemoryPackOrder(1)] public string                   ScriptName              { get; set; }
    [MemoryPackOrder(2)] public string                   SubmittedByUserId       { get; set; }
    /// <summary>
    /// ProjectId and SelectedClientGroupId use orders 17 and 16, after members declared below them;
    /// renumbering any order changes the serialized layout.
    /// </summary>
    [MemoryPackOrder(17)] public Guid?                   ProjectId               { get; set; }
    [MemoryPackOrder(16)] public Guid?                   SelectedClientGroupId   { get; set; }
    [MemoryPackOrder(3)] public DateTime                 SubmittedAtUtc          { get; set; }
    [MemoryPackOrder(4)] public ProcessingJobStatus      Status                  { get; set; }
    [MemoryPackOrder(12)] public DateTime?               ScheduledForUtc         { get; set; }
    [MemoryPackOrder(13)] public DateTime?               EnqueuedAtUtc           { get; set; }
    [MemoryPackOrder(5)] public DateTime?                CompletedAtUtc          { get; set; }
    [MemoryPackOrder(6)] public string?                  ErrorMessage            { get; set; }
    /// <summary>
    /// Starts as an empty list, but the setter accepts null, which Is and Clone both treat as
    /// empty.
    /// </summary>
    [MemoryPackOrder(7)] public List<string>             RequiredControllers     { get; set; } = [];
    [MemoryPackOrder(8)] public double                   OverallProgress         { get; set; } = 0.0;
    [MemoryPackOrder(18)] public double                  DistributedProgress     { get; set; } = 0.0;

    /// <summary>
    /// Kept only in memory, so a job rebuilt from serialized data carries neither snapshot.
    /// </summary>
    [MemoryPackIgnore] public JobParametersSnapshot?     StoredParameters        { get; set; }
    [MemoryPackIgnore] public JobResultSnapshot?         StoredResult            { get; set; }
    [MemoryPackOrder(11)] public DateTime?               StartedAtUtc            { get; set; }

    /// <summary>
    /// Compared exactly by Is and copied by value in Clone, like the other counters and timestamps.
    /// </summary>
    [MemoryPackOrder(14)] public int                     ResourceWaitAttemptCount     { get; set; }

    [MemoryPackOrder(15)] public DateTime?               LastEligibilityCheckUtc      { get; set; }
}
