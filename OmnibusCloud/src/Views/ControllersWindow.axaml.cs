using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using ObneFen.Cloud.Client.Views.Controls;

namespace ObneFen.Cloud.Client.Views;

/// <summary>
/// Cloud Controllers status window with compact multi-instance layout.
/// </summary>
public partial class ControllersWindow : Window
{
    #region Constructors

    /// <summary>
    /// Sets no DataContext; the caller must assign a ControllersViewModel, which the compiled
    /// bindings expect.
    /// </summary>
    public ControllersWindow()
    {
        // Loads the XAML layout; named controls exist only after this call.
        InitializeComponent();
    }

    #endregion
}
