namespace ObneFen.Engine.Interfaces
{
    /// <summary>
    /// Represents an object having a name.
    /// </summary>
    public interface IWitNamed
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        string Name { get; }
    }
}
