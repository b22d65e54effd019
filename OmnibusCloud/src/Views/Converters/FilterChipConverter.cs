using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Color = Avalonia.Media.Color;

namespace ObneFen.Cloud.Client.Views.Converters;

/// <summary>
/// Returns a highlighted brush when the bound filter value matches the configured OS key.
/// Parameter format: "&lt;OsKey&gt;|&lt;ColorProperty&gt;"
/// where ColorProperty is "Background" or "Border".
/// </summary>
public sealed class FilterChipConverter : IValueConverter
{
    public static readonly FilterChipConverter Instance = new();

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var filterValue = value as string ?? string.Empty;
        // A missing parameter splits into a single empty key, so the chip is active only when the
        // bound value is also empty or null.
        var parts       = (parameter as string ?? string.Empty).Split('|');
        var osKey       = parts.Length > 0 ? parts[0] : string.Empty;
        // Without a "|Border" suffix the background brush is returned, so any other property name
        // also gets a background.
        var property    = parts.Length > 1 ? parts[1] : "Background";

        // Ordinal comparison makes the match case-sensitive, so "Windows" and "windows" are
        // different keys.
        var isActive = string.Equals(filterValue, osKey, StringComparison.Ordinal);

        return property == "Border"
            ? new SolidColorBrush(Color.Parse(isActive ? "#A78BFA" : "#30363D"), 1.0)
            : new SolidColorBrush(Color.Parse(isActive ? "#381A0333" : "#161B22"), 1.0);
    }

    public object ConvertBack(object value, Type targetType, object parameter,
        CultureInfo culture) => throw new NotSupportedException();
}
