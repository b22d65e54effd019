using Avalonia.Controls;
using ObneFen.Cloud.Client.ViewModels;

namespace ObneFen.Cloud.Client.Views;

/// <summary>
/// Dialog window for the optional advanced auth (service account) upload.
/// </summary>
public partial class AdvancedAuthDialog : Window
{
    /// <summary>
    /// Initializes the dialog and binds the close request to the window.
    /// </summary>
    public AdvancedAuthDialog()
    {
        // Must run first so the XAML-defined controls exist before the DataContext handler is
        // attached.
        InitializeComponent();

        // Subscribes on every DataContext change and never unsubscribes, so a replaced view model
        // can still close this window when it raises RequestClose.
        DataContextChanged += (_, _) =>
        {
            if (DataContext is AdvancedAuthDialogViewModel viewModel)
                viewModel.RequestClose += () => Close(viewModel.DialogResult);
        };
    }
}
