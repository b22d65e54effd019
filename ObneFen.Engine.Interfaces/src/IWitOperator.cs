namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Represents a script operator (activity, job, function, transform or variable).
/// </summary>
public interface IWitOperator
{
}
