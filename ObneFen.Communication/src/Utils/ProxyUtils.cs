namespace ObneFen.Communication.Utils
{
    using ObneFen.Common.Proxy;
    using ObneFen.Common.Proxy.Interfaces;
    using ObneFen.Common.Proxy.Utils;
    using Castle.DynamicProxy;
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Provides utility methods for converting Castle DynamicProxy invocations
    /// to the ObneFen Communication proxy invocation format.
    /// </summary>
    public static class ProxyUtils
    {
        #region METHODS

        /// <summary>
        /// Converts a Castle DynamicProxy invocation to an ObneFen Communication proxy invocation.
        /// Extracts method name, parameters, parameter types, return type information,
        /// and generic type arguments from the Castle invocation.
        /// </summary>
        /// <param name="me">
        /// The Castle DynamicProxy invocation to convert.
        /// </param>
        /// <returns>
        /// An IProxyInvocation instance containing all invocation details in a format
        /// suitable for network transmission and remote execution.
        /// </returns>
        public static IProxyInvocation ToProxyInvocation(this IInvocation me)
        {
            // The declared return type drives both the flags below and the type string sent to the
            // server.
            Type returnType = me.Method.ReturnType;

            // Arguments are taken as the same array the proxy received, and parameter types are
            // sent as strings so the server can pick among overloads.
            ProxyInvocation proxyInvocation = new ProxyInvocation
            {
                MethodName = me.Method.Name,
                Parameters = me.Arguments,
                ParametersTypes = me.Method.GetParameters().Select(p => p.ParameterType.TypeString()).ToArray(),
                HasReturnValue = returnType != typeof(void) && returnType != typeof(Task),
                ReturnType = returnType.TypeString()
            };

            if(returnType == typeof(Task))
            { 
                proxyInvocation.ReturnsTask = true;
            }
            
            // Task<T> is detected by its open generic definition, so Task<int> and Task<string>
            // both match while a non-generic Task does not.
            if(returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(Task<>))
            {
                proxyInvocation.ReturnsTaskWithResult = true;
            }

            if(proxyInvocation.ReturnsTaskWithResult)
            {
                // For Task<int>, this records the string form of int as the result type the server
                // should produce.
                proxyInvocation.TaskResultType = returnType.GenericTypeArguments[0].TypeString();
            }

            // A non-generic method gets an empty array rather than null, so GenericArguments is
            // always set.
            if (me.GenericArguments == null || me.GenericArguments.Length == 0)
            {
                proxyInvocation.GenericArguments = [];
            }
            else
            {
                proxyInvocation.GenericArguments = me.GenericArguments.Select(p => p.TypeString()).ToArray();
            }

            return proxyInvocation;
        }
        #endregion
    }
}
