/*
 * Code-behind for a settings window that carries out folder picking and clipboard copying when its
 * SettingsViewModel raises requests for them. Each time the data context changes, the window
 * detaches its handlers from the previous view model and attaches them to the new one, so only the
 * current view model's requests are served. A picked folder is turned into a local path and passed
 * back through the view model's Select methods. SetSaveStatus lets callers show a save result.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Platform.Storage;
using ObneFen.Cloud.Client.ViewModels;
using ObneFen.Common.Settings;

namespace ObneFen.Cloud.Client.Views;

/// <summary>
/// Settings window with tabbed layout for various configuration sections.
/// </summary>
public partial class SettingsWindow : Window
{
    // ========================================
    // Fields
    // ========================================

    private SettingsViewModel? _viewModel;

    // ========================================
    // Constructors
    // ========================================

    /// <summary>Creates a new instance of <see cref="SettingsWindow"/>.</summary>
    public SettingsWindow()
    {
        InitializeComponent();
    }

    // ========================================
    // Methods
    // ========================================

    /// <summary>Shows a save outcome such as "Settings saved." under the buttons.</summary>
    public void SetSaveStatus(string status)
    {
        SaveStatusText.Text = status;
    }

    // ========================================
    // Overrides
    // ========================================

    /// <inheritdoc />
    protected override void OnDataContextChanged(EventArgs e)
    {
        // Detaching from the previous view model first stops it from opening dialogs in this
        // window, and avoids doubled handlers if the same instance is assigned again.
        if (_viewModel != null)
        {
            _viewModel.BrowseControllerStoragePathRequested -= OnBrowseControllerStoragePath;
            _viewModel.BrowseActivityTempDirectoryRequested -= OnBrowseActivityTempDirectory;
            _viewModel.CopyTextRequested -= OnCopyText;
        }

        // A DataContext of any other type gives null, which leaves the window with no
        // subscriptions.
        _viewModel = DataContext as SettingsViewModel;

        if (_viewModel != null)
        {
            _viewModel.BrowseControllerStoragePathRequested += OnBrowseControllerStoragePath;
            _viewModel.BrowseActivityTempDirectoryRequested += OnBrowseActivityTempDirectory;
            _viewModel.CopyTextRequested += OnCopyText;
        }

        base.OnDataContextChanged(e);
    }

    // ========================================
    // Handlers
    // ========================================

    private async void OnBrowseControllerStoragePath()
    {
        DebugLogger.LogToggle("Browse_Click", "SettingsWindow.cs", nameof(OnBrowseControllerStoragePath));

        // Cancelling the picker returns an empty list, so the view model is not called.
        var folder = await StorageProvider.OpenFolderPickerAsync(new Avalonia.Platform.Storage.FolderPickerOpenOptions
        {
            Title = "Select Controller Storage Path",
            AllowMultiple = false
        });

        if (folder.Count > 0)
        {
            // Folders with no file-system path give null here, and such picks are ignored.
            var path = folder[0].TryGetLocalPath();

            // The null-conditional call covers a data context that changed or was cleared while
            // the picker was open.
            if (path != null)
                _viewModel?.SelectControllerStoragePath(path);
        }
    }

    private async void OnBrowseActivityTempDirectory()
    {
        DebugLogger.LogToggle("Browse_Click", "SettingsWindow.cs", nameof(OnBrowseActivityTempDirectory));

        var folder = await StorageProvider.OpenFolderPickerAsync(new Avalonia.Platform.Storage.FolderPickerOpenOptions
        {
            Title = "Select Activity Temp Directory",
            AllowMultiple = false
        });

        // Same handling as the controller storage path: an empty or cancelled pick does nothing.
        if (folder.Count > 0)
        {
            var path = folder[0].TryGetLocalPath();

            if (path != null)
                _viewModel?.SelectActivityTempDirectory(path);
        }
    }

    private async void OnCopyText(string text)
    {
        // With no top-level, such as a detached window, the copy request is silently skipped.
        var clipboard = GetTopLevel(this)?.Clipboard;

        if (clipboard is not null)
            await clipboard.SetTextAsync(text);
    }
}
