using System.Text.Json.Serialization;

namespace ObneFen.Cloud.SecureStorage
{
    [JsonSourceGenerationOptions(WriteIndented = false)]
    [JsonSerializable(typeof(SecretEnvelope))]
    internal sealed partial class SecretStoreJsonContext : JsonSerializerContext
    {
    }
}
