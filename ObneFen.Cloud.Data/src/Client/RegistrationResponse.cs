using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Client;

/// <summary>
/// Réponse du serveur suite à l'enregistrement d'un agent.
/// </summary>
[MemoryPackable]
public partial class RegistrationResponse : ModelBase
{
    /// <summary>
    /// Identifiant du client enregistré.
    /// </summary>
    [MemoryPackOrder(0)]
    public Guid ClientId { get; set; }

    /// <summary>
    /// URL de l'endpoint associé à l'agent.
    /// </summary>
    [MemoryPackOrder(1)]
    public string? EndpointUrl { get; set; }

    /// <summary>
    /// The reply is equal only when both the client id and the endpoint URL match.
    /// </summary>
    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        // A null argument or another model type gives false.
        if (modelBase is not RegistrationResponse other) return false;

        // EndpointUrl is nullable, so the string comparison has to accept null on either side.
        return ClientId.Is(other.ClientId) &&
               EndpointUrl.Is(other.EndpointUrl);
    }

    /// <summary>
    /// Both fields are immutable values, so a plain field copy is enough.
    /// </summary>
    public override ModelBase Clone() =>
        new RegistrationResponse
        {
            ClientId    = ClientId,
            EndpointUrl = EndpointUrl
        };
}
