using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Audit;

/// <summary>
/// Données d'audit d'une action.
/// </summary>
public class AuditRecord : ModelBase
{
    /// <summary>
    /// Identifiant unique de l'événement.
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// Horodatage UTC de l'événement.
    /// </summary>
    public DateTime OccurredAtUtc { get; set; }

    /// <summary>
    /// Identifiant utilisateur de l'acteur ayant effectué l'action.
    /// </summary>
    public string? ActorUserId { get; set; }

    /// <summary>
    /// Type d'action.
    /// </summary>
    public string ActionType { get; set; }

    /// <summary>
    /// Type d'entité concernée.
    /// </summary>
    public string? EntityType { get; set; }

    /// <summary>
    /// Identifiant de l'entité concernée.
    /// </summary>
    public Guid EntityId { get; set; }

    /// <summary>
    /// Nom ou URL de l'entité concernée.
    /// </summary>
    public string? EntityName { get; set; }

    /// <summary>
    /// Résultat de l'action.
    /// </summary>
    public string? Result { get; set; }

    /// <summary>
    /// Détails supplémentaires sérialisés en JSON.
    /// </summary>
    public string? DetailsJson { get; set; }

    /// <summary>
    /// Two records match only when every audited field matches. The tolerance argument plays no
    /// part in the comparison, because none of the fields is numeric.
    /// </summary>
    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        // A null argument or any other model type is never equal, so the method returns false
        // instead of throwing.
        if (modelBase is not AuditRecord other) return false;

        // Ids and timestamps are compared along with the descriptive fields, so two entries
        // describing the same action at different moments stay distinct.
        return Id.Is(other.Id) &&
               OccurredAtUtc.Is(other.OccurredAtUtc) &&
               ActorUserId.Is(other.ActorUserId) &&
               ActionType.Is(other.ActionType) &&
               EntityType.Is(other.EntityType) &&
               EntityId.Is(other.EntityId) &&
               EntityName.Is(other.EntityName) &&
               Result.Is(other.Result) &&
               DetailsJson.Is(other.DetailsJson);
    }

    /// <summary>
    /// Every field is a value type or an immutable string, so a member-by-member copy gives a fully
    /// independent record.
    /// </summary>
    public override ModelBase Clone() =>
        new AuditRecord
        {
            Id           = Id,
            OccurredAtUtc = OccurredAtUtc,
            ActorUserId  = ActorUserId,
            ActionType   = ActionType,
            EntityType   = EntityType,
            EntityId     = EntityId,
            EntityName   = EntityName,
            Result       = Result,
            DetailsJson  = DetailsJson
        };
}
