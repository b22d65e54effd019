using System.Diagnostics;

namespace ObneFen.Cloud.Auth;

/// <summary>
/// Opens an address in the operating system's default browser.
/// </summary>
public static class SystemBrowser
{
	/// <summary>
	/// Opens <paramref name="url"/> with the OS default handler (shell execute: <c>open</c> on macOS,
	/// <c>xdg-open</c> on Linux).
	/// </summary>
	/// <param name="url">Address to open.</param>
	public static Task OpenAsync(string url)
	{
		using Process? process = Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
		return Task.CompletedTask;
	}
}
