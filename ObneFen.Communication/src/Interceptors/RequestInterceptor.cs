namespace ObneFen.Communication.Interceptors
{
    using ObneFen.Common.Proxy.Interfaces;
    using ObneFen.Communication.Interfaces;
    using System;
    using System.Reflection;
    using System.Threading.Tasks;

    /// <summary>
    /// Sends proxy invocations through a communication client and sets their return values.
    /// Event accessors of the contract stay on the client, which raises the events when the
    /// server pushes them.
    /// </summary>
    public class RequestInterceptor
    {
        #region FIELDS

        private readonly IClient _client;
        private readonly bool _strongAssemblyMatch;
        private readonly Type _contract;

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// Initializes a new instance of RequestInterceptor.
        /// </summary>
        /// <param name="client">
        /// The communication client used to send requests to the remote server.
        /// </param>
        /// <param name="strongAssemblyMatch">
        /// If true, requires exact assembly match when resolving service implementation on server.
        /// </param>
        /// <param name="contract">
        /// The service interface the calls belong to.
        /// </param>
        public RequestInterceptor(IClient client, bool strongAssemblyMatch, Type? contract)
        {
            _client = client;
            _strongAssemblyMatch = strongAssemblyMatch;
            _contract = contract;
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Sends the invocation and sets its return value: a Task&lt;object&gt; for Task&lt;T&gt;
        /// methods, a Task for Task methods, otherwise the result itself once it has arrived.
        /// </summary>
        /// <param name="invocation">
        /// The invocation to send.
        /// </param>
        public void Intercept(IProxyInvocation invocation)
        {
            // add_X / remove_X of an event the contract declares register the handler locally.
            if (TryGetEvent(invocation.MethodName, out string eventName, out bool add))
            {
                Delegate handler = (Delegate)invocation.Parameters[0];

                if (add)
                {
                    _client.AddEventHandler(_contract, eventName, handler);
                }
                else
                {
                    _client.RemoveEventHandler(_contract, eventName, handler);
                }

                invocation.ReturnValue = null;
                return;
            }

            Task<object> call = _client.InvokeAsync(_contract, _strongAssemblyMatch, invocation);

            if (invocation.ReturnsTaskWithResult || invocation.ReturnsTask)
            {
                invocation.ReturnValue = call;
                return;
            }

            // Synchronous members (void methods, property getters) wait for the server.
            object result = call.GetAwaiter().GetResult();
            invocation.ReturnValue = invocation.HasReturnValue ? result : null;
        }

        /// <summary>
        /// Tells whether a method name is an accessor of an event the contract declares.
        /// </summary>
        private bool TryGetEvent(string methodName, out string eventName, out bool add)
        {
            add = methodName.StartsWith("add_", StringComparison.Ordinal);
            bool remove = methodName.StartsWith("remove_", StringComparison.Ordinal);
            eventName = add ? methodName[4..] : remove ? methodName[7..] : string.Empty;

            if ((!add && !remove) || _contract == null)
            {
                return false;
            }

            return _contract.GetEvent(eventName, BindingFlags.Public | BindingFlags.Instance) != null;
        }

        #endregion
    }
}
