/*
 * Settings window click handlers let the user pick folders for the controller storage path and the
 * activity temporary directory, and write the chosen local path back to the SettingsViewModel set
 * as DataContext. A helper copies text to the clipboard. Both pickers start at the current path
 * when one is set, take the first selected folder, and leave the setting unchanged on cancel or
 * when the folder has no local path.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using ObneFen.Cloud.Client.Interfaces;
using ObneFen.Cloud.Client.ViewModels;

namespace ObneFen.Cloud.Client.Views;

public partial class SettingsWindow : Window
{
    private async void OnBrowseControllerStorageClick(object? sender, RoutedEventArgs args)
    {
        if (DataContext is not SettingsViewModel viewModel)
            return;

        FolderPickerOpenOptions options = new FolderPickerOpenOptions
        {
            Title = "Select storage folder",
            AllowMultiple = false
        };

        if (!string.IsNullOrWhiteSpace(viewModel.ControllerStoragePath))
        {
            // If the stored path cannot be resolved, the lookup gives null and the picker opens at
            // its default location.
            options.SuggestedStartLocation = await StorageProvider
                .TryGetFolderFromPathAsync(viewModel.ControllerStoragePath);
        }

        // Cancelling yields an empty list, so FirstOrDefault returns null.
        IStorageFolder? folder = (await StorageProvider.OpenFolderPickerAsync(options))
            .FirstOrDefault();
        // TryGetLocalPath gives null for folders not backed by the local file system.
        string? path = folder?.TryGetLocalPath();

        if (null != path && !string.IsNullOrWhiteSpace(path))
            viewModel.ControllerStoragePath = path;
    }

    private async void OnBrowseActivityTempDirectoryClick(object? sender, RoutedEventArgs args)
    {
        if (DataContext is not SettingsViewModel viewModel)
            return;

        FolderPickerOpenOptions options = new FolderPickerOpenOptions
        {
            Title = "Select activity temporary directory",
            AllowMultiple = false
        };

        if (!string.IsNullOrWhiteSpace(viewModel.ActivityTempDirectory))
        {
            options.SuggestedStartLocation = await StorageProvider
                .TryGetFolderFromPathAsync(viewModel.ActivityTempDirectory);
        }

        IStorageFolder? folder = (await StorageProvider.OpenFolderPickerAsync(options))
            .FirstOrDefault();
        string? path = folder?.TryGetLocalPath();

        if (null != path && !string.IsNullOrWhiteSpace(path))
            viewModel.ActivityTempDirectory = path;
    }

    private async void CopyToClipboard(string? text)
    {
        // Empty text is skipped, so the clipboard keeps its current contents.
        if (null == Clipboard || string.IsNullOrEmpty(text))
            return;

        await Clipboard.SetTextAsync(text);
    }
}
