/*
 * Holds the desktop-shell diagnostics state that ClientDesktopDiagnosticsObserver serializes to
 * indented JSON on each change. It combines host runtime, connection and status values with tray
 * and window visibility. The init-only properties fix each snapshot once it is built, and string
 * properties default to empty rather than null.
 */
using System;

namespace ObneFen.Cloud.Client.Bootstrap
{
	internal sealed class ClientDesktopDiagnosticsSnapshot
	{
		public DateTime TimestampUtc { get; init; }

		public string PlatformName { get; init; } = string.Empty;

		public string LaunchMode { get; init; } = string.Empty;

		/// <summary>
		/// The plain properties hold enum ToString names, while the Text properties carry the
		/// host's display text for the same value.
		/// </summary>
		public string RuntimeState { get; init; } = string.Empty;

		public string RuntimeStateText { get; init; } = string.Empty;

		public string ConnectionState { get; init; } = string.Empty;

		public string ConnectionStateText { get; init; } = string.Empty;

		public string ClientStatus { get; init; } = string.Empty;

		public string ClientStatusText { get; init; } = string.Empty;

		public string LastIssue { get; init; } = string.Empty;

		public bool CanShowDesktopShell { get; init; }

		public bool CanUseTrayIcon { get; init; }

		public bool HasTrayIcon { get; init; }

		public bool IsLoginWindowVisible { get; init; }

		public bool IsSettingsWindowVisible { get; init; }

		public bool IsControllersWindowVisible { get; init; }
	}
}
