using ObneFen.Engine.Interfaces;

namespace ObneFen.Engine.Data.Attributes;

/// <summary>
/// Declares a requirement that an activity needs on the executing client's hardware
/// or software.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
public abstract class RequirementAttribute : Attribute
{
    /// <summary>
    /// AllowMultiple lets a class stack requirements, and Inherited = false keeps subclasses from
    /// receiving them.
    /// </summary>
    public abstract bool IsSatisfiedBy(IWitCapabilities capabilities);
}
