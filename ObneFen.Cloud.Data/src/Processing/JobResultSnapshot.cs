using ObneFen.Common.Abstract;

namespace ObneFen.Cloud.Data.Processing;

/// <summary>
/// Snapshot of a finished compute call's return values. Each entry carries
/// the parameter name and the value (as a plain object), with indexed and by-name value access.
/// </summary>
public sealed class JobResultSnapshot : ModelBase
{
    public JobResultSnapshot()
    {
        Items = Array.Empty<JobValueSnapshot>();
    }
    public JobResultSnapshot(JobValueSnapshot[] items)
    {
        Items = items;
    }
    public JobResultSnapshot(string[] names, object[] values)
    {
        // Zip stops at the shorter array, so extra names or values are dropped without error; for
        // example 3 names and 2 values give 2 items.
        Items = names.Zip(values, (name, value) => new JobValueSnapshot(name, value)).ToArray();
    }

    public JobValueSnapshot[] Items { get; set; }

    /// <summary>
    /// A null name comes back as an empty string, so Names never contains null.
    /// </summary>
    public string[] Names => Items.Select(item => item.Name ?? string.Empty).ToArray();
    public object[] Values => Items.Select(item => item.Value).ToArray();

    /// <summary>
    /// Typed access by parameter name. Returns default if the name is missing or the value's
    /// runtime type does not match the caller's expectation.
    /// </summary>
    public T? GetValue<T>(string name)
    {
        var value = GetValue(name);
        // A stored null, a missing name and a type mismatch all yield default and cannot be told
        // apart here.
        return value is T typed ? typed : default;
    }

    /// <summary>Object access by parameter name.</summary>
    public object? GetValue(string name) =>
        Items.FirstOrDefault(item => string.Equals(item.Name, name, StringComparison.Ordinal))?.Value;

    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        if(modelBase is not JobResultSnapshot other)
            return false;
        if(Items.Length != other.Items.Length)
            return false;
        // Comparison is positional: the same items in a different order are not equal.
        return Items.Zip(other.Items, (left, right) => left.Is(right, tolerance)).All(me => me);
    }

    public override ModelBase Clone()
    {
        // Each item is cloned, so the copy does not share item instances with this snapshot.
        return new JobResultSnapshot(Items.Select(item => (JobValueSnapshot)item.Clone()).ToArray());
    }
}
