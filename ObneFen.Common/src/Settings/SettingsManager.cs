using System.Globalization;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using ObneFen.Common.Collections;
using ObneFen.Common.Settings.Configuration;
using ObneFen.Common.Settings.Interfaces;

namespace ObneFen.Common.Settings;

/// <summary>
/// File-backed settings manager. A <see cref="SettingsContainer"/> created with it registers itself and gets its
/// <c>[Setting]</c> properties loaded: first the defaults from a plain settings file shipped beside the program, then the
/// stored values of the setting's scope (<see cref="SettingsScope.SpecificUser"/>: the per-user file;
/// <see cref="SettingsScope.System"/>: the machine-wide file, then the fallback file), then the run's overrides.
/// <see cref="Save"/> writes each scope whose values changed (values still as loaded from the defaults are not written);
/// a machine-wide file that cannot be written is replaced by the fallback file.
/// </summary>
/// <remarks>
/// Defaults file: one <c>Name = Value</c> per line, optional <c>[Group]</c> lines, <c>#</c> or <c>;</c> comments; a name is
/// the property name or <c>Group.Name</c>. Store files: <c>{ "Settings": [ { "Name": "Group.Name", "Value": "…" } ] }</c>.
/// </remarks>
public class SettingsManager : ISettingsManager
{
    private const string SETTINGS = "Settings";
    private const string NAME = "Name";
    private const string VALUE = "Value";

    private readonly object sync = new();
    private readonly List<SettingsContainer> containers = new();
    private readonly Dictionary<string, string?> defaults;
    private readonly Dictionary<string, string> overrides;
    private readonly Dictionary<SettingsScope, Dictionary<string, string?>> stored = new();
    private readonly Dictionary<string, string?> loaded = new(StringComparer.Ordinal);
    private readonly string userFilePath;
    private readonly string systemFilePath;
    private readonly string? systemFallbackFilePath;

    /// <param name="defaultsFilePath">Plain settings file with the defaults (may be missing).</param>
    /// <param name="userFilePath">Per-user store, for <see cref="SettingsScope.SpecificUser"/>.</param>
    /// <param name="systemFilePath">Machine-wide store, for <see cref="SettingsScope.System"/>.</param>
    /// <param name="systemFallbackFilePath">Used for <see cref="SettingsScope.System"/> when the machine-wide store cannot
    /// be written (e.g. a file in a per-user folder); read after the machine-wide store.</param>
    /// <param name="overrides">Values for this run only (e.g. <c>--ServerUrl value</c> from the command line; keys with or
    /// without the leading dashes). They are not saved unless changed afterwards.</param>
    public SettingsManager(
        string? defaultsFilePath,
        string userFilePath,
        string systemFilePath,
        string? systemFallbackFilePath = null,
        IReadOnlyDictionary<string, string>? overrides = null)
    {
        this.userFilePath = userFilePath;
        this.systemFilePath = systemFilePath;
        this.systemFallbackFilePath = systemFallbackFilePath;

        defaults = ReadDefaults(defaultsFilePath);

        this.overrides = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        if (overrides is not null)
        {
            foreach (var pair in overrides)
                this.overrides[pair.Key.TrimStart('-')] = pair.Value;
        }

        stored[SettingsScope.SpecificUser] = ReadStore(userFilePath);
        stored[SettingsScope.System] = ReadStore(systemFilePath);

        if (systemFallbackFilePath is not null)
        {
            foreach (var pair in ReadStore(systemFallbackFilePath))
                stored[SettingsScope.System][pair.Key] = pair.Value;
        }
    }

    /// <summary>
    /// Loads the container's settings and keeps it for <see cref="Save"/>.
    /// </summary>
    internal void Register(SettingsContainer container)
    {
        lock (sync)
        {
            foreach (var (property, setting) in container.GetSettings())
            {
                var key = Key(setting.Group, property.Name);
                var store = stored[setting.Scope];

                if (store.TryGetValue(key, out var text) || TryGetDefault(setting.Group, property.Name, out text))
                    SetValue(container, property, text);

                loaded[key] = ToText(property.GetValue(container));

                if (TryGetOverride(setting.Group, property.Name, out var overrideText))
                    SetValue(container, property, overrideText);
            }

            containers.Add(container);
        }
    }

