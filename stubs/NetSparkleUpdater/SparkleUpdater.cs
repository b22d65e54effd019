// NetSparkleUpdater stand-in: a small local replacement for the update-download library the client names
// (not obtainable here), written from the client's calls only. This file: the updater: reads the appcast,
// keeps the items newer than the running program, downloads one with progress and verifies its signature
// before reporting it finished. Failures are reported through DownloadHadError; Dispose stops a running download.
using System.Reflection;
using NetSparkleUpdater.AppCastHandlers;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Events;
using NetSparkleUpdater.Interfaces;
using NetSparkleUpdater.SignatureVerifiers;

namespace NetSparkleUpdater
{
    public sealed class SparkleUpdater : IDisposable
    {
        private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromMinutes(10) };

        private readonly string appcastUrl;
        private readonly Ed25519Checker signatureVerifier;
        private readonly CancellationTokenSource lifetime = new();

        public SparkleUpdater(string appcastUrl, Ed25519Checker signatureVerifier)
        {
            this.appcastUrl = appcastUrl;
            this.signatureVerifier = signatureVerifier;
        }

        public event DownloadProgressEvent? DownloadMadeProgress;
        public event DownloadEvent? DownloadFinished;
        public event DownloadErrorEvent? DownloadHadError;

        public AppCastHelper AppCastHelper { get; } = new();

        public ILogger LogWriter { get; } = new LogWriter();

        /// <summary>The installed version the appcast items are compared with: the entry assembly's.</summary>
        private static readonly string InstalledVersion = ResolveInstalledVersion();

        /// <summary>Folder the downloads are written to.</summary>
        private static readonly string TmpDownloadFilePath = Path.Combine(Path.GetTempPath(), "NetSparkleUpdater");

        /// <summary>Reads the appcast and returns the items newer than <see cref="InstalledVersion"/>, newest first.</summary>
        /// <param name="ignoreSkippedVersions">Kept for callers; this updater keeps no skipped versions.</param>
        public async Task<UpdateInfo> CheckForUpdatesQuietly(bool ignoreSkippedVersions)
        {
            try
            {
                Uri uri = new(appcastUrl);
                string xml = await Http.GetStringAsync(uri).ConfigureAwait(false);
                List<AppCastItem> newer = AppCastHelper.Parse(xml, uri)
                    .Where(item => CompareVersions(item.Version, InstalledVersion) > 0)
                    .OrderByDescending(item => item, Comparer<AppCastItem>.Create((a, b) => CompareVersions(a.Version, b.Version)))
                    .ToList();

                LogWriter.PrintMessage("Appcast {0}: {1} newer than {2}", appcastUrl, newer.Count, InstalledVersion);

                return new UpdateInfo(newer.Count > 0 ? UpdateStatus.UpdateAvailable : UpdateStatus.UpdateNotAvailable, newer);
            }
            catch (Exception exception) when (exception is HttpRequestException or TaskCanceledException or System.Xml.XmlException or UriFormatException)
            {
                LogWriter.PrintMessage("Appcast {0} could not be read: {1}", appcastUrl, exception.Message);

                return new UpdateInfo(UpdateStatus.CouldNotDetermine);
            }
        }

        /// <summary>Starts downloading <paramref name="item"/>; the outcome arrives through the download events.</summary>
        public Task InitAndBeginDownload(AppCastItem item)
        {
            _ = Task.Run(() => DownloadAsync(item));

            return Task.CompletedTask;
        }

        private async Task DownloadAsync(AppCastItem item)
        {
            string path = string.Empty;

            try
            {
                if (string.IsNullOrWhiteSpace(item.DownloadLink))
                    throw new InvalidOperationException($"Update {item.Version} has no download link.");

                Directory.CreateDirectory(TmpDownloadFilePath);
                string name = Path.GetFileName(new Uri(item.DownloadLink).LocalPath);
                path = Path.Combine(TmpDownloadFilePath, string.IsNullOrEmpty(name) ? Guid.NewGuid().ToString("N") : name);

                using (HttpResponseMessage response = await Http.GetAsync(item.DownloadLink, HttpCompletionOption.ResponseHeadersRead, lifetime.Token).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    long total = response.Content.Headers.ContentLength ?? item.UpdateSize;

                    await using Stream source = await response.Content.ReadAsStreamAsync(lifetime.Token).ConfigureAwait(false);
                    await using FileStream target = File.Create(path);
                    byte[] buffer = new byte[81920];
                    long received = 0;
                    int lastPercent = -1;
                    int read;

                    while ((read = await source.ReadAsync(buffer, lifetime.Token).ConfigureAwait(false)) > 0)
                    {
                        await target.WriteAsync(buffer.AsMemory(0, read)).ConfigureAwait(false);
                        received += read;
                        int percent = total > 0 ? (int)Math.Min(100, received * 100 / total) : 0;

                        if (percent != lastPercent)
                        {
                            lastPercent = percent;
                            DownloadMadeProgress?.Invoke(this, item, new ItemDownloadProgressEventArgs(percent));
                        }
                    }
                }

                if (signatureVerifier.SecurityMode == SecurityMode.OnlyVerifySoftwareDownloads
                    && !signatureVerifier.VerifyFile(item.DownloadSignature ?? string.Empty, path))
                {
                    File.Delete(path);
                    throw new InvalidDataException($"The signature of update {item.Version} does not verify; the download was deleted.");
                }

                DownloadFinished?.Invoke(item, path);
            }
            catch (Exception exception)
            {
                LogWriter.PrintMessage("Download of {0} failed: {1}", item.Version ?? "?", exception.Message);
                DownloadHadError?.Invoke(item, path, exception);
            }
        }

        public void Dispose() => lifetime.Cancel();

        private static string ResolveInstalledVersion()
        {
            Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();

            return assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                ?? assembly.GetName().Version?.ToString()
                ?? "0.0.0";
        }

        /// <summary>Compares the numeric parts of two versions ("2.0.13-beta+abc" compares as 2.0.13).</summary>
        private static int CompareVersions(string? left, string? right)
        {
            static Version Numeric(string? text)
            {
                string core = (text ?? string.Empty).Split('-', '+')[0].Trim();

                return Version.TryParse(core.Contains('.') ? core : core + ".0", out Version? version) ? version : new Version(0, 0);
            }

            return Numeric(left).CompareTo(Numeric(right));
        }
    }
}
