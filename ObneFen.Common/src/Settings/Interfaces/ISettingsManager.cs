namespace ObneFen.Common.Settings.Interfaces;

/// <summary>
/// Persists the settings containers registered with it.
/// </summary>
public interface ISettingsManager
{
    /// <summary>
    /// Writes the current values of every registered container's settings to their stores. May throw.
    /// </summary>
    void Save();
}
