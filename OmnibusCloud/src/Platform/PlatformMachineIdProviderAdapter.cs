using ObneFen.Cloud.Client.Interfaces;
using ObneFen.Common.Platform.Interfaces;

namespace ObneFen.Cloud.Client.Platform;

/// <summary>
/// Adapts the cross-platform
/// <see cref="IMachineIdentityProvider"/> to the app's
/// <see cref="IMachineIdProvider"/> contract.
/// </summary>
internal class PlatformMachineIdProviderAdapter : IMachineIdProvider
{
    private readonly IMachineIdentityProvider _machineIdentityProvider;

    /// <summary>
    /// Initializes a new <see cref="PlatformMachineIdProviderAdapter"/>.
    /// </summary>
    /// <param name="machineIdentityProvider">The platform identity provider.</param>
    public PlatformMachineIdProviderAdapter(IMachineIdentityProvider machineIdentityProvider)
    {
        // This is a pure pass-through. Empty results and exceptions reach the caller unchanged,
        // and the persistent cache handles both.
        _machineIdentityProvider = machineIdentityProvider;
    }

    /// <inheritdoc/>
    public Task<string> GetMachineIdAsync() => _machineIdentityProvider.GetMachineIdentityAsync();
}
