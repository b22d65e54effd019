namespace ObneFen.Common.Proxy
{
    using ObneFen.Common.Proxy.Interfaces;

    /// <summary>
    /// Plain implementation of <see cref="IProxyInvocation"/>, filled from an intercepted call.
    /// </summary>
    public class ProxyInvocation : IProxyInvocation
    {
        #region PROPERTIES

        /// <inheritdoc />
        public string MethodName { get; set; }

        /// <inheritdoc />
        public object[] Parameters { get; set; }

        /// <inheritdoc />
        public string[] ParametersTypes { get; set; }

        /// <inheritdoc />
        public bool HasReturnValue { get; set; }

        /// <inheritdoc />
        public string ReturnType { get; set; }

        /// <inheritdoc />
        public bool ReturnsTask { get; set; }

        /// <inheritdoc />
        public bool ReturnsTaskWithResult { get; set; }

        /// <inheritdoc />
        public string TaskResultType { get; set; }

        /// <inheritdoc />
        public string[] GenericArguments { get; set; } = [];

        /// <inheritdoc />
        public object? ReturnValue { get; set; }

        #endregion
    }
}
