using System;
using System.Linq;
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;
using ObneFen.Common.Collections;

namespace ObneFen.Cloud.Data.Access;

/// <summary>
/// Public, scope-aware diagnostics for one WitScript capacity requirement set.
/// Controller descriptions and runtime secrets are intentionally excluded.
/// </summary>
[MemoryPackable]
public partial class ScriptExecutionCapacityDiagnostics : ModelBase
{
    /// <summary>Stored WitScript name being diagnosed.</summary>
    [MemoryPackOrder(0)]
    public string ScriptName { get; set; } = string.Empty;

    /// <summary>
    /// Client group selected by the current web/service client scope.
    /// </summary>
    [MemoryPackOrder(1)]
    public Guid? SelectedClientGroupId { get; set; }

    /// <summary>Unique controller names required by the WitScript.</summary>
    [MemoryPackOrder(2)]
    public string[] RequiredControllers { get; set; } = Array.Empty<string>();

    /// <summary>Total non-stale online Clients before row-level scope filtering.</summary>
    [MemoryPackOrder(3)]
    public int TotalOnlineClients { get; set; }

    /// <summary>Non-stale Clients visible to the current user/service scope.</summary>
    [MemoryPackOrder(4)]
    public int ScopedOnlineClients { get; set; }

    /// <summary>Scoped Clients that expose every required controller.</summary>
    [MemoryPackOrder(5)]
    public int ClientsWithRequiredControllers { get; set; }

    /// <summary>Scoped Clients that satisfy both controllers and schedule mode.</summary>
    [MemoryPackOrder(6)]
    public int ClientsAllowedBySchedule { get; set; }

    /// <summary>Client count after controller, schedule and resource-count filters. RAM is intentionally not counted yet.</summary>
    [MemoryPackOrder(7)]
    public int CompatibleClients { get; set; }

    /// <summary>Available RAM in MB for each post-filter allowed Client.</summary>
    [MemoryPackOrder(9)]
    public long[] CompatibleClientsRamMb { get; set; } = Array.Empty<long>();

    /// <summary>Controller catalog restricted to required controllers and current scope.</summary>
    [MemoryPackOrder(8)]
    public ScriptExecutionCapacityControllerSummary[] AvailableControllers { get; set; } =
        Array.Empty<ScriptExecutionCapacityControllerSummary>();

    #region ModelBase

    /// <inheritdoc />
    public override bool Is(ModelBase modelBase, double tolerance = ValueUtils.Epsilon)
    {
        // Instances of any other ModelBase type never compare equal, including subclasses that
        // fail the pattern match.
        if (modelBase is not ScriptExecutionCapacityDiagnostics other)
            return false;

        // The length checks must run before the Zip calls below, because Zip stops at the shorter
        // array and would otherwise report a longer array equal to its prefix.
        if (RequiredControllers.Length != other.RequiredControllers.Length)
            return false;

        if (AvailableControllers.Length != other.AvailableControllers.Length)
            return false;

        // The comparison is order-sensitive: the same controllers in a different order are
        // unequal. The tolerance is passed only to the nested summaries; the counts are compared
        // with ValueUtils defaults.
        return ValueUtils.Is(ScriptName, other.ScriptName) &&
               ValueUtils.Is(SelectedClientGroupId, other.SelectedClientGroupId) &&
               ValueUtils.Is(TotalOnlineClients, other.TotalOnlineClients) &&
               ValueUtils.Is(ScopedOnlineClients, other.ScopedOnlineClients) &&
               ValueUtils.Is(ClientsWithRequiredControllers, other.ClientsWithRequiredControllers) &&
               ValueUtils.Is(ClientsAllowedBySchedule, other.ClientsAllowedBySchedule) &&
               ValueUtils.Is(CompatibleClients, other.CompatibleClients) &&
               CollectionUtils.Is(CompatibleClientsRamMb, other.CompatibleClientsRamMb) &&
               RequiredControllers.Zip(other.RequiredControllers, (me, otherController) => ValueUtils.Is(me, otherController)).All(me => me) &&
               AvailableControllers.Zip(other.AvailableControllers, (me, otherController) => me.Is(otherController, tolerance)).All(me => me);
    }

    /// <inheritdoc />
    public override ModelBase Clone()
    {
        // Arrays are copied and summaries cloned so edits to the copy never reach this instance.
        // Strings and the nullable Guid are immutable, so sharing them is enough.
        return new ScriptExecutionCapacityDiagnostics
        {
            ScriptName = ScriptName,
            SelectedClientGroupId = SelectedClientGroupId,
            RequiredControllers = RequiredControllers.ToArray(),
            TotalOnlineClients = TotalOnlineClients,
            ScopedOnlineClients = ScopedOnlineClients,
            ClientsWithRequiredControllers = ClientsWithRequiredControllers,
            ClientsAllowedBySchedule = ClientsAllowedBySchedule,
            CompatibleClients = CompatibleClients,
            CompatibleClientsRamMb = CompatibleClientsRamMb.ToArray(),
            AvailableControllers = AvailableControllers.Select(me => (ScriptExecutionCapacityControllerSummary)me.Clone()).ToArray()
        };
    }

    #endregion ModelBase
}

/// <summary>Controller summary without runtime description.</summary>
[MemoryPackable]
public partial class ScriptExecutionCapacityControllerSummary : ModelBase
{
    /// <summary>Controller name.</summary>
    [MemoryPackOrder(0)]
    public string Name { get; set; } = string.Empty;

    /// <summary>Number of scoped online Clients that currently expose the Controller.</summary>
    [MemoryPackOrder(1)]
    public int ClientCount { get; set; }

    #region ModelBase

    /// <inheritdoc />
    public override bool Is(ModelBase modelBase, double tolerance = ValueUtils.Epsilon)
    {
        // Only Name and ClientCount take part in equality, so an added property also has to be
        // added here and in Clone.
        if (modelBase is not ScriptExecutionCapacityControllerSummary other)
            return false;

        return ValueUtils.Is(Name, other.Name) &&
               ValueUtils.Is(ClientCount, other.ClientCount);
    }

    /// <inheritdoc />
    public override ModelBase Clone()
    {
        // Both members are immutable values, so a shallow copy is already a full copy.
        return new ScriptExecutionCapacityControllerSummary
        {
            Name = Name,
            ClientCount = ClientCount
        };
    }

    #endregion ModelBase
}
