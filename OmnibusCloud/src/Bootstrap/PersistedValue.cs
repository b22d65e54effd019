namespace ObneFen.Cloud.Client.Bootstrap;

/// <summary>
/// One entry of the legacy settings file: a named value kept as a string.
/// </summary>
public sealed class PersistedValue
{
    /// <summary>Gets or sets the value's name (one of <see cref="ClientPersistedValueNames"/>).</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>Gets or sets the value as a string.</summary>
    public string Value { get; set; } = string.Empty;
}
