using ObneFen.Common.Platform.Interfaces;

namespace ObneFen.Common.Platform;

/// <summary>
/// <see cref="IMachineIdentityProvider"/> for Linux: the systemd / D-Bus machine id, which stays the
/// same across reboots and user accounts. Returns an empty string when neither file is readable.
/// </summary>
public sealed class MachineIdentityProviderLinux : IMachineIdentityProvider
{
    private static readonly string[] MachineIdFiles = ["/etc/machine-id", "/var/lib/dbus/machine-id"];

    /// <inheritdoc/>
    public Task<string> GetMachineIdentityAsync()
    {
        foreach (string file in MachineIdFiles)
        {
            try
            {
                if (!File.Exists(file))
                    continue;

                string value = File.ReadAllText(file).Trim();
                if (value.Length > 0)
                    return Task.FromResult(value);
            }
            catch
            {
                // Try the next location.
            }
        }

        return Task.FromResult(string.Empty);
    }
}
