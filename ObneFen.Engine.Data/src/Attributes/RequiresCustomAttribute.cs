using ObneFen.Engine.Interfaces;

namespace ObneFen.Engine.Data.Attributes;

/// <summary>
/// Generic requirement matching a key/value pair of
/// <see cref="IWitCapabilities.CustomProperties"/>. When
/// <see cref="ExpectedValue"/> is <c>null</c>, only the presence of the key is checked.
/// </summary>
public class RequiresCustomAttribute : RequirementAttribute
{
    public RequiresCustomAttribute(string key, string? expectedValue = null)
    {
        Key           = key;
        ExpectedValue = expectedValue;
    }

    public string  Key           { get; set; }

    public string? ExpectedValue { get; set; }

    public override bool IsSatisfiedBy(IWitCapabilities caps)
    {
        // A missing key always fails, even when no value is expected.
        if (!caps.CustomProperties.TryGetValue(Key, out var actual))
            return false;

        // The key lookup follows the dictionary's own comparer, while the value match ignores
        // case.
        return ExpectedValue is null ||
               ExpectedValue.Equals(actual, StringComparison.OrdinalIgnoreCase);
    }
}
