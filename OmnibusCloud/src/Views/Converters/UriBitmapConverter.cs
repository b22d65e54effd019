using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace ObneFen.Cloud.Client.Views.Converters;

/// <summary>
/// Converts a URI string to a Bitmap loaded through Avalonia's asset loader
/// (avares:// embedded assets).
/// Returns null for URIs the asset loader cannot open and for unparseable strings.
/// </summary>
public sealed class UriBitmapConverter : IValueConverter
{
    public static readonly UriBitmapConverter Instance = new();

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Null, non-string and blank values produce no image rather than an exception.
        if (value is not string uriString || string.IsNullOrWhiteSpace(uriString))
            return null;

        if (!Uri.TryCreate(uriString, UriKind.Absolute, out var uri))
            return null;

        // Any failure to open or decode the asset yields null, so a missing image leaves the
        // control empty instead of breaking the binding.
        try
        {
            using var stream = AssetLoader.Open(uri);
            return new Bitmap(stream);
        }
        catch
        {
            return null;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter,
        CultureInfo culture) => throw new NotSupportedException();
}
