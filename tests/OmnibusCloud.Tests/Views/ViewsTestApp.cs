using Avalonia;
using Avalonia.Headless;
using Avalonia.Themes.Fluent;
using DialogHostAvalonia;
using Material.Styles.Themes;

namespace OmnibusCloud.Tests.Views;

/// <summary>
/// The application the window tests run under: the Fluent theme, the Material stand-in and
/// DialogHost's styles, on Avalonia's headless platform. One UI thread serves every test.
/// </summary>
public sealed class ViewsTestApp : Application
{
    public static readonly HeadlessUnitTestSession Session =
        HeadlessUnitTestSession.StartNew(typeof(ViewsTestApp), AvaloniaTestIsolationLevel.PerTest);

    public override void Initialize()
    {
        Styles.Add(new FluentTheme());
        Styles.Add(new MaterialThemeBase());
        Styles.Add(new DialogHostStyles());
    }

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<ViewsTestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    /// <summary>Runs <paramref name="test"/> on the UI thread.</summary>
    public static Task Run(Func<Task> test)
        => Session.Dispatch(async () => { await test(); return true; }, CancellationToken.None);
}
