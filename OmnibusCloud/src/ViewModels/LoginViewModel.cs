/*
 * Drives the login screen. It fills its bindable fields from ApplicationVm settings and the
 * startup registration service, starts an interactive session through the runtime host, and copies
 * runtime and connection state into display text. Every property change goes through one
 * PropertyChanged handler, which recomputes IdentityHost, CanLogin and the button text, and saves
 * the start-with-session option. The isUpdatingStartupOption flag keeps programmatic writes of
 * that option from being saved back. AttachRuntimeHost has to be called after construction before
 * runtime state reaches the view, and the exit, advanced-auth and settings requests are passed out
 * as events.
 */
using Avalonia.Controls;
using ObneFen.Cloud.Client.Interfaces;
using ObneFen.Cloud.Client.Platform.Startup;
using ObneFen.Cloud.Client.Runtime;
using ObneFen.Cloud.Client.Update;
using ObneFen.Cloud.Client.Views;

using ObneFen.Common.Aspects;
using ObneFen.Common.MVVM.Commands;
using ObneFen.Common.MVVM.ViewModels;

using System;
using System.ComponentModel;

namespace ObneFen.Cloud.Client.ViewModels
{
    /// <summary>
    /// ViewModel for the login window.
    /// Handles authentication through the hosting <see cref="ClientRuntimeHost"/>.
    /// </summary>
    public class LoginViewModel : ViewModelBase<ApplicationViewModel>
    {
        
        /// <summary>
        /// True only while StartWithUserSession is assigned from settings or from the registration
        /// service, so OnPropertyChanged skips UpdateAutoLaunch and does not save or re-register a
        /// value that was just read.
        /// </summary>
        private bool isUpdatingStartupOption;

        #region Constructor
        public LoginViewModel(ApplicationViewModel applicationVm) : base(applicationVm)
        {
            InitializeData();
            InitializeCommand();
            InitializeEvents();
            // InitializeData runs before the PropertyChanged handler is subscribed, so nothing has
            // computed CanLogin yet; this call does it once, e.g. an empty IdentityUrl gives
            // CanLogin false and a disabled Login command.
            UpdateCanLogin();
        }
        #endregion

        #region Methods - initialization

        private void InitializeData()
        {
            // Null settings become empty strings, so the whitespace checks in UpdateCanLogin and
            // ExtractHostForDisplay treat a missing URL as blank.
            IdentityUrl = ApplicationVm.Settings.IdentityUrl ?? string.Empty;
            ServerUrl = ApplicationVm.Settings.ServerUrl ?? string.Empty;
            StatusMessage = string.Empty;
            LoginButtonText = "Login";
            BrandName = ApplicationVm.Settings.BrandName ?? "Cloud Client";
            BrandTagline = ApplicationVm.Settings.BrandTagline ?? string.Empty;
            BrandSubtitle = ApplicationVm.Settings.BrandSubtitle ?? string.Empty;
            BrandLogoPath = ApplicationVm.Settings.BrandLogoPath ?? string.Empty;
            ShowAuthAdvancedOptions = ApplicationVm.Settings.ShowAuthAdvancedOptions;
            var registrationService = ApplicationVm.StartupRegistrationService;
            CanConfigureStartupRegistration = registrationService.IsSupported;
            // The checkbox starts from the saved setting rather than the live registration;
            // RefreshStartupRegistrationState replaces it with the actual registration where that
            // is supported.
            isUpdatingStartupOption = true;
            StartWithUserSession = ApplicationVm.Settings.StartWithUserSession;
            isUpdatingStartupOption = false;
            // Runs after both CanConfigureStartupRegistration and StartWithUserSession are set,
            // because the status text depends on both.
            UpdateStartupOptionStatusText();
            // Called directly because the handler that normally keeps IdentityHost in sync is not
            // subscribed yet.
            UpdateIdentityHost();
        }

