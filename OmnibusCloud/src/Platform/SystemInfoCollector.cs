using System.Globalization;
using System.Runtime.InteropServices;
using ObneFen.Cloud.Client.Configuration;
using ObneFen.Cloud.Client.Interfaces;
using ObneFen.Cloud.Client.Update;
using ObneFen.Cloud.Data.Client;
using ObneFen.Engine.Data.Capabilities;

namespace ObneFen.Cloud.Client.Platform;

/// <summary>
/// Collects this machine's hardware and OS facts into the <see cref="WitCapabilities"/> the client
/// advertises, with the <see cref="CapabilityKeys"/> custom properties the gateway reads. The CPU
/// throughput figure is measured once per process (it takes about a second).
/// </summary>
internal sealed class SystemInfoCollector : ISystemInfoCollector
{
    private readonly CloudClientSettings _settings;
    private readonly Lazy<double> _cpuGflops = new(CpuBenchmark.MeasureGflops, LazyThreadSafetyMode.ExecutionAndPublication);

    public SystemInfoCollector(CloudClientSettings settings)
    {
        _settings = settings;
    }

    /// <inheritdoc/>
    public Task<WitCapabilities> CollectAsync()
    {
        return Task.Run(Collect);
    }

    private WitCapabilities Collect()
    {
        string tempRoot = CloudClientPathResolver.ResolveActivityTempDirectory(_settings);

        return new WitCapabilities
        {
            Os = new WitCapabilitiesOs
            {
                Platform = ResolveOsPlatform(),
                Version = Environment.OSVersion.VersionString
            },
            Cpu = new WitCapabilitiesCpu
            {
                Architecture = RuntimeInformation.ProcessArchitecture,
                LogicalCoreCount = Environment.ProcessorCount,
                ModelName = ReadCpuModelName()
            },
            Memory = new WitCapabilitiesMemory
            {
                TotalRamMb = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)
            },
            TempStorage = new WitCapabilitiesStorage
            {
                AvailableSpaceMb = ReadAvailableSpaceMb(tempRoot),
                StorageType = Engine.Interfaces.StorageType.Unknown,
                IsLocalAccessAllowed = _settings.AllowLocalFilesystemAccess
            },
            CustomProperties = new Dictionary<string, string>
            {
                [CapabilityKeys.CpuBenchmarkGflops] = _cpuGflops.Value.ToString("0.##", CultureInfo.InvariantCulture),
                [CapabilityKeys.ClientVersion] = ClientVersionInfo.Full()
            }
        };
    }

    private static OSPlatform? ResolveOsPlatform()
    {
        if (OperatingSystem.IsWindows())
            return OSPlatform.Windows;
        if (OperatingSystem.IsLinux())
            return OSPlatform.Linux;
        if (OperatingSystem.IsMacOS())
            return OSPlatform.OSX;
        return null;
    }

    /// <summary>
    /// The "model name" line of /proc/cpuinfo on Linux; elsewhere the processor identifier the
    /// environment gives, or empty.
    /// </summary>
    private static string ReadCpuModelName()
    {
        try
        {
            if (OperatingSystem.IsLinux() && File.Exists("/proc/cpuinfo"))
            {
                string? line = File.ReadLines("/proc/cpuinfo")
                    .FirstOrDefault(l => l.StartsWith("model name", StringComparison.Ordinal));
                int colon = line?.IndexOf(':') ?? -1;
                if (colon >= 0)
                    return line![(colon + 1)..].Trim();
            }

            return Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? string.Empty;
        }
        catch
        {
            return string.Empty;
        }
    }

    private static long ReadAvailableSpaceMb(string path)
    {
        try
        {
            string? root = Path.GetPathRoot(Path.GetFullPath(path));
            return string.IsNullOrEmpty(root) ? 0 : new DriveInfo(root).AvailableFreeSpace / (1024 * 1024);
        }
        catch
        {
            return 0;
        }
    }
}
