namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Defines an adapter for variables.
/// </summary>
public interface IWitVariableAdapter
{
    /// <summary>
    /// Creates a variable given its name.
    /// </summary>
    /// <param name="name">The name of the variable.</param>
    /// <returns>The variable created.</returns>
    IWitVariable CreateVariable(string name);
}
