namespace ObneFen.Communication.Messages
{
    using MemoryPack;

    /// <summary>
    /// One binary WebSocket message between a communication client and its server.
    /// Arguments and results travel as MemoryPack bytes of their declared types.
    /// </summary>
    [MemoryPackable]
    public partial class WitMessage
    {
        #region PROPERTIES

        /// <summary>Gets or sets the kind of the frame.</summary>
        [MemoryPackOrder(0)]
        public WitMessageKind Kind { get; set; }

        /// <summary>Gets or sets the call id a response or fault answers.</summary>
        [MemoryPackOrder(1)]
        public long Id { get; set; }

        /// <summary>Gets or sets the type string of the contract interface.</summary>
        [MemoryPackOrder(2)]
        public string? Contract { get; set; }

        /// <summary>Gets or sets the full name of the contract's assembly when an exact assembly match is required.</summary>
        [MemoryPackOrder(3)]
        public string? ContractAssembly { get; set; }

        /// <summary>Gets or sets the method name of a request or the event name of a push.</summary>
        [MemoryPackOrder(4)]
        public string? Member { get; set; }

        /// <summary>Gets or sets the type strings of the declared parameter types.</summary>
        [MemoryPackOrder(5)]
        public string[]? ParametersTypes { get; set; }

        /// <summary>Gets or sets the type strings of the generic method arguments.</summary>
        [MemoryPackOrder(6)]
        public string[]? GenericArguments { get; set; }

        /// <summary>Gets or sets the serialized arguments, one entry per parameter.</summary>
        [MemoryPackOrder(7)]
        public byte[][]? Parameters { get; set; }

        /// <summary>Gets or sets the serialized result of a response.</summary>
        [MemoryPackOrder(8)]
        public byte[]? Result { get; set; }

        /// <summary>Gets or sets the error text of a fault.</summary>
        [MemoryPackOrder(9)]
        public string? Error { get; set; }

        #endregion
    }
}
