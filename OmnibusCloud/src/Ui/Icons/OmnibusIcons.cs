using Avalonia.Media;
using Material.Icons;

namespace ObneFen.Cloud.Client.Ui.Icons;

/// <summary>
/// Icon geometries the views draw with <c>PathIcon</c>; the path data comes from the Material Design icon set.
/// </summary>
public static class OmnibusIcons
{
    public static StreamGeometry REFRESH { get; } = Create(MaterialIconKind.Refresh);
    public static StreamGeometry PLAY { get; } = Create(MaterialIconKind.Play);
    public static StreamGeometry SEARCH { get; } = Create(MaterialIconKind.Magnify);
    public static StreamGeometry SETTINGS { get; } = Create(MaterialIconKind.Cog);
    public static StreamGeometry LOGOUT { get; } = Create(MaterialIconKind.Logout);
    public static StreamGeometry EXTERNAL_LINK { get; } = Create(MaterialIconKind.OpenInNew);
    public static StreamGeometry SHIELD_LOCK { get; } = Create(MaterialIconKind.ShieldLock);
    public static StreamGeometry WINDOW_MINIMIZE { get; } = Create(MaterialIconKind.WindowMinimize);
    public static StreamGeometry WINDOW_MAXIMIZE { get; } = Create(MaterialIconKind.WindowMaximize);
    public static StreamGeometry WINDOW_CLOSE { get; } = Create(MaterialIconKind.WindowClose);
    public static StreamGeometry CHECK { get; } = Create(MaterialIconKind.Check);
    public static StreamGeometry LOADER { get; } = Create(MaterialIconKind.Loading);
    public static StreamGeometry ALERT { get; } = Create(MaterialIconKind.Alert);
    public static StreamGeometry CLOCK { get; } = Create(MaterialIconKind.ClockOutline);
    public static StreamGeometry CONTROLLER { get; } = Create(MaterialIconKind.Puzzle);

    private static StreamGeometry Create(MaterialIconKind kind) => StreamGeometry.Parse(MaterialIconDataProvider.GetData(kind));
}
