using System;

namespace ObneFen.Engine.Interfaces
{
    /// <summary>
    /// Represents a variable.
    /// </summary>
    public interface IWitVariable : IWitOperator, ICloneable, IWitNamed
    {
        /// <summary>
        /// Returns the operator type name of the variable, which an IWitVariableAdapter can use to
        /// create it.
        /// </summary>
        string GetOperatorType();
        
        /// <summary>
        /// Sets the value to the variable.
        /// </summary>
        /// <param name="value">The value to set.</param>
        /// <returns><see langword="true"/> if value has be assigned; otherwise, <see langword="false"/>.</returns>
        bool SetValue(object value);

        /// <summary>
        /// Gets the value of the variable.
        /// </summary>
        object Value { get; }
    }
}
