// Material.Styles stand-in: a small local replacement for the Material theme library the client names
// (not obtainable here). The theme sits in Application.Styles; setting CurrentTheme publishes its primary
// colour as the accent colour the base theme reads.
using Avalonia;
using Avalonia.Styling;

namespace Material.Styles.Themes;

/// <summary>Styles that carry the current Material theme as resources.</summary>
public class MaterialThemeBase : Avalonia.Styling.Styles
{
    private Theme currentTheme = Theme.Light;

    public MaterialThemeBase()
    {
        Apply(currentTheme);
    }

    /// <summary>The theme in force; setting it rewrites the theme resources.</summary>
    public Theme CurrentTheme
    {
        get => currentTheme;
        set
        {
            currentTheme = value ?? throw new ArgumentNullException(nameof(value));
            Apply(currentTheme);
        }
    }

    private void Apply(Theme theme)
    {
        Resources["SystemAccentColor"] = theme.Primary;
    }
}

public static class MaterialThemeExtensions
{
    /// <summary>Finds the Material theme of type <typeparamref name="T"/> among the application's styles.</summary>
    /// <exception cref="InvalidOperationException">No such theme is in the application's styles.</exception>
    public static T LocateMaterialTheme<T>(this Application application) where T : MaterialThemeBase
    {
        foreach (IStyle style in application.Styles)
        {
            if (style is T theme)
                return theme;
        }

        throw new InvalidOperationException($"No {typeof(T).Name} in Application.Styles.");
    }
}
