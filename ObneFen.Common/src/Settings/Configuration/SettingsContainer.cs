using System.Reflection;
using ObneFen.Common.Settings.Aspects;
using ObneFen.Common.Settings.Interfaces;

namespace ObneFen.Common.Settings.Configuration;

/// <summary>
/// Base of a typed settings class: its <see cref="SettingAttribute"/> properties are loaded when it is created and written
/// by the manager's <see cref="ISettingsManager.Save"/>.
/// </summary>
public class SettingsContainer
{
    public SettingsContainer(ISettingsManager manager)
    {
        if (manager is SettingsManager settingsManager)
            settingsManager.Register(this);
    }

    /// <summary>
    /// The container's settings with their attribute.
    /// </summary>
    internal IEnumerable<(PropertyInfo Property, SettingAttribute Setting)> GetSettings()
    {
        foreach (var property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            var setting = property.GetCustomAttribute<SettingAttribute>();
            if (setting is not null && property.CanRead && property.CanWrite)
                yield return (property, setting);
        }
    }
}
