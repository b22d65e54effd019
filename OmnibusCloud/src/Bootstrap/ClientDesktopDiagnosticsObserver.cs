/*
 * Mirrors desktop-shell client state to the console and an optional JSON file. On construction the
 * observer subscribes to three host events and the shell's diagnostics event, then writes once, so
 * output exists before the first change. Each event rebuilds a full snapshot from the host and
 * shell. Runtime, connection, status and shell-visibility lines are printed only when their values
 * change, and new issues are sent to stderr. Dispose detaches the handlers and must be called to
 * stop further writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using ObneFen.Cloud.Client.Runtime;
using ObneFen.Cloud.Client.Shell;
using ObneFen.Cloud.Data.Client;
using ObneFen.Communication.Client.Reconnection;

namespace ObneFen.Cloud.Client.Bootstrap
{
	internal sealed class ClientDesktopDiagnosticsObserver : IDisposable
	{
		private readonly string? _diagnosticsFilePath;
		private readonly bool _emitConsoleDiagnostics;
		private readonly ClientRuntimeHost _host;
		private readonly ClientDesktopShell _shell;
		private bool _isDisposed;
		/// <summary>
		/// The _lastLogged fields hold the last values printed, so each console line appears only
		/// when its value changes; they start empty, so the first Write prints everything.
		/// </summary>
		private string _lastLoggedConnectionState = string.Empty;
		private string _lastLoggedIssue = string.Empty;
		private string _lastLoggedRuntimeState = string.Empty;
		private string _lastLoggedShellState = string.Empty;
		private string _lastLoggedStatus = string.Empty;

		/// <summary>
		/// Subscribing before the first Write means a change raised during construction is still
		/// written.
		/// </summary>
		public ClientDesktopDiagnosticsObserver(ClientRuntimeHost host, ClientDesktopShell shell, string? diagnosticsFilePath, bool emitConsoleDiagnostics)
		{
			_host = host;
			_shell = shell;
			_diagnosticsFilePath = diagnosticsFilePath;
			_emitConsoleDiagnostics = emitConsoleDiagnostics;

			_host.StateChanged += OnHostStateChanged;
			_host.ConnectionStateChanged += OnConnectionStateChanged;
			_host.ClientStatusChanged += OnClientStatusChanged;
			_shell.DiagnosticsStateChanged += OnShellStateChanged;

			Write();
		}

		internal static string? ResolveDiagnosticsFilePath(IReadOnlyDictionary<string, string> cliOverrides)
		{
			if (!cliOverrides.TryGetValue(ClientRuntimeBootstrap.DIAGNOSTICS_FILE_OPTION, out string? diagnosticsFilePath)
				|| string.IsNullOrWhiteSpace(diagnosticsFilePath))
			{
				return null;
			}

			return diagnosticsFilePath;
		}

		/// <summary>
		/// True only for a value bool.TryParse accepts as true, such as "true" or "True"; "1",
		/// "yes", a blank value or a missing option give false.
		/// </summary>
		internal static bool ResolveConsoleDiagnosticsEnabled(IReadOnlyDictionary<string, string> cliOverrides)
		{
			return cliOverrides.TryGetValue(ClientRuntimeBootstrap.DIAGNOSTICS_CONSOLE_OPTION, out string? rawValue)
				&& !string.IsNullOrWhiteSpace(rawValue)
				&& bool.TryParse(rawValue, out bool isEnabled)
				&& isEnabled;
		}

		internal static ClientDesktopDiagnosticsSnapshot CreateSnapshot(ClientRuntimeHost host, ClientDesktopShellDiagnosticsState shellState) =>
			new()
			{
				TimestampUtc = DateTime.UtcNow,
				PlatformName = host.ApplicationViewModel.PlatformSupportProfile.PlatformName,
				LaunchMode = ClientLaunchMode.DesktopShell.ToString(),
				RuntimeState = host.State.ToString(),
				RuntimeStateText = host.StateText,
				ConnectionState = host.ConnectionState.ToString(),
				ConnectionStateText = host.ConnectionStateText,
				ClientStatus = host.ClientStatus.ToString(),
				ClientStatusText = host.ClientStatusText,
				LastIssue = host.LastFailureText,
				CanShowDesktopShell = host.CanShowDesktopShell,
				CanUseTrayIcon = host.CanUseTrayIcon,
				HasTrayIcon = shellState.HasTrayIcon,
				IsLoginWindowVisible = shellState.IsLoginWindowVisible,
				IsSettingsWindowVisible = shellState.IsSettingsWindowVisible,
				IsControllersWindowVisible = shellState.IsControllersWindowVisible,
			};

		private void OnHostStateChanged(ClientRuntimeHostState _) => Write();

		private void OnConnectionStateChanged(ReconnectionState _) => Write();

		private void OnClientStatusChanged(ClientStatus _) => Write();

		private void OnShellStateChanged() => Write();

		/// <summary>
		/// Builds the snapshot first so the console and the file report the same moment; the file
		/// step is skipped when no path was given.
		/// </summary>
		private void Write()
		{
			ClientDesktopDiagnosticsSnapshot snapshot = CreateSnapshot(_host, _shell.GetDiagnosticsState());
			if (_emitConsoleDiagnostics)
				LogConsoleTransition(snapshot);

			// Same rule as the background runner: an issue is printed once per change, and a blank
			// issue resets the memory so it can be printed again.
			if (!string.IsNullOrWhiteSpace(snapshot.LastIssue) && !string.Equals(snapshot.LastIssue, _lastLoggedIssue, StringComparison.Ordinal))
			{
				Console.Error.WriteLine($"Desktop client issue: {snapshot.LastIssue}");
				_lastLoggedIssue = snapshot.LastIssue;
			}
			else if (string.IsNullOrWhiteSpace(snapshot.LastIssue))
			{
				_lastLoggedIssue = string.Empty;
			}

			if (string.IsNullOrWhiteSpace(_diagnosticsFilePath))
				return;

			string? directoryPath = Path.GetDirectoryName(_diagnosticsFilePath);
			if (!string.IsNullOrWhiteSpace(directoryPath))
				Directory.CreateDirectory(directoryPath);

			string json = JsonSerializer.Serialize(snapshot, new JsonSerializerOptions { WriteIndented = true });
			// Overwrites the whole file on every event, so it always holds only the latest
			// snapshot.
			File.WriteAllText(_diagnosticsFilePath, json);
		}

		private void LogConsoleTransition(ClientDesktopDiagnosticsSnapshot snapshot)
		{
			if (!string.Equals(_lastLoggedRuntimeState, snapshot.RuntimeState, StringComparison.Ordinal))
			{
				Console.WriteLine($"Desktop runtime state: {snapshot.RuntimeState}");
				_lastLoggedRuntimeState = snapshot.RuntimeState;
			}

			if (!string.Equals(_lastLoggedConnectionState, snapshot.ConnectionState, StringComparison.Ordinal))
			{
				Console.WriteLine($"Desktop connection state: {snapshot.ConnectionState}");
				_lastLoggedConnectionState = snapshot.ConnectionState;
			}

			if (!string.Equals(_lastLoggedStatus, snapshot.ClientStatus, StringComparison.Ordinal))
			{
				Console.WriteLine($"Desktop status: {snapshot.ClientStatus}");
				_lastLoggedStatus = snapshot.ClientStatus;
			}

			// The four shell flags are compared as one composed string, so a change to any of them
			// prints all four together.
			string shellSummary = $"tray={snapshot.HasTrayIcon}, login={snapshot.IsLoginWindowVisible}, settings={snapshot.IsSettingsWindowVisible}, controllers={snapshot.IsControllersWindowVisible}";
			if (!string.Equals(_lastLoggedShellState, shellSummary, StringComparison.Ordinal))
			{
				Console.WriteLine($"Desktop shell state: {shellSummary}");
				_lastLoggedShellState = shellSummary;
			}
		}

		/// <summary>
		/// Safe to call more than once; it only detaches the handlers and leaves the last written
		/// file in place.
		/// </summary>
		public void Dispose()
		{
			if (_isDisposed)
				return;

			_isDisposed = true;
			_host.StateChanged -= OnHostStateChanged;
			_host.ConnectionStateChanged -= OnConnectionStateChanged;
			_host.ClientStatusChanged -= OnClientStatusChanged;
			_shell.DiagnosticsStateChanged -= OnShellStateChanged;
		}
	}
}
