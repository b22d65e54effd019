using System.Text.Json;

namespace ObneFen.Cloud.Documents;

/// <summary>
/// Delegate for resolving typed values from JSON documents.
/// </summary>
/// <param name="typeId">The document type identifier (without version suffix).</param>
/// <param name="value">The JSON value elements.</param>
/// <returns>The deserialized typed value, or null to fall back to local cache.</returns>
public delegate object? JobDocumentValueResolver(string typeId, JsonElement value);
