/*
 * Holds a flag and two arrays of group and project entries, which MemoryPack serialises in the
 * field order set by each MemoryPackOrder. Each of the three classes overrides the ModelBase
 * members Is, for value comparison, and Clone, for copying. The outer class compares and copies
 * its arrays by calling the same members on each entry. So entries are matched by position, and
 * their order matters. Entry types copy their scalar and string fields directly, which is enough
 * because strings are immutable.
 */
using System;
using System.Linq;
using MemoryPack;
using ObneFen.Cloud.Data.Projects;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Access;

/// <summary>
/// Execution scope attached to a given user: whether jobs may run on all
/// clients, and which groups and projects are available.
/// </summary>
[MemoryPackable]
public partial class ExecutionScopeOptions : ModelBase
{
    /// <summary>
    /// The MemoryPackOrder numbers fix each member's place in the binary layout, so renumbering or
    /// reusing them breaks reading of data written before the change.
    /// </summary>
    [MemoryPackOrder(0)] public bool                       CanRunOnAllClients { get; set; }
    /// <summary>
    /// Starts as an empty array rather than null, so Is and Clone can read Length and enumerate it
    /// directly.
    /// </summary>
    [MemoryPackOrder(1)] public ExecutionGroupOption[]     Groups             { get; set; } = System.Array.Empty<ExecutionGroupOption>();
    [MemoryPackOrder(2)] public ExecutionProjectOption[]   Projects           { get; set; } = System.Array.Empty<ExecutionProjectOption>();

    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        if (modelBase is not ExecutionScopeOptions other)
            return false;

        // Lengths are checked first because Zip stops at the shorter array: with groups A and B
        // against A alone, Zip yields only one pair and would report a match.
        if (Groups.Length != other.Groups.Length)
            return false;

        if (Projects.Length != other.Projects.Length)
            return false;

        // Entries are compared pairwise by index, so the same groups in a different order compare
        // unequal.
        return ValueUtils.Is(CanRunOnAllClients, other.CanRunOnAllClients)
               && Groups.Zip(other.Groups, (me, otherGroup) => me.Is(otherGroup, tolerance)).All(me => me)
               && Projects.Zip(other.Projects, (me, otherProject) => me.Is(otherProject, tolerance)).All(me => me);
    }

    /// <summary>
    /// Builds new arrays from cloned entries, so changes to the copy's entries do not reach this
    /// instance.
    /// </summary>
    public override ModelBase Clone() =>
        new ExecutionScopeOptions
        {
            CanRunOnAllClients = CanRunOnAllClients,
            Groups             = Groups.Select(me => (ExecutionGroupOption)me.Clone()).ToArray(),
            Projects           = Projects.Select(me => (ExecutionProjectOption)me.Clone()).ToArray()
        };
}

/// <summary>
/// Group entry carried by <see cref="ExecutionScopeOptions"/>.
/// </summary>
[MemoryPackable]
public partial class ExecutionGroupOption : ModelBase
{
    [MemoryPackOrder(0)] public Guid? GroupId { get; set; }
    [MemoryPackOrder(1)] public string? Name { get; set; }
    [MemoryPackOrder(2)] public string? Description { get; set; }

    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        if (modelBase is not ExecutionGroupOption other)
            return false;

        // The tolerance argument is not passed on; each field goes through ValueUtils.Is without
        // it.
        return ValueUtils.Is(GroupId, other.GroupId)
               && ValueUtils.Is(Name, other.Name)
               && ValueUtils.Is(Description, other.Description);
    }

    public override ModelBase Clone() =>
        new ExecutionGroupOption { GroupId = GroupId, Name = Name, Description = Description };
}

/// <summary>
/// Project entry carried by <see cref="ExecutionScopeOptions"/>.
/// </summary>
[MemoryPackable]
public partial class ExecutionProjectOption : ModelBase
{
    [MemoryPackOrder(0)] public Guid ProjectId { get; set; }
    [MemoryPackOrder(1)] public string? Name { get; set; }
    [MemoryPackOrder(2)] public string? Description { get; set; }
    [MemoryPackOrder(3)] public ProjectExecutionMode ExecutionMode { get; set; }
    [MemoryPackOrder(4)] public Guid? AssignedGroupId { get; set; }
    [MemoryPackOrder(5)] public string? AssignedGroupName { get; set; }

    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        if (modelBase is not ExecutionProjectOption other)
            return false;

        return ValueUtils.Is(ProjectId, other.ProjectId)
               && ValueUtils.Is(Name, other.Name)
               && ValueUtils.Is(Description, other.Description)
               && ValueUtils.Is(ExecutionMode, other.ExecutionMode)
               && ValueUtils.Is(AssignedGroupId, other.AssignedGroupId)
               && ValueUtils.Is(AssignedGroupName, other.AssignedGroupName);
    }

    public override ModelBase Clone() =>
        new ExecutionProjectOption
        {
            ProjectId         = ProjectId,
            Name              = Name,
            Description       = Description,
            ExecutionMode     = ExecutionMode,
            AssignedGroupId   = AssignedGroupId,
            AssignedGroupName = AssignedGroupName
        };
}
