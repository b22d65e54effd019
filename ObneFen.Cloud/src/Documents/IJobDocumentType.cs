using System.Text.Json;

namespace ObneFen.Cloud.Documents;

/// <summary>
/// Defines a reusable document type that can be deserialized from a
/// JSON job document value.
/// </summary>
public interface IJobDocumentType
{
    /// <summary>Gets the type family identifier, without version.</summary>
    string TypeId { get; }

    /// <summary>
    /// Deserializes a typed document value from its JSON content.
    /// </summary>
    /// <param name="value">Content of the document's 'value' property.</param>
    object? Deserialize(JsonElement value);
}
