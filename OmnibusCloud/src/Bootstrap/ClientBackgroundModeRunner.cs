/*
 * Runs the client headless until something asks it to stop, and turns the outcome into a process
 * exit code. RunAsync builds a host from the command-line overrides and subscribes one diagnostics
 * writer to every host event. It starts a session, then waits on a single completion source that
 * Ctrl+C, process exit, SIGTERM/SIGHUP or a polled trigger file can complete. After that it stops
 * the host within a time limit. Every event and step calls WriteDiagnostics, which prints newly
 * seen issues to stderr and optionally rewrites a JSON snapshot file, so the file always shows the
 * latest state and shutdown reason.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ObneFen.Cloud.Client.Runtime;
using ObneFen.Cloud.Client.Update;
using ObneFen.Cloud.Data.Client;
using ObneFen.Communication.Client.Reconnection;

namespace ObneFen.Cloud.Client.Bootstrap
{
	internal sealed class ClientBackgroundModeRunner
	{
		/// <summary>
		/// Upper bound on waiting for the host to stop after a shutdown request; if it elapses, the
		/// run returns exit code 1 instead of waiting further.
		/// </summary>
		private static readonly TimeSpan BackgroundShutdownTimeout = TimeSpan.FromSeconds(15);
		private readonly IReadOnlyDictionary<string, string> _cliOverrides;

		public ClientBackgroundModeRunner(IReadOnlyDictionary<string, string> cliOverrides)
		{
			_cliOverrides = cliOverrides;
		}

		/// <summary>
		/// Completes with 0 for a normal stop or an update hand-off, and with 1 for failed startup,
		/// a stop that times out, or a host left Faulted.
		/// </summary>
		public Task<int> RunAsync()
		{
			async Task<int> RunInternalAsync()
			{
				ClientRuntimeHost host = new ClientRuntimeBootstrap(_cliOverrides).CreateHost();
				string? diagnosticsFilePath = ResolveDiagnosticsFilePath(_cliOverrides);
				// Captured by every handler; WriteDiagnostics updates it by reference, so the last
				// printed issue carries over from one event to the next.
				string lastIssue = string.Empty;
				string? shutdownTriggerFilePath = ResolveShutdownTriggerFilePath(_cliOverrides);
				CancellationTokenSource? shutdownTriggerCancellation = null;
				// Asynchronous continuations keep the shutdown path from running inline on the
				// signal, Ctrl+C or ProcessExit callback that completes this source.
				TaskCompletionSource<string> shutdownReasonCompletion = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
				// The handlers capture the variable, not its value, so snapshots written after the
				// wait below report the chosen shutdown reason.
				string shutdownReason = string.Empty;
				Action<ClientRuntimeHostState> stateHandler = _ => WriteDiagnostics(host, diagnosticsFilePath, ref lastIssue, shutdownReason);
				Action<ReconnectionState> connectionStateHandler = _ => WriteDiagnostics(host, diagnosticsFilePath, ref lastIssue, shutdownReason);
				Action<ClientStatus> clientStatusHandler = _ => WriteDiagnostics(host, diagnosticsFilePath, ref lastIssue, shutdownReason);
				Action<DownloadedUpdate> updateInstallHandler = _ => WriteDiagnostics(host, diagnosticsFilePath, ref lastIssue, shutdownReason);
				// TrySetResult lets the first reason win; later requests, such as SIGTERM after
				// the trigger file was seen, are ignored.
				void RequestShutdown(string reason)
				{
					shutdownReasonCompletion.TrySetResult(reason);
				}

				ConsoleCancelEventHandler consoleCancelHandler = (_, args) =>
				{
					// Cancelling the event stops the runtime from terminating the process, so the
					// host can be stopped in order instead.
					args.Cancel = true;
					RequestShutdown("SIGINT");
				};
				EventHandler processExitHandler = (_, __) => RequestShutdown("Process exit");
				PosixSignalRegistration? sigtermRegistration = null;
				PosixSignalRegistration? sighupRegistration = null;
				int exitCode;

				Console.WriteLine($"Mode: {ClientLaunchMode.Background}");
				Console.WriteLine($"Background platform: {host.ApplicationViewModel.PlatformSupportProfile.PlatformName}");

				host.StateChanged += stateHandler;
				host.ConnectionStateChanged += connectionStateHandler;
				host.ClientStatusChanged += clientStatusHandler;
				host.UpdateInstallLaunched += updateInstallHandler;
				// Written before startup so the diagnostics file exists even if startup hangs or
				// fails.
				WriteDiagnostics(host, diagnosticsFilePath, ref lastIssue, shutdownReason);

				try
				{
					ClientRuntimeStartupResult startupResult;
					try
					{
						// The filter below catches only while an update install is pending; any
						// other exception propagates out of the task after the finally block
						// detaches the handlers.
						startupResult = await host.StartInitialSessionAsync(CancellationToken.None);
					}
					catch (Exception) when (host.IsUpdateInstallPending)
					{
						RequestShutdown("Pending client update installation");
						WriteDiagnostics(host, diagnosticsFilePath, ref lastIssue, shutdownReason);
						return 0;
					}

					// Any result other than Started ends the run; the pending-update check
					// comes first so an update hand-off is not reported as a failure.
					if (startupResult != ClientRuntimeStartupResult.Started)
					{
						if (host.IsUpdateInstallPending)
						{
							RequestShutdown("Pending client update installation");
							WriteDiagnostics(host, diagnosticsFilePath, ref lastIssue, shutdownReason);
							return 0;
						}

						// Falls back to a fixed message when the host recorded no failure text, so
						// stderr never gets an empty line.
						string errorText = string.IsNullOrWhiteSpace(host.LastFailureText)
							? "Background client startup ended without an authenticated session."
							: host.LastFailureText;
						WriteDiagnostics(host, diagnosticsFilePath, ref lastIssue, shutdownReason);
						Console.Error.WriteLine(errorText);
						return 1;
					}

					// Shutdown sources are hooked only after a successful start; until then Ctrl+C
					// and signals keep their default behaviour.
					Console.CancelKeyPress += consoleCancelHandler;
					AppDomain.CurrentDomain.ProcessExit += processExitHandler;

					if (OperatingSystem.IsLinux() || OperatingSystem.IsMacOS())
					{
						// Setting context.Cancel suppresses the default termination, turning
						// SIGTERM and SIGHUP into ordinary shutdown requests; this is done only on
						// Linux and macOS.
						sigtermRegistration = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => { context.Cancel = true; RequestShutdown("SIGTERM"); });
						sighupRegistration = PosixSignalRegistration.Create(PosixSignal.SIGHUP, context => { context.Cancel = true; RequestShutdown("SIGHUP"); });
					}

					if (!string.IsNullOrWhiteSpace(shutdownTriggerFilePath))
					{
						shutdownTriggerCancellation = new CancellationTokenSource();
						// The monitor runs unobserved on the thread pool and ends either when it
						// finds the file or when the finally block cancels its token.
						_ = Task.Run(() => MonitorShutdownTriggerFileAsync(shutdownTriggerFilePath, shutdownTriggerCancellation.Token, RequestShutdown));
					}

					// Waits here until the first shutdown request from any source.
					shutdownReason = await shutdownReasonCompletion.Task;

					try
					{
						// WaitAsync gives up waiting after the timeout but does not cancel the
						// stop operation itself.
						await host.StopRuntimeIfStartedAsync().WaitAsync(BackgroundShutdownTimeout);
					}
					catch (TimeoutException exception)
					{
						Console.Error.WriteLine($"Background host stop exceeded {BackgroundShutdownTimeout.TotalSeconds:0.#} seconds during shutdown.");
						host.ApplicationViewModel.Logger.Error(exception,
							"Background host stop exceeded {TimeoutSeconds} seconds during shutdown.",
							BackgroundShutdownTimeout.TotalSeconds);
						WriteDiagnostics(host, diagnosticsFilePath, ref lastIssue, shutdownReason);
						exitCode = 1;
						return exitCode;
					}

					WriteDiagnostics(host, diagnosticsFilePath, ref lastIssue, shutdownReason);
					// A pending update counts as success even if the host ended Faulted; otherwise
					// Faulted gives 1 and any other state gives 0.
					if (host.IsUpdateInstallPending)
						exitCode = 0;
					else
						exitCode = host.State == ClientRuntimeHostState.Faulted ? 1 : 0;
					return exitCode;
				}
				finally
				{
					// Runs on every exit path, including the early returns and a propagating
					// startup exception, so no handler outlives the run.
					host.StateChanged -= stateHandler;
					host.UpdateInstallLaunched -= updateInstallHandler;
					host.ConnectionStateChanged -= connectionStateHandler;
					host.ClientStatusChanged -= clientStatusHandler;
					Console.CancelKeyPress -= consoleCancelHandler;
					AppDomain.CurrentDomain.ProcessExit -= processExitHandler;
					sigtermRegistration?.Dispose();
					sighupRegistration?.Dispose();
					// Cancelling before disposing makes the monitor's Task.Delay throw, which ends
					// its polling loop.
					shutdownTriggerCancellation?.Cancel();
					shutdownTriggerCancellation?.Dispose();
				}
			}

			return RunInternalAsync();
		}

		/// <summary>
		/// Returns null when the option is absent, empty or whitespace, so callers check a single
		/// value for "no file".
		/// </summary>
		internal static string? ResolveDiagnosticsFilePath(IReadOnlyDictionary<string, string> cliOverrides)
		{
			if (!cliOverrides.TryGetValue(ClientRuntimeBootstrap.DIAGNOSTICS_FILE_OPTION, out string? diagnosticsFilePath)
				|| string.IsNullOrWhiteSpace(diagnosticsFilePath))
			{
				return null;
			}

			return diagnosticsFilePath;
		}

		internal static string? ResolveShutdownTriggerFilePath(IReadOnlyDictionary<string, string> cliOverrides)
		{
			if (!cliOverrides.TryGetValue(ClientRuntimeBootstrap.SHUTDOWN_TRIGGER_OPTION, out string? shutdownTriggerFilePath)
				|| string.IsNullOrWhiteSpace(shutdownTriggerFilePath))
			{
				return null;
			}

			return shutdownTriggerFilePath;
		}

		/// <summary>
		/// Never throws: any failure, including in building the snapshot, goes to stderr and the
		/// host logger, so diagnostics cannot end the run.
		/// </summary>
		private static void WriteDiagnostics(ClientRuntimeHost host, string? diagnosticsFilePath, ref string lastIssue, string shutdownReason)
		{
			try
			{
				ClientBackgroundDiagnosticsSnapshot snapshot = CreateDiagnosticsSnapshot(host, shutdownReason);
				// An issue is printed only when it differs from the last one printed; a blank
				// issue resets the memory. For example "A", "A", "", "A" prints "A" twice.
				if (!string.IsNullOrWhiteSpace(snapshot.LastIssue) && !string.Equals(lastIssue, snapshot.LastIssue, StringComparison.Ordinal))
				{
					Console.Error.WriteLine($"Background host issue: {snapshot.LastIssue}");
					lastIssue = snapshot.LastIssue;
				}
				else if (string.IsNullOrWhiteSpace(snapshot.LastIssue))
				{
					lastIssue = string.Empty;
				}

				if (string.IsNullOrWhiteSpace(diagnosticsFilePath))
					return;

				string? directoryPath = Path.GetDirectoryName(diagnosticsFilePath);
				if (!string.IsNullOrWhiteSpace(directoryPath))
					Directory.CreateDirectory(directoryPath);

				// Each write replaces the whole file: FileMode.Create truncates,
				// FileShare.ReadWrite lets a reader keep it open, and the final flush pushes it to
				// disk.
				string json = JsonSerializer.Serialize(snapshot, new JsonSerializerOptions { WriteIndented = true });
				using FileStream stream = new FileStream(diagnosticsFilePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
				using StreamWriter writer = new StreamWriter(stream);
				writer.Write(json);
				writer.Flush();
				stream.Flush(flushToDisk: true);
			}
			catch (Exception exception)
			{
				Console.Error.WriteLine($"Failed to write background diagnostics file: {exception.Message}");
				host.ApplicationViewModel.Logger.Warning(exception, "Failed to write background diagnostics file.");
			}
		}

		/// <summary>
		/// ShutdownRequested is true once a non-blank reason is passed, which happens only after
		/// the shutdown wait completes.
		/// </summary>
		internal static ClientBackgroundDiagnosticsSnapshot CreateDiagnosticsSnapshot(ClientRuntimeHost host, string shutdownReason) =>
			new()
			{
				TimestampUtc = DateTime.UtcNow,
				PlatformName = host.ApplicationViewModel.PlatformSupportProfile.PlatformName,
				LaunchMode = ClientLaunchMode.Background.ToString(),
				RuntimeState = host.State.ToString(),
				RuntimeStateText = host.StateText,
				ConnectionState = host.ConnectionState.ToString(),
				ConnectionStateText = host.ConnectionStateText,
				ClientStatus = host.ClientStatus.ToString(),
				ClientStatusText = host.ClientStatusText,
				LastIssue = host.LastFailureText,
				SupportsHeadlessBackgroundMode = host.ApplicationViewModel.PlatformSupportProfile.SupportsHeadlessBackgroundMode,
				ShutdownRequested = !string.IsNullOrWhiteSpace(shutdownReason),
				ShutdownReason = shutdownReason,
			};

		/// <summary>
		/// Polls every 100 ms for the file's existence only; the file is neither read nor deleted,
		/// and cancellation ends the loop quietly.
		/// </summary>
		private static async Task MonitorShutdownTriggerFileAsync(
			string filePath,
			CancellationToken cancellationToken,
			Action<string> onShutdownRequested)
		{
			while (!cancellationToken.IsCancellationRequested)
			{
				if (File.Exists(filePath))
				{
					onShutdownRequested($"Shutdown trigger file detected: {filePath}");
					return;
				}

				try
				{
					await Task.Delay(100, cancellationToken);
				}
				catch (OperationCanceledException)
				{
					return;
				}
			}
		}
	}
}