        private void InitializeCommand()
        {
            // Login is enabled only while CanLogin is true; UpdateCanLogin raises
            // CanExecuteChanged so the button follows it.
            LoginCommand = new RelayCommand(ExecuteLogin, CanExecuteLogin);
            ExitCommand = new RelayCommand(ExecuteExit);
            // ShowAuthAdvancedOptions is set only in InitializeData, so this command's enabled
            // state is fixed once the view-model is built.
            OpenAdvancedAuthCommand = new RelayCommand(ExecuteOpenAdvancedAuth, CanExecuteOpenAdvancedAuth);
            OpenSettingsCommand = new RelayCommand(ExecuteOpenSettings);
        }

        private void InitializeEvents()
        {
            PropertyChanged += OnPropertyChanged;
        }

        #endregion

        #region Methods - runtime

        /// <summary>
        /// Subscribes to authentication state from <see cref="ClientRuntimeHost"/>.
        /// Should be called after control is ready to receive state changes.
        /// </summary>
        internal void AttachRuntimeHost()
        {
            // Subscribing before reading the current state means no change can be missed between
            // the read and the subscription.
            ApplicationVm.RuntimeHost.StateChanged += OnRuntimeStateChanged;
            ApplicationVm.RuntimeHost.ConnectionStateChanged += OnConnectionStateChanged;
            UpdateConnectionDiagnostics();
            // Pushes the host's present state through the normal handler, so the view does not
            // wait for the next transition to show it.
            OnRuntimeStateChanged(ApplicationVm.RuntimeHost.State);
        }

        #endregion

        #region Commands

        /// <summary>
        /// Setting IsLoggingIn runs UpdateCanLogin through the handler, which disables the command
        /// and shows "Logging in...", so a second click cannot start another session.
        /// </summary>
        private async void ExecuteLogin(object? _)
        {
            IsLoggingIn = true;
            StatusMessage = "Opening browser for login...";

            try
            {
                // Uses the URLs as currently bound, including any override applied by
                // OnUrlsOverriddenByAdvancedDialog.
                var result = await ApplicationVm.RuntimeHost.StartInteractiveSessionAsync(
                    ServerUrl,
                    IdentityUrl);

                // Any result other than Started is reported as the same failure text; success
                // clears the message.
                StatusMessage = result == ClientInteractiveSessionResult.Started
                    ? string.Empty
                    : "Authentication failed. Check server URL and try again.";
            }
            catch (Exception ex)
            {
                // Because the method is async void, the exception is caught here, shown to the
                // user and logged rather than escaping.
                StatusMessage = $"Login error: {ex.Message}";
                ApplicationVm.Logger.Error(ex, "[Login] Unexpected login error");
            }
            finally
            {
                // Runs on success, failure and exception alike, so the command is re-enabled and
                // the button text is reset in every case.
                IsLoggingIn = false;
            }
        }

        private bool CanExecuteLogin(object? _)
        {
            return CanLogin;
        }

        private void ExecuteExit(object? _)
        {
            // With no subscriber the invoke does nothing.
            RequestExit?.Invoke();
        }

        private void ExecuteOpenAdvancedAuth(object? _)
        {
            RequestOpenAdvancedAuth?.Invoke();
        }

        private bool CanExecuteOpenAdvancedAuth(object? _)
        {
            return ShowAuthAdvancedOptions;
        }

        private void ExecuteOpenSettings(object? _)
        {
            RequestOpenSettings?.Invoke();
        }

        public event Action? RequestExit;

        public event Action? RequestOpenAdvancedAuth;

        public event Action? RequestOpenSettings;

        /// <summary>
        /// Called by <see cref="AdvancedAuthDialog"/> after a temporary URL override has
        /// been written to <see cref="Configuration.CloudClientSettings"/> so this view-model can refresh
        /// <see cref="IdentityHost"/> and re-evaluate <see cref="CanLogin"/> without losing
        /// in-flight state.
        /// </summary>
        public void OnUrlsOverriddenByAdvancedDialog()
        {
            // These assignments go through OnPropertyChanged, so CanLogin is re-evaluated for the
            // new URLs.
            IdentityUrl = ApplicationVm.Settings.IdentityUrl ?? string.Empty;
            ServerUrl = ApplicationVm.Settings.ServerUrl ?? string.Empty;
            UpdateIdentityHost();
        }

