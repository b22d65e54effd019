namespace ObneFen.Communication.Client
{
    using ObneFen.Communication.Interfaces;
    using ObneFen.Communication.Interceptors;
    using Castle.DynamicProxy;
    using System;

    /// <summary>
    /// Provides extension methods for WitClient to enable dynamic proxy generation.
    /// </summary>
    public static class WitClientDynamicProxyExtensions
    {
        #region FIELDS

        /// <summary>Generator shared by all calls, so each proxy type is generated once and reused.</summary>
        private static readonly ProxyGenerator PROXY_GENERATOR = new ProxyGenerator();

        #endregion

        #region METHODS

        /// <summary>
        /// Gets a dynamic proxy instance that implements the specified service interface
        /// for making remote requests through the communication client.
        /// </summary>
        /// <typeparam name="TService">
        /// The service interface type. Must be an interface.
        /// </typeparam>
        /// <param name="me">
        /// The communication client instance.
        /// </param>
        /// <param name="strongAssemblyMatch">
        /// If true, requires exact assembly match when resolving service implementation.
        /// </param>
        /// <returns>
        /// An instance of TService that can be used to make remote requests.
        /// All method calls on the returned proxy will be intercepted, serialized,
        /// and sent to the server for processing.
        /// </returns>
        /// <example>
        /// <code>
        /// var client = WitClientBuilder.Build(o => o.DefaultServer("localhost", s => s.Url("ws://localhost:9698")));
        /// await client.ConnectAsync(TimeSpan.FromSeconds(10), CancellationToken.None);
        /// var service = client.GetService&lt;IServicePerson&gt;();
        /// var person = await service.Get(id);
        /// </code>
        /// </example>
        public static TService GetService<TService>(this WitClient me, bool strongAssemblyMatch = true) where TService : class
        {
            // The interceptor carries the client, the assembly-match flag and the contract type,
            // so every call on the proxy goes through this one client.
            RequestInterceptorDynamic requestInterceptorDynamic = new RequestInterceptorDynamic(me, strongAssemblyMatch, typeof(TService));
            // Without a target there is no local implementation: every member of TService,
            // including property accessors, is routed to the interceptor. Castle requires TService
            // to be an interface here, which the class constraint alone does not enforce.
            return PROXY_GENERATOR.CreateInterfaceProxyWithoutTarget<TService>(requestInterceptorDynamic);
        }

        /// <summary>
        /// Gets a dynamic proxy instance that implements the specified service interface
        /// for making remote requests through any communication client.
        /// </summary>
        /// <typeparam name="TService">
        /// The service interface type. Must be an interface.
        /// </typeparam>
        /// <param name="me">
        /// The communication client instance.
        /// </param>
        /// <param name="strongAssemblyMatch">
        /// If true, requires exact assembly match when resolving service implementation.
        /// </param>
        /// <returns>
        /// An instance of TService that can be used to make remote requests.
        /// All method calls on the returned proxy will be intercepted, serialized,
        /// and sent to the server for processing.
        /// </returns>
        public static TService GetService<TService>(this IClient me, bool strongAssemblyMatch = true) where TService : class
        {
            // Same steps as the WitClient overload, but accepts any IClient so other client
            // implementations can be used with the same proxy mechanism.
            RequestInterceptorDynamic requestInterceptorDynamic = new RequestInterceptorDynamic(me, strongAssemblyMatch, typeof(TService));
            // A non-interface TService is rejected by Castle at this point, not at compile time.
            return PROXY_GENERATOR.CreateInterfaceProxyWithoutTarget<TService>(requestInterceptorDynamic);
        }

        #endregion
    }
}
