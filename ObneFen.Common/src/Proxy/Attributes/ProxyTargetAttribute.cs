namespace ObneFen.Common.Proxy.Attributes
{
    using System;

    /// <summary>
    /// Marks an interface as a remote contract and names the proxy that serves it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class ProxyTargetAttribute : Attribute
    {
        #region CONSTRUCTORS

        /// <summary>
        /// Initializes a new instance of ProxyTargetAttribute.
        /// </summary>
        /// <param name="name">
        /// The name of the proxy serving the contract.
        /// </param>
        public ProxyTargetAttribute(string name)
        {
            Name = name;
        }

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Gets the name of the proxy serving the contract.
        /// </summary>
        public string Name { get; }

        #endregion
    }
}
