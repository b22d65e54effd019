namespace ObneFen.Communication.Client
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Options of a communication client, filled by <see cref="WitClientBuilder.Build"/>.
    /// </summary>
    public sealed class WitClientOptions
    {
        #region PROPERTIES

        /// <summary>Gets the name of the server the client talks to.</summary>
        public string ServerName { get; private set; } = string.Empty;

        /// <summary>Gets the options of the server the client talks to.</summary>
        public WitServerOptions Server { get; } = new WitServerOptions();

        #endregion

        #region METHODS

        /// <summary>
        /// Names the server the client talks to and configures how to reach it.
        /// </summary>
        /// <param name="name">
        /// The server name (used in messages).
        /// </param>
        /// <param name="configure">
        /// Sets the server's address and credentials.
        /// </param>
        /// <returns>
        /// These options.
        /// </returns>
        public WitClientOptions DefaultServer(string name, Action<WitServerOptions> configure)
        {
            ServerName = name;
            configure(Server);
            return this;
        }

        #endregion
    }

    /// <summary>
    /// Address and credentials of a server.
    /// </summary>
    public sealed class WitServerOptions
    {
        #region PROPERTIES

        /// <summary>Gets the WebSocket URL of the server.</summary>
        public string Address { get; private set; } = string.Empty;

        /// <summary>Gets the delegate returning the bearer token sent on each connect.</summary>
        public Func<Task<string?>>? TokenFactory { get; private set; }

        #endregion

        #region METHODS

        /// <summary>
        /// Sets the WebSocket URL (ws:// or wss://) of the server.
        /// </summary>
        public WitServerOptions Url(string wsUrl)
        {
            Address = wsUrl;
            return this;
        }

        /// <summary>
        /// Sets the delegate returning the bearer token; it is called on every connect and
        /// reconnect, so a refreshed token is used.
        /// </summary>
        public WitServerOptions Bearer(Func<Task<string?>> tokenFactory)
        {
            TokenFactory = tokenFactory;
            return this;
        }

        #endregion
    }
}
