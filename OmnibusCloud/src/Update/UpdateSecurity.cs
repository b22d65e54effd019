namespace ObneFen.Cloud.Client.Update;

/// <summary>
/// Compile-time trust anchors and bounds for the Client's auto-update path.
/// Shared between the in-process NetSparkle appcast trust check
/// (<see cref="UpdateChecker"/>) and the out-of-process updater per-artifact
/// Ed25519 verification in <c>ObneFen.Cloud.Updater</c> — both verify against the single key
/// configured in SignPath, so the public key lives in exactly one place.
/// </summary>
public static class UpdateSecurity
{
    /// <summary>
    /// The Client's update-signing public key: Ed25519, raw 32 bytes, Base64. Matches the
    /// SignPath artifact configuration's declared key. The private half lives in SignPath and
    /// never leaves it.
    /// </summary>
    public const string Ed25519PublicKey = "TpZaHgDIhFyNJzkc+kPfg/6kND8beDFLclqb5dJyGq4=";
}
