/*
 * Maps a BenchmarkStatus to one visual property, chosen by the binding's converter parameter.
 * "Background" and "Border" give a SolidColorBrush parsed from a per-status hex string, and "Icon"
 * gives a StreamGeometry from OmnibusIcons. Any other parameter, or a value that is not a
 * BenchmarkStatus, gives null. Conversion is one-way, so ConvertBack throws.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;
using ObneFen.Cloud.Client.ViewModels;
using ObneFen.Cloud.Client.Ui.Icons;
using Color = Avalonia.Media.Color;

namespace ObneFen.Cloud.Client.Views.Converters;

public sealed class BenchmarkStatusConverter : IValueConverter
{
    public static readonly BenchmarkStatusConverter Instance = new();

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Null or any non-status value returns null before the parameter is even read.
        if (value is not BenchmarkStatus status)
            return null;

        // The parameter match is exact and case-sensitive, and a null or non-string parameter
        // falls to the null arm.
        return (parameter as string) switch
        {
            "Background" => new SolidColorBrush(
                Color.Parse(GetBackground(status)), 1.0),

            "Border" => new SolidColorBrush(
                Color.Parse(GetBorder(status)), 1.0),

            "Icon" => GetIcon(status),

            _ => null
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter,
        CultureInfo culture) => throw new NotSupportedException();

    private static string GetBackground(BenchmarkStatus status) => status switch
    {
        BenchmarkStatus.Completed  => "#1A0D1E1A",
        BenchmarkStatus.Running    => "#1A0A1A2E",
        BenchmarkStatus.Failed     => "#1A1E0D0D",
        _                          => "#1A0F1117"
    };

    private static string GetBorder(BenchmarkStatus status) => status switch
    {
        BenchmarkStatus.Completed  => "#4D34D399",
        BenchmarkStatus.Running    => "#4DA78BFA",
        BenchmarkStatus.Failed     => "#4DF87171",
        _                          => "#30363D"
    };

    /// <summary>
    /// Pending and WaitingForWindow share the clock icon. Any status not listed here, including
    /// values outside the named ones, gets the controller icon.
    /// </summary>
    private static StreamGeometry GetIcon(BenchmarkStatus status) => status switch
    {
        BenchmarkStatus.Completed               => OmnibusIcons.CHECK,
        BenchmarkStatus.Running                 => OmnibusIcons.LOADER,
        BenchmarkStatus.Failed                  => OmnibusIcons.ALERT,
        BenchmarkStatus.Pending
            or BenchmarkStatus.WaitingForWindow => OmnibusIcons.CLOCK,
        _                                       => OmnibusIcons.CONTROLLER
    };
}
