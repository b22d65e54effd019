namespace ObneFen.Cloud.Data.Client
{
    /// <summary>
    /// Represents the high-level operational state of a Node Client.
    /// </summary>
    public enum ClientStatus
    {
        /// <summary>
        /// Offline is 0, so an unset status reads as Offline, and reordering shifts later values.
        /// </summary>
        Offline,
        Online,
        Inactive,
        Paused,
        Processing
    }
}
