namespace ObneFen.Communication.Interceptors
{
    using ObneFen.Common.Proxy.Interfaces;
    using ObneFen.Communication.Interfaces;
    using ObneFen.Communication.Utils;
    using ObneFen.Common.Proxy.Utils;
    using Castle.DynamicProxy;
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;

    /// <summary>
    /// Implements Castle.DynamicProxy interceptor for handling remote method calls.
    /// This class intercepts method calls on dynamically generated proxy objects
    /// and converts them into remote requests executed through the communication client.
    /// </summary>
    public class RequestInterceptorDynamic : RequestInterceptor, IInterceptor
    {
        #region CONSTRUCTORS

        /// <summary>
        /// Initializes a new instance of RequestInterceptorDynamic.
        /// </summary>
        /// <param name="client">
        /// The communication client used to send requests to the remote server.
        /// </param>
        /// <param name="strongAssemblyMatch">
        /// If true, requires exact assembly match when resolving service implementation on server.
        /// </param>
        /// <param name="contract">
        /// The service interface type that this proxy implements.
        /// </param>
        public RequestInterceptorDynamic(IClient client, bool strongAssemblyMatch, Type contract = null) : base(client, strongAssemblyMatch, contract)
        {
        }

        #endregion

        #region METHODS IMPLEMENTIERUNGEN

        /// <summary>
        /// Intercepts a method call on the proxy object and executes it remotely.
        /// Converts the Castle invocation to a proxy invocation, sends it to the server,
        /// and sets the return value from the server response.
        /// </summary>
        /// <param name="invocation">
        /// The Castle DynamicProxy invocation information containing method name,
        /// parameters, and return type.
        /// </param>
        public void Intercept(IInvocation invocation)
        {
            // The Castle invocation is converted first so the base interceptor works only with the
            // transport-neutral invocation format.
            IProxyInvocation proxyInvocation = invocation.ToProxyInvocation();
            // The return type is read before the remote call so the generic argument of Task<T> is
            // known when the typed result is built.
            Type returnType = proxyInvocation.GetReturnType();

            // The base interceptor sends the request and fills proxyInvocation.ReturnValue; for
            // Task<T> methods that value is handled below as a Task<object>.
            base.Intercept(proxyInvocation);

            // A Task<object> cannot be assigned where the method returns Task<T>, so it is wrapped
            // in a typed task instead of being passed through.
            if (proxyInvocation.ReturnsTaskWithResult)
            {
                // CastTask is private and generic, so it is located by reflection with non-public
                // instance flags and then closed over the concrete result type.
                MethodInfo castTaskMethod = typeof(RequestInterceptorDynamic).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance)
                .Where(x => x.Name.Equals(nameof(CastTask)))
                .FirstOrDefault(x => x.IsGenericMethod);

                if (castTaskMethod != null && castTaskMethod.IsGenericMethod)
                {
                    // Single() throws unless the return type has exactly one generic argument,
                    // which holds for Task<T>.
                    castTaskMethod = castTaskMethod.MakeGenericMethod(returnType.GetGenericArguments().Single());

                    // For a method returning Task<Person>, this builds CastTask<Person> and turns
                    // the Task<object> into a Task<Person> for the caller.
                    invocation.ReturnValue = castTaskMethod.Invoke(this, new object[] { proxyInvocation.ReturnValue });
                }

                // Returning here keeps the untyped task from overwriting the typed one below.
                return;
            }

            // Plain results and non-generic Task results are passed through unchanged.
            invocation.ReturnValue = proxyInvocation.ReturnValue;
        }

        /// <summary>
        /// Casts an untyped task to a strongly-typed task by extracting the result
        /// and casting it to the target type.
        /// </summary>
        /// <typeparam name="T">
        /// The target type the task result should be cast to.
        /// </typeparam>
        /// <param name="task">
        /// The untyped task containing the result object.
        /// </param>
        /// <returns>
        /// A strongly-typed task with the result cast to type T.
        /// </returns>
        private async Task<T> CastTask<T>(Task<object> task)
        {
            // The cast runs when the task completes; awaiting passes on the source's own exception
            // or cancellation unchanged, and a result of the wrong type faults the typed task with
            // an InvalidCastException.
            return (T)await task.ConfigureAwait(false);
        }

        #endregion
    }
}
