namespace ObneFen.Engine.Data.Attributes;

/// <summary>
/// Base attribute for identifying operator nodes within the orchestration module.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public abstract class OperatorAttribute : Attribute
{
    /// <summary>
    /// The type is stored as given; null or empty values are not rejected.
    /// </summary>
    protected OperatorAttribute(string type)
    {
        Type = type;
    }

    public string Type { get; }
}
