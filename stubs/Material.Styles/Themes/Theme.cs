// Material.Styles stand-in: a small local replacement for the Material theme library the client names
// (not obtainable here). Only the members the client calls. A theme is a base (light/dark) plus two colours.
using Avalonia.Media;

namespace Material.Styles.Themes;

/// <summary>A colour theme: background and foreground of its base, with a primary and a secondary colour.</summary>
public sealed class Theme
{
    private Theme(bool isDark, Color background, Color foreground, Color primary, Color secondary)
    {
        IsDark = isDark;
        Background = background;
        Foreground = foreground;
        Primary = primary;
        Secondary = secondary;
    }

    /// <summary>The light base theme.</summary>
    public static Theme Light { get; } = new(false, Colors.White, Color.Parse("#DD000000"), Color.Parse("#FF6200EE"), Color.Parse("#FF03DAC6"));

    public bool IsDark { get; }
    public Color Background { get; }
    public Color Foreground { get; }
    public Color Primary { get; }
    public Color Secondary { get; }

    /// <summary>Creates a theme on the base of <paramref name="baseTheme"/> with the given colours.</summary>
    public static Theme Create(Theme baseTheme, Color primary, Color secondary)
        => new(baseTheme.IsDark, baseTheme.Background, baseTheme.Foreground, primary, secondary);
}
