using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;

namespace ObneFen.Engine.Interfaces
{
    /// <summary>
    /// Represents an engine that can be reloaded. The overloads taking an id and an
    /// IWitNodesManager reload with that identity and node manager; the others do not take them.
    /// The overloads taking configureServices let the caller add its own registrations to the
    /// engine's IServiceCollection. They require every argument, so they do not conflict with the
    /// overloads that use optional parameters.
    /// </summary>
    public interface IWitEngine : IWitEngineBase
    {
        /// <summary>
        /// Reloads the engine.
        /// </summary>
        /// <param name="id">The Id used to reload the engine.</param>
        /// <param name="nodesManager">The node manager.</param>
        /// <param name="useIsolatedContext">true to use an isolated context for the engine dependency injection; otherwise, false.</param>
        /// <param name="logger">The logger used for logging messages.</param>
        /// <param name="moduleFolder">The folder used to discover external modules directly with .NET assemblies.</param>
        void Reload(Guid id, IWitNodesManager nodesManager, bool useIsolatedContext = true, ILogger logger = null, string moduleFolder = null);

        /// <summary>
        /// Reloads the engine.
        /// </summary>
        /// <param name="useIsolatedContext">true to use an isolated context for the engine dependency injection; otherwise, false.</param>
        /// <param name="logger">The logger used for logging messages.</param>
        /// <param name="moduleFolder">The folder used to discover external modules directly with .NET assemblies.</param>
        void Reload(bool useIsolatedContext = true, ILogger logger = null, string moduleFolder = null);

        /// <summary>
        /// Reloads the engine.
        /// </summary>
        /// <param name="id">The Id used to reload the engine.</param>
        /// <param name="nodesManager">The node manager.</param>
        /// <param name="useIsolatedContext">true to use an isolated context for the engine dependency injection; otherwise, false.</param>
        /// <param name="logger">The logger used for logging messages.</param>
        /// <param name="moduleFolder">The folder used to discover external modules directly with .NET assemblies.</param>
        /// <param name="configureServices">An action to configure the services.</param>
        void Reload(Guid id, IWitNodesManager nodesManager, bool useIsolatedContext, ILogger logger, string moduleFolder, Action<IServiceCollection> configureServices);

        /// <summary>
        /// Reloads the engine.
        /// </summary>
        /// <param name="useIsolatedContext">true to use an isolated context for the engine dependency injection; otherwise, false.</param>
        /// <param name="logger">The logger used for logging messages.</param>
        /// <param name="moduleFolder">The folder used to discover external modules directly with .NET assemblies.</param>
        /// <param name="configureServices">An action to configure the services.</param>
        void Reload(bool useIsolatedContext, ILogger logger, string moduleFolder, Action<IServiceCollection> configureServices);
    }
}
