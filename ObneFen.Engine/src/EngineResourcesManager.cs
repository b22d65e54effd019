/*
 * Concrete resources manager that adds nothing to ResourcesManagerBase; the engine registers it as
 * the singleton IResourcesManager.
 */
using Microsoft.Extensions.DependencyInjection;

using ObneFen.Engine.Shared.Managers;

namespace ObneFen.Engine;

internal sealed class EngineResourcesManager : ResourcesManagerBase
{
    #region constructors

    /// <summary>
    /// The dependency-injection container builds this singleton and supplies the provider, which is
    /// passed straight to the base.
    /// </summary>
    public EngineResourcesManager(IServiceProvider serviceProvider) :
        base(serviceProvider)
    {
    }

    #endregion
}
