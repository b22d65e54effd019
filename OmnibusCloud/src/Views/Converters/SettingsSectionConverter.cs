/*
 * Compares the bound current section name with the section named before the '|' in the parameter,
 * using ordinal comparison. With a Background, Border or Foreground suffix it returns a brush in
 * the active or inactive colour. With no suffix, or any other suffix, it returns the boolean match
 * itself.
 */
using System;
using System.Globalization;
using Avalonia.Media;
using Avalonia.Data.Converters;
using Color = Avalonia.Media.Color;

namespace ObneFen.Cloud.Client.Views.Converters;

/// <summary>
/// Converts the current section string to a Boolean (for visibility)
/// or to a Brush (for tab highlight).
/// Parameter format for Brush: "SectionName|BrushType" (Background | Border | Foreground).
/// </summary>
public sealed class SettingsSectionConverter : IValueConverter
{
    #region Properties

    public static readonly SettingsSectionConverter Instance = new();

    #endregion

    #region IValueConverter

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var current = value as string ?? string.Empty;
        var parts   = (parameter as string ?? string.Empty).Split('|');

        var expected  = parts.Length > 0 ? parts[0] : string.Empty;
        var brushType = parts.Length > 1 ? parts[1] : string.Empty;

        // A null value and a missing parameter both become empty strings, so a null section with
        // parameter "|Border" counts as active.
        var isActive  = string.Equals(current, expected, StringComparison.Ordinal);

        // For example, value "General" with "General|Foreground" gives the active foreground
        // brush, while "General" alone returns true.
        return brushType switch
        {
            "Background" => new SolidColorBrush(
                Color.Parse(isActive ? "#381A0333" : "#161B22"), 1.0),

            "Border" => new SolidColorBrush(
                Color.Parse(isActive ? "#A78BFA" : "#30363D"), 1.0),

            "Foreground" => new SolidColorBrush(
                Color.Parse(isActive ? "#4ADE80" : "#8B949E"), 1.0),

            _ => isActive
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();

    #endregion
}
