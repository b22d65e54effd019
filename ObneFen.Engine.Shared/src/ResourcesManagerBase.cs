using System.Collections.Concurrent;
using ObneFen.Common.Interfaces;

namespace ObneFen.Engine.Shared.Managers;

/// <summary>
/// Merges the resource sets of the engine's plug-ins; for a code registered twice the first text wins.
/// </summary>
public abstract class ResourcesManagerBase : IResourcesManager
{
    private readonly ConcurrentDictionary<int, string> _exceptions = new();

    protected ResourcesManagerBase(IServiceProvider serviceProvider)
    {
    }

    public IReadOnlyDictionary<int, string> Exceptions => _exceptions;

    public void Register(IEnumerable<IResources> resources)
    {
        foreach (var set in resources)
            foreach (var (code, text) in set.Exceptions)
                _exceptions.TryAdd(code, text);
    }
}
