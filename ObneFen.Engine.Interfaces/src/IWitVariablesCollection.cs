using System;
using System.Collections.Generic;

namespace ObneFen.Engine.Interfaces
{
    /// <summary>
    /// Represents a collection of variables. Variables can be added and their
    /// value can be modified/read.
    /// </summary>
    public interface IWitVariablesCollection : IReadOnlyCollection<IWitVariable>, ICloneable
    {
        /// <summary>
        /// Gets the value of a variable with generic type.
        /// </summary>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <param name="key">The name of the variable.</param>
        /// <param name="value">The value.</param>
        /// <returns>
        ///  <c>true</c> if the variable was found; otherwise, <c>false</c>.
        /// </returns>
        bool TryGetValue<TValue>(string key, out TValue value);

        /// <summary>
        /// Sets the value of an existing variable, or creating a new variable with the specific type.
        /// </summary>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <param name="key">The name of the variable.</param>
        /// <param name="value">The value.</param>
        /// <returns>
        ///  <c>true</c> the value has been set; otherwise, <c>false</c>.
        /// </returns>
        bool TrySetValue<TValue>(string key, TValue value);

        /// <summary>
        /// Removes a variable.
        /// </summary>
        /// <param name="key">The name of the variable.</param>
        /// <returns>
        ///  <c>true</c> the variable has been removed; otherwise, <c>false</c>.
        /// </returns>
        bool TryRemove(string key);

        /// <summary>
        /// Gets the value of a string variable.
        /// </summary>
        /// <param name="key">The name of the variable.</param>
        /// <param name="value">The value.</param>
        /// <returns>
        ///  <c>true</c> the value has been copied; otherwise, <c>false</c>.
        /// </returns>
        bool TryGetString(string key, out string value);

        /// <summary>
        /// Gets the value of a variable as an object with no type conversion; returns false when
        /// the variable is not found.
        /// </summary>
        bool TryGetObject(string key, out object value);

        /// <summary>
        /// Gets the value of a collection variable as a typed list; returns false when the variable
        /// is not found.
        /// </summary>
        bool TryGetCollection<TValue>(string key, out IReadOnlyList<TValue> value);

        /// <summary>
        /// Sets the value of a collection variable with its element type; returns false when the
        /// value could not be set.
        /// </summary>
        bool TrySetCollection<TValue>(string key, IReadOnlyList<TValue> value);

        /// <summary>
        /// Joins a collection of variables.
        /// </summary>
        /// <param name="variables">The variables to join.</param>
        /// <returns>The pool.</returns>
        /// <remarks>New instances are created in the returns pool. Even if variables have the same name as current variables in the pool, they will be ignored and set to default.</remarks>
        IWitVariablesCollection Join(IEnumerable<IWitVariable> variables);

        /// <summary>
        /// Merges a collection of variables.
        /// </summary>
        /// <param name="variables">The variables to join.</param>
        /// <returns>The pool.</returns>
        /// <remarks>If a variable with same name only exists in the new list, it will be ignored.</remarks>
        IWitVariablesCollection Merge(IEnumerable<IWitVariable> variables);

        /// <summary>
        /// Gets a variable.
        /// </summary>
        /// <param name="key">The name of the variable.</param>
        
        /// <remarks>If name is not present as a variable, a variable of type string with value <paramref name="key"/> will be returned.</remarks>
        IWitVariable this[string key] { get; }
    }
}
