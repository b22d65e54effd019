namespace ObneFen.Communication.Client.Reconnection
{
    /// <summary>
    /// States of a communication client's connection, reported while it connects and while it
    /// reconnects by itself after a drop.
    /// </summary>
    public enum ReconnectionState
    {
        /// <summary>Not connected and not trying to connect.</summary>
        Disconnected,

        /// <summary>The first connection attempt is running.</summary>
        Connecting,

        /// <summary>The connection is open.</summary>
        Connected,

        /// <summary>The connection dropped and a reconnection attempt is running.</summary>
        Reconnecting,

        /// <summary>A reconnection attempt failed; the next one starts after a delay.</summary>
        AwaitingRetry,

        /// <summary>Reconnection gave up: the server refused the credentials.</summary>
        Failed
    }
}
