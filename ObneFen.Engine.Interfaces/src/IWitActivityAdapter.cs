namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Defines an adapter for activities.
/// </summary>
public interface IWitActivityAdapter
{
    /// <summary>
    /// Creates an activity.
    /// </summary>
    /// <param name="parameters">The parameters of the activity.</param>
    /// <returns>The activity created.</returns>
    IWitActivity CreateActivity(IWitParameter[] parameters);
}
