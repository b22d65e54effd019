namespace ObneFen.Engine.Data.Attributes;

/// <summary>
/// Marks a class as a job node within the orchestration module.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class JobAttribute : OperatorAttribute
{
    /// <summary>
    /// The type string is passed to OperatorAttribute.Type, where it tags this job.
    /// </summary>
    public JobAttribute(string type)
        : base(type)
    {
    }
}
