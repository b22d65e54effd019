// Material.Styles stand-in: a small local replacement for the Material theme library the client names
// (not obtainable here). Only the members the client calls. A theme carries the one colour that takes
// effect here: its primary colour, which becomes the base theme's accent.
using Avalonia.Media;

namespace Material.Styles.Themes;

/// <summary>A colour theme, by its primary colour.</summary>
public sealed class Theme
{
    private Theme(Color primary)
    {
        Primary = primary;
    }

    /// <summary>The light base theme.</summary>
    public static Theme Light { get; } = new(Color.Parse("#FF6200EE"));

    public Color Primary { get; }

    /// <summary>
    /// Creates a theme with the given colours; only the light base exists here and nothing reads a secondary
    /// colour, so <paramref name="baseTheme"/> and <paramref name="secondary"/> add nothing.
    /// </summary>
    public static Theme Create(Theme baseTheme, Color primary, Color secondary) => new(primary);
}
