namespace ObneFen.Common.Interfaces;

/// <summary>
/// Merges the resource sets of several modules; the first set registered for a code wins.
/// </summary>
public interface IResourcesManager : IResources
{
    /// <summary>
    /// Adds resource sets.
    /// </summary>
    /// <param name="resources">The resource sets to add.</param>
    void Register(IEnumerable<IResources> resources);
}
