using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace ObneFen.Identity.Contracts.Shared.Passkey;

/// <summary>
/// WebAuthn resident-key ("discoverable credential") requirement, serialized as the lowercase string
/// the W3C <c>AuthenticatorSelectionCriteria.residentKey</c> option expects on the wire.
/// <c>Required</c> is what makes a passkey usable as a username-less login (it can only be listed for
/// sign-in when stored on the authenticator); <c>Discouraged</c> keeps it a purely per-account 2FA
/// factor tied to a typed username; <c>Preferred</c> asks but lets the authenticator decide.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum PasskeyResidentKey
{
    /// <summary>
    /// EnumMember gives the lowercase token; JsonStringEnumConverter reads only JsonStringEnumMemberName,
    /// so each member carries both for the wire value to match.
    /// </summary>
    [EnumMember(Value = "discouraged"), JsonStringEnumMemberName("discouraged")]
    Discouraged,
    [EnumMember(Value = "preferred"), JsonStringEnumMemberName("preferred")]
    Preferred,
    [EnumMember(Value = "required"), JsonStringEnumMemberName("required")]
    Required
}
