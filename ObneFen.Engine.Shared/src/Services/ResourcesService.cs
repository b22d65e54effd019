using ObneFen.Common.Interfaces;

namespace ObneFen.Engine.Shared.Services;

/// <summary>
/// The engine's own texts.
/// </summary>
public class ResourcesService : IResources
{
    public IReadOnlyDictionary<int, string> Exceptions { get; } = new Dictionary<int, string>
    {
        [5001] = "Unknown operator:"
    };
}
