using Microsoft.Extensions.DependencyInjection;

namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Defines the node-side entry point of a controller plug-in.
/// </summary>
public interface IWitControllerNode
{
    /// <summary>
    /// Registers the adapters, variables and resources of the controller.
    /// </summary>
    /// <param name="services">The services of the engine node.</param>
    void Initialize(IServiceCollection services);
}
