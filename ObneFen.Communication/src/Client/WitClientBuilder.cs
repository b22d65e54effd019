namespace ObneFen.Communication.Client
{
    using System;

    /// <summary>
    /// Builds communication clients.
    /// </summary>
    public static class WitClientBuilder
    {
        #region METHODS

        /// <summary>
        /// Builds a client from the given options; it connects on <see cref="WitClient.ConnectAsync"/>.
        /// </summary>
        /// <param name="configure">
        /// Fills the options.
        /// </param>
        /// <returns>
        /// The client, not yet connected.
        /// </returns>
        public static WitClient Build(Action<WitClientOptions> configure)
        {
            WitClientOptions options = new WitClientOptions();
            configure(options);
            return new WitClient(options);
        }

        #endregion
    }
}
