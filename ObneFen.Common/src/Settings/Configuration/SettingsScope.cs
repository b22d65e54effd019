namespace ObneFen.Common.Settings.Configuration;

/// <summary>
/// Store a setting is kept in.
/// </summary>
public enum SettingsScope
{
    /// <summary>Per operating-system user.</summary>
    SpecificUser,

    /// <summary>Machine-wide, shared by every user.</summary>
    System
}
