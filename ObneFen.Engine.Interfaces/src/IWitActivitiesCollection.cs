using System.Collections.Generic;

namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Defines a list of activities.
/// </summary>
public interface IWitActivitiesCollection: IReadOnlyList<IWitActivity>
{
    /// <summary>
    /// Gets the total number of stages
    /// </summary>
    int StagesCount { get; }
}
