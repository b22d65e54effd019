/*
 * Window caption strip for Avalonia with a bindable title (empty by default) and a boolean
 * ShowMaximize property (true by default). Its handlers act on the Window hosting the control,
 * which is looked up again on each call. A left-button press starts a native move drag, and the
 * other handlers minimize, toggle maximize or close that window. When the control is not inside a
 * Window, every handler does nothing.
 */
namespace ObneFen.Cloud.Client.Views.Controls;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

public partial class TitleBar : UserControl
{
    public static readonly StyledProperty<string> TitleProperty =
        AvaloniaProperty.Register<TitleBar, string>(nameof(Title), string.Empty);

    public static readonly StyledProperty<bool> ShowMaximizeProperty =
        AvaloniaProperty.Register<TitleBar, bool>(nameof(ShowMaximize), true);

    public TitleBar()
    {
        InitializeComponent();
    }

    public string Title
    {
        get => GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public bool ShowMaximize
    {
        get => GetValue(ShowMaximizeProperty);
        set => SetValue(ShowMaximizeProperty, value);
    }

    /// <summary>
    /// Looked up on each access rather than cached, so it follows the current host; null when the
    /// top level is not a Window.
    /// </summary>
    private Window? Owner => TopLevel.GetTopLevel(this) as Window;

    private void OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Only the left button begins a drag; presses with other buttons are ignored.
        if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
        {
            Owner?.BeginMoveDrag(e);
        }
    }

    private void OnMinimize(object? sender, RoutedEventArgs e)
    {
        if (Owner is { } owner)
        {
            owner.WindowState = WindowState.Minimized;
        }
    }

    private void OnMaximize(object? sender, RoutedEventArgs e)
    {
        if (Owner is { } owner)
        {
            // A Maximized window returns to Normal, and a Normal or Minimized window becomes
            // Maximized.
            owner.WindowState = owner.WindowState == WindowState.Maximized
                ? WindowState.Normal
                : WindowState.Maximized;
        }
    }

    private void OnClose(object? sender, RoutedEventArgs e)
    {
        Owner?.Close();
    }
}
