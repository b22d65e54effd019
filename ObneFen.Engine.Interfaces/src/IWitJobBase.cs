using System;

namespace ObneFen.Engine.Interfaces
{
    /// <summary>
    /// Represents a job.
    /// </summary>
    public interface IWitJobBase : IWitOperator, ICloneable
    {
        /// <summary>
        /// Adds an activity.
        /// </summary>
        /// <param name="activity">An activity.</param>
        void AddActivity(IWitActivity activity);

        /// <summary>
        /// Adds a variable.
        /// </summary>
        /// <param name="variable">A variable.</param>
        void AddVariable(IWitVariable variable);

        /// <summary>
        /// Gets the list of activities.
        /// </summary>
        IWitActivitiesCollection Activities { get; }

        /// <summary>
        /// Gets the collection of variables.
        /// </summary>
        IWitVariablesCollection Variables { get; }

        /// <summary>
        /// Gets an estimated number of stages.
        /// </summary>
        int StagesCount { get; }
    }
}
