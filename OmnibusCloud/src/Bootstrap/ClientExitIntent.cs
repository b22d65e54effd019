/*
 * Passes a quit or restart intent from the client to a supervising process through a file named
 * after the supervisor's PID. The client calls Write before exiting. The supervisor calls
 * ReadAndClear after the child exits, then ResolveExitCode maps the intent onto an exit code. A
 * missing or unreadable file falls back to the raw exit code.
 */
using System;
using System.IO;

namespace ObneFen.Cloud.Client.Bootstrap
{
	internal static class ClientExitIntent
	{
		public const string QUIT = "quit";
		public const string RESTART = "restart";

		public static void Write(int? supervisorPid, string intent)
		{
			// Without a positive supervisor PID there is nowhere to put the file, so the call does
			// nothing; any I/O failure is also swallowed.
			if (supervisorPid is null || supervisorPid.Value <= 0)
				return;

			try
			{
				string path = ResolvePath(supervisorPid.Value);
				Directory.CreateDirectory(Path.GetDirectoryName(path)!);
				File.WriteAllText(path, intent);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Deletes the file after reading so a later exit cannot reuse a stale intent; a missing,
		/// blank or unreadable file yields null.
		/// </summary>
		public static string? ReadAndClear(int supervisorPid)
		{
			try
			{
				string path = ResolvePath(supervisorPid);
				if (!File.Exists(path))
					return null;

				string value = File.ReadAllText(path).Trim();
				File.Delete(path);
				return string.IsNullOrEmpty(value) ? null : value;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Matching is exact and case-sensitive: "quit" maps to CleanQuit, while "Quit", null or
		/// anything else returns rawExitCode unchanged.
		/// </summary>
		public static int ResolveExitCode(int rawExitCode, string? intent) =>
			intent switch
			{
				QUIT => ClientExitCodes.CleanQuit,
				RESTART => ClientExitCodes.RestartToApplyUpdate,
				_ => rawExitCode
			};

		public static int? ParseSupervisorPid(IReadOnlyDictionary<string, string> cliOverrides)
		{
			// The PID is read from the overrides dictionary under the supervisor's option name.
			return cliOverrides.TryGetValue(ClientLaunchSupervisor.EXIT_INTENT_SUPERVISOR_PID_ARG, out string? raw)
				&& int.TryParse(raw, out int pid)
				&& pid > 0
					? pid
					: null;
		}

		/// <summary>
		/// Kept under the user's application-data folder, one file per supervisor PID, so separate
		/// supervisors do not collide.
		/// </summary>
		internal static string ResolvePath(int supervisorPid) =>
			Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
				"ObneFen.Cloud.Client",
				$"exit-intent-{supervisorPid}");
	}
}
