using System;
using System.Globalization;
using System.IO;
using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;
using ObneFen.Cloud.Client.Views.Converters;

namespace ObneFen.Cloud.Client.Converters;

/// <summary>
/// Converts an image reference to a Bitmap: avares:// assets go through <see cref="UriBitmapConverter"/>, a file path is
/// read from disk. Returns null for blank values and images that cannot be loaded.
/// </summary>
public sealed class AssetToBitmapConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not string text || string.IsNullOrWhiteSpace(text))
            return null;

        if (text.StartsWith("avares://", StringComparison.OrdinalIgnoreCase))
            return UriBitmapConverter.Instance.Convert(text, targetType, parameter, culture);

        try
        {
            string path = Uri.TryCreate(text, UriKind.Absolute, out var uri) && uri.IsFile ? uri.LocalPath : text;

            return File.Exists(path) ? new Bitmap(path) : null;
        }
        catch
        {
            return null;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter,
        CultureInfo culture) => throw new NotSupportedException();
}