        private void UpdateIdentityHost()
        {
            IdentityHost = ExtractHostForDisplay(IdentityUrl);
        }

        private static string ExtractHostForDisplay(string? url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return string.Empty;
            }

            return Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.Host : url;
        }

        private void UpdateAutoLaunch()
        {
            try
            {
                // The choice is saved before registration is attempted, so it stays saved even if
                // TrySet throws.
                ApplicationVm.Settings.StartWithUserSession = StartWithUserSession;
                ApplicationVm.SettingsManager.Save();

                var result = StartupRegistration.TrySet(
                    ApplicationVm.StartupRegistrationService,
                    StartWithUserSession);
                // A non-null result from TrySet is shown as the status text; null falls back to
                // "Enabled" or "Disabled".
                StartupRegistrationStatusText = result ?? FormatStartupState(StartWithUserSession);
            }
            catch (Exception ex)
            {
                ApplicationVm.Logger.Error(ex, "[Login] Failed to update startup registration setting");
                // The exception text replaces the state label so the user sees why the change did
                // not apply.
                StartupRegistrationStatusText = ex.Message;
            }
        }

        public void RefreshStartupRegistrationState()
        {
            var registrationService = ApplicationVm.StartupRegistrationService;
            CanConfigureStartupRegistration = registrationService.IsSupported;

            isUpdatingStartupOption = true;
            // Where registration is supported, the real registered state wins over the saved
            // setting; the guard around this keeps the value from being saved back.
            StartWithUserSession = registrationService.IsSupported
                ? registrationService.IsRegistered()
                : ApplicationVm.Settings.StartWithUserSession;
            isUpdatingStartupOption = false;

            UpdateStartupOptionStatusText();
        }

        private void UpdateStartupOptionStatusText()
        {
            // When registration cannot be configured, the fixed message is shown whatever the
            // checkbox holds.
            StartupRegistrationStatusText = CanConfigureStartupRegistration
                ? FormatStartupState(StartWithUserSession)
                : "Management script required";
        }

        private static string FormatStartupState(bool isEnabled)
        {
            return isEnabled ? "Enabled" : "Disabled";
        }

        #endregion

        #region Methods - events

        private void OnRuntimeStateChanged(ClientRuntimeHostState state)
        {
            RuntimeState = state;
            // The text comes from the host rather than from the state argument.
            RuntimeStateText = ApplicationVm.RuntimeHost.StateText;
            UpdateConnectionDiagnostics();

            // Only this state writes a message; every other state leaves StatusMessage as it was.
            if (state == ClientRuntimeHostState.InteractiveLoginInProgress)
            {
                StatusMessage = "Opening browser for login...";
            }
        }
        private void UpdateCanLogin()
        {
            CanLogin = !IsLoggingIn
                && !string.IsNullOrWhiteSpace(IdentityUrl)
                && !string.IsNullOrWhiteSpace(ServerUrl);

            LoginButtonText = IsLoggingIn ? "Logging in..." : "Login";
            // CanLogin has no change notification, so this is how the bound button learns about
            // the new value.
            LoginCommand?.RaiseCanExecuteChanged();
        }

        private void UpdateConnectionDiagnostics()
        {
            // The null-conditional reads fall back to "Unknown" for the connection and "None" for
            // a blank failure text.
            ConnectionStateText = ApplicationVm.RuntimeHost?.ConnectionStateText ?? "Unknown";
            LastFailureText = string.IsNullOrWhiteSpace(ApplicationVm.RuntimeHost?.LastFailureText)
                ? "None"
                : ApplicationVm.RuntimeHost.LastFailureText;
        }

