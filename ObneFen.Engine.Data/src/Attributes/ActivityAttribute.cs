using ObneFen.Engine.Interfaces;

namespace ObneFen.Engine.Data.Attributes;

/// <summary>
/// Marks a class as an activity node within the orchestration module.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class ActivityAttribute : OperatorAttribute
{
    /// <summary>
    /// The type string is passed to OperatorAttribute.Type, where it tags this activity.
    /// </summary>
    public ActivityAttribute(string type)
        : base(type)
    {
    }
}
