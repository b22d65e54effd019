using System.Reflection;

namespace ObneFen.Cloud.Client.Update;

/// <summary>
/// Single source of truth for the client build version.
/// </summary>
public static class ClientVersionInfo
{
    /// <summary>
    /// Full build version of the running client - e.g.
    /// <c>"2.0.1366-beta+b317f35"</c> or <c>"2.0.1500-stable+deadbee"</c>.
    /// Falls back to the bare assembly version when the informational
    /// version attribute is missing.
    /// </summary>
    public static string Full()
    {
        // GetEntryAssembly can return null when the process is not started from a managed entry
        // point, so the assembly holding this code stands in.
        var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();

        var informational = assembly
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion;

        if (!string.IsNullOrWhiteSpace(informational))
            return informational;

        // With neither an informational version nor an assembly version, callers still get a
        // parseable "0.0.0" rather than null.
        return assembly.GetName().Version?.ToString() ?? "0.0.0";
    }
}
