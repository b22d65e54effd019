namespace ObneFen.Common.Interfaces;

/// <summary>
/// A set of string resources, e.g. the texts of a module's exceptions by their code.
/// </summary>
public interface IResources
{
    /// <summary>
    /// Gets the exception texts by their code.
    /// </summary>
    IReadOnlyDictionary<int, string> Exceptions { get; }
}
