using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Collections;
using ObneFen.Common.Values;
using ObneFen.Engine.Data.Capabilities;

namespace ObneFen.Cloud.Data.Client;

/// <summary>
/// Agent client enregistré dans le serveur cloud.
/// </summary>
[MemoryPackable]
public partial class CloudClient : ModelBase
{
    /// <summary>
    /// Identifiant unique du client.
    /// </summary>
    [MemoryPackOrder(0)]
    public Guid Id { get; set; }

    /// <summary>
    /// Nom d'affichage du client.
    /// </summary>
    [MemoryPackOrder(1)]
    public string? Name { get; set; }

    /// <summary>
    /// Identifiant de l'utilisateur propriétaire.
    /// </summary>
    [MemoryPackOrder(2)]
    public string UserId { get; set; }

    /// <summary>
    /// Date d'enregistrement UTC.
    /// </summary>
    [MemoryPackOrder(3)]
    public DateTime RegisteredAtUtc { get; set; }

    /// <summary>
    /// Date du dernier contact UTC.
    /// </summary>
    [MemoryPackOrder(4)]
    public DateTime LastSeenAtUtc { get; set; }

    /// <summary>
    /// Statut courant du client.
    /// </summary>
    [MemoryPackOrder(5)]
    public ClientStatus Status { get; set; }

    /// <summary>
    /// Capacités de performance rapportées par l'agent.
    /// </summary>
    [MemoryPackOrder(6)]
    public WitCapabilities Capabilities { get; set; } = new();

    /// <summary>
    /// Horaires actifs configurés sur le serveur.
    /// </summary>
    [MemoryPackOrder(7)]
    public ClientSchedule Schedule { get; set; } = new();

    /// <summary>
    /// Identifiant machine rapporté par l'agent.
    /// </summary>
    [MemoryPackOrder(8)]
    public string MachineId { get; set; } = string.Empty;

    /// <summary>
    /// Contrôleurs actuellement chargés sur l'agent.
    /// </summary>
    [MemoryPackOrder(9)]
    public List<ClientControllerInfo> LoadedControllers { get; set; } = [];

    /// <summary>
    /// Derniers résultats de benchmark rapportés par l'agent.
    /// </summary>
    [MemoryPackOrder(10)]
    public List<ClientBenchmarkResult> BenchmarkResults { get; set; } = [];

    /// <summary>
    /// Equality covers the whole agent state: identity, ownership, timing, status, capabilities,
    /// schedule and both reported lists.
    /// </summary>
    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        // A null argument or another model type gives false.
        if (modelBase is not CloudClient other) return false;

        // Nested models and lists are compared through their own Is overloads. Any difference in a
        // controller or benchmark entry therefore makes the clients unequal.
        return Id.Is(other.Id) &&
               MachineId.Is(other.MachineId) &&
               Name.Is(other.Name) &&
               UserId.Is(other.UserId) &&
               RegisteredAtUtc.Is(other.RegisteredAtUtc) &&
               LastSeenAtUtc.Is(other.LastSeenAtUtc) &&
               Status.Is(other.Status) &&
               Capabilities.Is(other.Capabilities) &&
               Schedule.Is(other.Schedule) &&
               LoadedControllers.Is(other.LoadedControllers) &&
               BenchmarkResults.Is(other.BenchmarkResults);
    }

    /// <summary>
    /// Capabilities, the schedule and every list element are cloned rather than shared. Editing the
    /// copy's lists or nested models leaves the source untouched. Both lists must be non-null here,
    /// or Select throws.
    /// </summary>
    public override ModelBase Clone() =>
        new CloudClient
        {
            Id                = Id,
            MachineId         = MachineId,
            Name              = Name,
            UserId            = UserId,
            RegisteredAtUtc   = RegisteredAtUtc,
            LastSeenAtUtc     = LastSeenAtUtc,
            Status            = Status,
            Capabilities      = Capabilities.Clone(),
            Schedule          = (ClientSchedule)Schedule.Clone(),
            LoadedControllers = LoadedControllers.Select(p => (ClientControllerInfo)p.Clone()).ToList(),
            BenchmarkResults  = BenchmarkResults.Select(r => (ClientBenchmarkResult)r.Clone()).ToList()
        };
}
