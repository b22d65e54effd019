using ObneFen.Common.Settings.Configuration;

namespace ObneFen.Common.Settings.Aspects;

/// <summary>
/// Marks a property of a <see cref="SettingsContainer"/> as a persisted setting.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class SettingAttribute : Attribute
{
    public SettingAttribute(string group, SettingsScope scope)
    {
        Group = group;
        Scope = scope;
    }

    /// <summary>
    /// Group of the setting; prefixes its key in the stores.
    /// </summary>
    public string Group { get; }

    /// <summary>
    /// Store of the setting.
    /// </summary>
    public SettingsScope Scope { get; }
}
