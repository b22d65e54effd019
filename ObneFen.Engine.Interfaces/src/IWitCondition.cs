using System;

namespace ObneFen.Engine.Interfaces
{
    /// <summary>
    /// Represents a condition for <see cref="IWitOperator"/>.
    /// </summary>
    public interface IWitCondition : IWitParameter, ICloneable
    {
        /// <summary>
        /// Gets the condition.
        /// </summary>
        string Condition { get; }
    }
}
