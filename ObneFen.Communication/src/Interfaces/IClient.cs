namespace ObneFen.Communication.Interfaces
{
    using ObneFen.Common.Proxy.Interfaces;
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// The transport a request interceptor sends proxy calls through, and which raises the
    /// callbacks the server pushes for contract events.
    /// </summary>
    public interface IClient
    {
        #region METHODS

        /// <summary>
        /// Sends a call to the server and waits for its result.
        /// </summary>
        /// <param name="contract">
        /// The service interface the call belongs to.
        /// </param>
        /// <param name="strongAssemblyMatch">
        /// If true, the server must resolve the contract from the exact same assembly.
        /// </param>
        /// <param name="invocation">
        /// The call: member name, arguments and type strings.
        /// </param>
        /// <returns>
        /// The deserialized result (null for methods without one); faults when the call fails.
        /// </returns>
        Task<object> InvokeAsync(Type contract, bool strongAssemblyMatch, IProxyInvocation invocation);

        /// <summary>
        /// Keeps a handler for a contract event; server pushes for that event invoke it.
        /// </summary>
        /// <param name="contract">
        /// The service interface declaring the event.
        /// </param>
        /// <param name="eventName">
        /// The event name.
        /// </param>
        /// <param name="handler">
        /// The handler to add.
        /// </param>
        void AddEventHandler(Type contract, string eventName, Delegate handler);

        /// <summary>
        /// Removes a handler added with <see cref="AddEventHandler"/>.
        /// </summary>
        /// <param name="contract">
        /// The service interface declaring the event.
        /// </param>
        /// <param name="eventName">
        /// The event name.
        /// </param>
        /// <param name="handler">
        /// The handler to remove.
        /// </param>
        void RemoveEventHandler(Type contract, string eventName, Delegate handler);

        #endregion
    }
}