        private void OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // IdentityHost is refreshed on every IdentityUrl change, including changes typed by
            // the user.
            if (e.PropertyName == nameof(IdentityUrl))
            {
                UpdateIdentityHost();
            }

            if (e.PropertyName == nameof(IdentityUrl)
                || e.PropertyName == nameof(ServerUrl)
                || e.PropertyName == nameof(IsLoggingIn))
            {
                UpdateCanLogin();
            }

            // Only changes made while the guard is off, such as user toggles, are saved and
            // re-registered.
            if (e.PropertyName == nameof(StartWithUserSession) && !isUpdatingStartupOption)
            {
                UpdateAutoLaunch();
            }
        }

        /// <summary>
        /// The state argument is not used; the diagnostics are re-read from the host.
        /// </summary>
        private void OnConnectionStateChanged(
            ObneFen.Communication.Client.Reconnection.ReconnectionState state)
        {
            UpdateConnectionDiagnostics();
        }

        #endregion

        #region Bindable Properties

        [Notify] public string IdentityUrl { get; set; } = string.Empty;
        [Notify] public string ServerUrl { get; set; } = string.Empty;
        [Notify] public string StatusMessage { get; set; } = string.Empty;
        [Notify] public bool IsLoggingIn { get; set; }
        [Notify] public string LoginButtonText { get; private set; } = "Login";
        [Notify] public ClientRuntimeHostState RuntimeState { get; private set; }
        [Notify] public string RuntimeStateText { get; private set; } = string.Empty;
        [Notify] public string ConnectionStateText { get; private set; } = "Unknown";
        [Notify] public string LastFailureText { get; private set; } = "None";
        /// <summary>
        /// Has no Notify; the view sees changes through LoginCommand's CanExecute instead.
        /// </summary>
        public bool CanLogin { get; private set; }

        [Notify] public string BrandName { get; private set; } = string.Empty;
        [Notify] public string BrandTagline { get; private set; } = string.Empty;
        [Notify] public string BrandSubtitle { get; private set; } = string.Empty;
        [Notify] public string BrandLogoPath { get; private set; } = string.Empty;
        /// <summary>
        /// Built on every read from the current year and BrandName, e.g. "© &lt;year&gt; Cloud
        /// Client" when no brand is configured.
        /// </summary>
        public string Copyright => $"\u00a9 {DateTime.Now.Year} {BrandName}";

        /// <summary>
        /// Version of the running client, shown under the hero texts.
        /// </summary>
        public string AppVersion => ClientVersionInfo.Full();

        /// <summary>
        /// True when the advanced authentication options are enabled in the client settings.
        /// Controls visibility of the "Advanced options..." button on the login screen.
        /// </summary>
        [Notify] public bool ShowAuthAdvancedOptions { get; private set; }

        /// <summary>
        /// Hostname of the configured Identity service (derived from <see cref="Configuration.CloudClientSettings.IdentityUrl"/>).
        /// Rendered read-only in the "Advanced identity options" dialog so the user can see
        /// which authentication server will be contacted. Empty when the identity URL is empty
        /// or cannot be parsed as an absolute URI.
        /// </summary>
        [Notify] public string IdentityHost { get; private set; } = string.Empty;

        /// <summary>
        /// A public setter, so user changes reach OnPropertyChanged and are saved unless the guard
        /// is set.
        /// </summary>
        [Notify] public bool StartWithUserSession { get; set; }
        [Notify] public bool CanConfigureStartupRegistration { get; private set; }
        [Notify] public string StartupRegistrationStatusText { get; private set; } = string.Empty;

        #endregion

        #region Commands

        /// <summary>
        /// Assigned in InitializeCommand during construction.
        /// </summary>
        public RelayCommand LoginCommand { get; private set; }
        public RelayCommand ExitCommand { get; private set; }
        public RelayCommand OpenAdvancedAuthCommand { get; private set; }
        public RelayCommand OpenSettingsCommand { get; private set; }

        #endregion
    }
}
