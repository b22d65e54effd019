/*
 * Code-behind for a window that turns tap events into command calls on its LoginViewModel data
 * context; a null or other data context makes each handler do nothing.
 */
using Avalonia.Controls;
using Avalonia.Input;
using ObneFen.Cloud.Client.ViewModels;

namespace ObneFen.Cloud.Client.Views;

public partial class LoginWindow : Window
{
    public LoginWindow()
    {
        InitializeComponent();
    }
    
    private void OnAuthOptionsTapped(object? sender, TappedEventArgs e)
    {
        // Runs the advanced auth command only while ShowAuthAdvancedOptions is true; otherwise the
        // tap is ignored.
        if(DataContext is LoginViewModel { ShowAuthAdvancedOptions: true } viewModel)
        {
            viewModel.OpenAdvancedAuthCommand.Execute(null);
        }
    }

    private void OnAppSettingsTapped(object? sender, TappedEventArgs e)
    {
        if(DataContext is LoginViewModel viewModel)
        {
            viewModel.OpenSettingsCommand.Execute(null);
        }
    }

    private void OnExitTapped(object? sender, TappedEventArgs e)
    {
        if(DataContext is LoginViewModel viewModel)
        {
            viewModel.ExitCommand.Execute(null);
        }
    }
}
