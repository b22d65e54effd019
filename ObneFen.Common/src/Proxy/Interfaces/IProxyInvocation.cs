namespace ObneFen.Common.Proxy.Interfaces
{
    /// <summary>
    /// Describes one call on a proxy in a transport-neutral form: the member called, its arguments,
    /// the type strings of its declared parameter and return types, and the value returned to the caller.
    /// </summary>
    public interface IProxyInvocation
    {
        /// <summary>
        /// Gets the CLR name of the called method (property and event accessors included).
        /// </summary>
        string MethodName { get; }

        /// <summary>
        /// Gets the arguments the proxy received.
        /// </summary>
        object[] Parameters { get; }

        /// <summary>
        /// Gets the type strings of the declared parameter types, used to choose among overloads.
        /// </summary>
        string[] ParametersTypes { get; }

        /// <summary>
        /// Gets whether the method returns a value (neither void nor a plain Task).
        /// </summary>
        bool HasReturnValue { get; }

        /// <summary>
        /// Gets the type string of the declared return type.
        /// </summary>
        string ReturnType { get; }

        /// <summary>
        /// Gets whether the method returns exactly Task.
        /// </summary>
        bool ReturnsTask { get; }

        /// <summary>
        /// Gets whether the method returns Task&lt;T&gt;.
        /// </summary>
        bool ReturnsTaskWithResult { get; }

        /// <summary>
        /// Gets the type string of T for a Task&lt;T&gt; method.
        /// </summary>
        string TaskResultType { get; }

        /// <summary>
        /// Gets the type strings of the generic method arguments (empty when none).
        /// </summary>
        string[] GenericArguments { get; }

        /// <summary>
        /// Gets or sets the value handed back to the caller of the proxy.
        /// </summary>
        object? ReturnValue { get; set; }
    }
}
