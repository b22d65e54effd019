namespace ObneFen.Engine.Data.Attributes;

/// <summary>
/// Marks a class as a variable type within the orchestration module.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class VariableAttribute : OperatorAttribute
{
    /// <summary>
    /// The type string is passed to OperatorAttribute.Type, where it tags this variable.
    /// </summary>
    public VariableAttribute(string type)
        : base(type)
    {
    }
}
