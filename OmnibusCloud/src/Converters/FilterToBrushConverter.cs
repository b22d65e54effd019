using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Color = Avalonia.Media.Color;

namespace ObneFen.Cloud.Client.Converters;

/// <summary>
/// Colours a filter chip: the bound value is the active filter, the parameter is "&lt;Filter&gt;:Background" or
/// "&lt;Filter&gt;:Foreground".
/// </summary>
public sealed class FilterToBrushConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var active = value as string ?? string.Empty;
        var parts = (parameter as string ?? string.Empty).Split(':');
        var chip = parts[0];
        var property = parts.Length > 1 ? parts[1] : "Background";

        var isActive = string.Equals(active, chip, StringComparison.OrdinalIgnoreCase);

        return property == "Foreground"
            ? new SolidColorBrush(Color.Parse(isActive ? "#FFFFFFFF" : "#FF5F5E5A"))
            : new SolidColorBrush(Color.Parse(isActive ? "#FF1F1E1B" : "#00FFFFFF"));
    }

    public object ConvertBack(object value, Type targetType, object parameter,
        CultureInfo culture) => throw new NotSupportedException();
}
