using System.Collections;
using System.Collections.Generic;

namespace ObneFen.Engine.Interfaces
{
    /// <summary>
    /// Represents a collection.
    /// </summary>
    public interface IWitCollection : IWitVariable, IEnumerable 
    {
        /// <summary>
        /// Sets a collection.
        /// </summary>
        /// <typeparam name="T">The type of the collection.</typeparam>
        /// <param name="collection">The collection.</param>
        /// <returns><see langword="true"/> if value has be assigned; otherwise, <see langword="false"/>.</returns>
        bool SetCollection<T>(IReadOnlyList<T> collection);
    }
}
