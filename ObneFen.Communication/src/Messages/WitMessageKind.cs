namespace ObneFen.Communication.Messages
{
    /// <summary>
    /// Kind of a frame on the wire.
    /// </summary>
    public enum WitMessageKind : byte
    {
        /// <summary>A call from the client, answered by a Response or a Fault with the same id.</summary>
        Request,

        /// <summary>The result of a call.</summary>
        Response,

        /// <summary>A call that failed on the server; the error text says why.</summary>
        Fault,

        /// <summary>A contract event raised by the server.</summary>
        Event
    }
}
