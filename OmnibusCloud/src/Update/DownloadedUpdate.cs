namespace ObneFen.Cloud.Client.Update;

/// <summary>
/// A verified update download, ready for its installer to be launched.
/// </summary>
/// <param name="Version">Version of the downloaded release.</param>
/// <param name="InstallerPath">Local path of the downloaded installer.</param>
/// <param name="SelfContained">True for a self-contained build, false for a shared-runtime build.</param>
public sealed record DownloadedUpdate(string Version, string InstallerPath, bool SelfContained);
