using ObneFen.Common.Platform.Interfaces;
using ObneFen.Common.Platform.Models.SystemHealth;

namespace ObneFen.Common.Platform;

/// <summary>
/// <see cref="ISystemHealthProvider"/> for Linux, read from <c>/proc</c>. CPU load is the busy share
/// of the CPU time between two calls (the first call compares against a short sample); user activity
/// is inferred from terminal access times, the same source <c>w</c> uses for its idle column.
/// </summary>
public sealed class SystemHealthProviderLinux : ISystemHealthProvider
{
    private static readonly TimeSpan FirstSampleWindow = TimeSpan.FromMilliseconds(250);
    private static readonly TimeSpan UserIdleThreshold = TimeSpan.FromMinutes(5);

    private readonly object _gate = new();
    private (ulong busy, ulong total)? _previous;

    /// <inheritdoc/>
    public async Task<SystemHealthSnapshot> CollectAsync()
    {
        (ulong busy, ulong total)? previous;
        lock (_gate)
            previous = _previous;

        if (previous is null)
        {
            previous = ReadCpuTimes();
            await Task.Delay(FirstSampleWindow);
        }

        var current = ReadCpuTimes();
        lock (_gate)
            _previous = current;

        double cpuLoad = 0;
        if (previous is { } before && current is { } now && now.total > before.total)
            cpuLoad = Math.Clamp(100.0 * (now.busy - before.busy) / (now.total - before.total), 0, 100);

        var (availableMb, totalMb) = ReadMemory();

        return new SystemHealthSnapshot
        {
            TimestampUtc = DateTime.UtcNow,
            CpuLoadPercent = cpuLoad,
            AvailableRamMb = availableMb,
            TotalRamMb = totalMb,
            GpuLoadPercent = null,
            IsUserActive = IsUserActive()
        };
    }

    /// <summary>
    /// Sums the aggregate "cpu" line of /proc/stat; idle and iowait count as not busy.
    /// </summary>
    private static (ulong busy, ulong total)? ReadCpuTimes()
    {
        try
        {
            string? line = File.ReadLines("/proc/stat").FirstOrDefault(l => l.StartsWith("cpu ", StringComparison.Ordinal));
            if (line is null)
                return null;

            ulong[] values = line.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Skip(1)
                .Select(v => ulong.TryParse(v, out ulong parsed) ? parsed : 0UL)
                .ToArray();

            ulong total = 0;
            // Guest times are already part of user/nice, so only the first eight fields are summed.
            for (int i = 0; i < Math.Min(values.Length, 8); i++)
                total += values[i];

            ulong idle = values.Length > 4 ? values[3] + values[4] : values.ElementAtOrDefault(3);
            return (total - idle, total);
        }
        catch
        {
            return null;
        }
    }

    private static (long availableMb, long totalMb) ReadMemory()
    {
        long availableKb = 0, totalKb = 0;
        try
        {
            foreach (string line in File.ReadLines("/proc/meminfo"))
            {
                if (line.StartsWith("MemAvailable:", StringComparison.Ordinal))
                    availableKb = ParseKb(line);
                else if (line.StartsWith("MemTotal:", StringComparison.Ordinal))
                    totalKb = ParseKb(line);
            }
        }
        catch
        {
            // Unreadable /proc: report zeros rather than fail the health tick.
        }

        return (availableKb / 1024, totalKb / 1024);
    }

    private static long ParseKb(string line)
    {
        string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return parts.Length > 1 && long.TryParse(parts[1], out long kb) ? kb : 0;
    }

    private static bool IsUserActive()
    {
        try
        {
            DateTime threshold = DateTime.UtcNow - UserIdleThreshold;
            IEnumerable<string> terminals = Directory.Exists("/dev/pts")
                ? Directory.EnumerateFiles("/dev/pts").Where(p => char.IsDigit(Path.GetFileName(p)[0]))
                : [];

            return terminals.Any(t => File.GetLastAccessTimeUtc(t) >= threshold);
        }
        catch
        {
            return false;
        }
    }
}
