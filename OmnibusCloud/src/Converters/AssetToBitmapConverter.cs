using System;
using System.Globalization;
using System.IO;
using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;
using ObneFen.Cloud.Client.Views.Converters;

namespace ObneFen.Cloud.Client.Converters;

/// <summary>
/// Converts an image reference to a Bitmap: a file path (or file:// URI) is read from disk, anything else (an
/// avares:// asset) goes to <see cref="UriBitmapConverter"/>. Returns null for blank values and images that cannot be loaded.
/// </summary>
public sealed class AssetToBitmapConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is string text)
        {
            string path = Uri.TryCreate(text, UriKind.Absolute, out var uri) && uri.IsFile ? uri.LocalPath : text;

            if (File.Exists(path))
            {
                try
                {
                    return new Bitmap(path);
                }
                catch
                {
                    return null;
                }
            }
        }

        return UriBitmapConverter.Instance.Convert(value, targetType, parameter, culture);
    }

    public object ConvertBack(object value, Type targetType, object parameter,
        CultureInfo culture) => throw new NotSupportedException();
}
