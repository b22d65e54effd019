using System.Text.Json;
using System.Text.Json.Serialization;

namespace ObneFen.Cloud.Auth.Sessions;

/// <summary>
/// Source-generated <see cref="JsonSerializerContext"/> used to (de)serialize <see cref="StoredSession"/>
/// for the keychain. Source-generated to avoid the IL2026 / IL3050 trim warnings that the
/// reflection-based serializer triggers.
/// </summary>
[JsonSourceGenerationOptions(WriteIndented = false)]
[JsonSerializable(typeof(StoredSession))]
internal sealed partial class SessionJsonContext : JsonSerializerContext
{
}
