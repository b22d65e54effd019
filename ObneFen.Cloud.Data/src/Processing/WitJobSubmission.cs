/*
 * Carries a job request as a script name, an optional parameter snapshot, optional group and
 * project identifiers and an optional UTC schedule time, serialised by MemoryPack in the declared
 * member order. MemoryPack uses the parameterless constructor and sets the properties afterwards.
 * The other constructor lets callers supply everything at once, and Clone reuses it. Is compares
 * the scalar fields through ValueUtils.Is and hands tolerance only to the parameter snapshot.
 */
using System;
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Processing;

/// <summary>
/// Cloud-side description of a job about to be submitted.
/// It uses serialisation-friendly primitives: the script is identified by name and the
/// parameters travel as a wire <see cref="JobParametersSnapshot"/>.
/// </summary>
[MemoryPackable]
public partial class WitJobSubmission : ModelBase
{
    [MemoryPackOrder(0)] public string?             ScriptName      { get; set; }
    [MemoryPackOrder(1)] public JobParametersSnapshot? Parameters   { get; set; }
    [MemoryPackOrder(2)] public Guid?               ClientGroupId   { get; set; }
    [MemoryPackOrder(3)] public Guid?               ProjectId       { get; set; }
    [MemoryPackOrder(4)] public DateTime?           ScheduledForUtc { get; set; }

    [MemoryPackConstructor]
    public WitJobSubmission() {}

    public WitJobSubmission(
        string                   scriptName,
        JobParametersSnapshot?   parameters       = null,
        Guid?                    clientGroupId    = null,
        Guid?                    projectId        = null,
        DateTime?                scheduledForUtc  = null)
    {
        ScriptName       = scriptName;
        Parameters       = parameters;
        ClientGroupId    = clientGroupId;
        ProjectId        = projectId;
        ScheduledForUtc  = scheduledForUtc;
    }

    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        if (modelBase is not WitJobSubmission other)
            return false;

        // Rejects a pair where only one side has parameters, so the later call can dereference
        // other.Parameters without a null check.
        if ((Parameters is null) != (other.Parameters is null))
            return false;

        return ValueUtils.Is(ScriptName, other.ScriptName)
               && ValueUtils.Is(ClientGroupId, other.ClientGroupId)
               && ValueUtils.Is(ProjectId, other.ProjectId)
               && ValueUtils.Is(ScheduledForUtc, other.ScheduledForUtc)
               && (Parameters is null || Parameters.Is(other.Parameters!, tolerance));
    }

    /// <summary>
    /// The snapshot is cloned rather than shared; ScriptName passes through unchanged, null
    /// included, since the constructor only assigns it.
    /// </summary>
    public override ModelBase Clone() =>
        new WitJobSubmission(ScriptName!,
                             (JobParametersSnapshot?)Parameters?.Clone(),
                             ClientGroupId,
                             ProjectId,
                             ScheduledForUtc);
}
