using System.Diagnostics;

namespace ObneFen.Cloud.Auth;

/// <summary>
/// Opens an address in the operating system's default browser.
/// </summary>
public static class SystemBrowser
{
	/// <summary>
	/// Opens <paramref name="url"/> with the OS default handler: shell execute on Windows,
	/// <c>open</c> on macOS, <c>xdg-open</c> elsewhere.
	/// </summary>
	/// <param name="url">Address to open.</param>
	public static Task OpenAsync(string url)
	{
		ProcessStartInfo startInfo;

		if (OperatingSystem.IsWindows())
			startInfo = new ProcessStartInfo(url) { UseShellExecute = true };
		else
		{
			startInfo = new ProcessStartInfo(OperatingSystem.IsMacOS() ? "open" : "xdg-open") { UseShellExecute = false };
			startInfo.ArgumentList.Add(url);
		}

		using Process? process = Process.Start(startInfo);
		return Task.CompletedTask;
	}
}