    /// <inheritdoc/>
    public void Save()
    {
        lock (sync)
        {
            foreach (var scope in new[] { SettingsScope.SpecificUser, SettingsScope.System })
            {
                var store = stored[scope];
                var current = new Dictionary<string, string?>(store, StringComparer.Ordinal);

                foreach (var container in containers)
                {
                    foreach (var (property, setting) in container.GetSettings())
                    {
                        if (setting.Scope != scope)
                            continue;

                        var key = Key(setting.Group, property.Name);
                        var text = ToText(property.GetValue(container));

                        // A run override still in force is not a change of the stored value.
                        if (TryGetOverride(setting.Group, property.Name, out var overrideText)
                            && string.Equals(text, ToText(ConvertText(overrideText, property.PropertyType)), StringComparison.Ordinal))
                        {
                            if (store.TryGetValue(key, out var storedText))
                                text = storedText;
                            else
                                continue;
                        }

                        // A value never stored and still as loaded (a default) stays out of the store, so a later
                        // default shipped with the program still applies.
                        if (!store.ContainsKey(key) && loaded.TryGetValue(key, out var loadedText)
                            && string.Equals(text, loadedText, StringComparison.Ordinal))
                            continue;

                        current[key] = text;
                    }
                }

                if (CollectionUtils.Is(store, current))
                    continue;

                if (scope == SettingsScope.System)
                    WriteSystemStore(current);
                else
                    WriteStore(userFilePath, current);

                stored[scope] = current;
            }
        }
    }

    private void WriteSystemStore(Dictionary<string, string?> values)
    {
        try
        {
            WriteStore(systemFilePath, values);
        }
        catch (Exception ex) when ((ex is UnauthorizedAccessException || ex is IOException) && systemFallbackFilePath is not null)
        {
            WriteStore(systemFallbackFilePath, values);
        }
    }

    private bool TryGetDefault(string group, string name, out string? text)
    {
        if (defaults.TryGetValue(Key(group, name), out text) || defaults.TryGetValue(name, out text))
            return true;

        text = null;
        return false;
    }

    private bool TryGetOverride(string group, string name, out string? text)
    {
        if (overrides.TryGetValue(name, out var value) || overrides.TryGetValue(Key(group, name), out value))
        {
            text = value;
            return true;
        }

        text = null;
        return false;
    }

    private static string Key(string group, string name) => string.IsNullOrEmpty(group) ? name : group + "." + name;

    private static void SetValue(SettingsContainer container, PropertyInfo property, string? text)
    {
        property.SetValue(container, ConvertText(text, property.PropertyType));
    }

    private static object? ConvertText(string? text, Type type)
    {
        var target = Nullable.GetUnderlyingType(type) ?? type;

        if (text is null || (text.Length == 0 && target != typeof(string)))
            return type.IsValueType && Nullable.GetUnderlyingType(type) is null ? Activator.CreateInstance(type) : null;

        if (target == typeof(string))
            return text;

        if (target.IsEnum)
            return Enum.Parse(target, text, ignoreCase: true);

        if (target == typeof(Guid))
            return Guid.Parse(text);

        if (target == typeof(TimeSpan))
            return TimeSpan.Parse(text, CultureInfo.InvariantCulture);

        return Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
    }

    private static string? ToText(object? value) => value switch
    {
        null => null,
        IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString()
    };

    private static Dictionary<string, string?> ReadDefaults(string? path)
    {
        var values = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);

        if (path is null || !File.Exists(path))
            return values;

        var group = string.Empty;

        foreach (var rawLine in File.ReadAllLines(path))
        {
            var line = rawLine.Trim();

            if (line.Length == 0 || line[0] == '#' || line[0] == ';')
                continue;

            if (line[0] == '[' && line[^1] == ']')
            {
                group = line[1..^1].Trim();
                continue;
            }

            var separator = line.IndexOf('=');
            if (separator <= 0)
                continue;

            var name = line[..separator].Trim();
            var value = line[(separator + 1)..].Trim();

            values[name.Contains('.') ? name : Key(group, name)] = value;

            if (!name.Contains('.'))
                values.TryAdd(name, value);
        }

        return values;
    }

    private static Dictionary<string, string?> ReadStore(string path)
    {
        var values = new Dictionary<string, string?>(StringComparer.Ordinal);

        if (!File.Exists(path))
            return values;

        var root = JsonNode.Parse(File.ReadAllText(path)) as JsonObject;

        if (root?[SETTINGS] is not JsonArray entries)
            return values;

        foreach (var entry in entries.OfType<JsonObject>())
        {
            var name = entry[NAME]?.GetValue<string>();
            if (!string.IsNullOrEmpty(name))
                values[name] = entry[VALUE]?.GetValue<string>();
        }

        return values;
    }

    private static void WriteStore(string path, Dictionary<string, string?> values)
    {
        var entries = new JsonArray();

        foreach (var pair in values.OrderBy(pair => pair.Key, StringComparer.Ordinal))
            entries.Add(new JsonObject { [NAME] = pair.Key, [VALUE] = pair.Value });

        var directory = Path.GetDirectoryName(Path.GetFullPath(path));
        if (!string.IsNullOrEmpty(directory))
            Directory.CreateDirectory(directory);

        var temporary = path + ".tmp";
        File.WriteAllText(temporary, new JsonObject { [SETTINGS] = entries }.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        File.Move(temporary, path, overwrite: true);
    }
}
