using ObneFen.Cloud.Client.Interfaces;
using ObneFen.Cloud.Data.Client;
using ObneFen.Common.Platform.Interfaces;

namespace ObneFen.Cloud.Client.Platform;

/// <summary>
/// Bridge between the app's <see cref="IHealthReporter"/> contract (predates
/// the cross-platform refactor) and
/// <see cref="ISystemHealthProvider"/>.
/// </summary>
/// <remarks>
/// Converts <see cref="ObneFen.Common.Platform.Models.SystemHealth.SystemHealthSnapshot"/>
/// (library type) into <see cref="ClientHealthSnapshot"/> (the app's
/// heartbeat DTO, which adds the catalog-correlation
/// <see cref="ClientHealthSnapshot.ClientId"/>). Fields without a
/// counterpart in the app's contract are not carried over.
/// </remarks>
internal class PlatformHealthReporterAdapter : IHealthReporter, IDisposable
{
    private readonly ISystemHealthProvider _systemHealthProvider;

    /// <summary>
    /// Initializes a new <see cref="PlatformHealthReporterAdapter"/>.
    /// </summary>
    /// <param name="systemHealthProvider">The platform health provider.</param>
    public PlatformHealthReporterAdapter(ISystemHealthProvider systemHealthProvider)
    {
        _systemHealthProvider = systemHealthProvider;
    }

    /// <inheritdoc/>
    public async Task<ClientHealthSnapshot> CollectAsync(Guid clientId)
    {
        // Any exception from the provider passes straight through to the caller. No partial
        // snapshot is built.
        var snapshot = await _systemHealthProvider.CollectAsync();

        // Only these five fields are copied. Anything else in the library snapshot is not sent
        // with the heartbeat.
        return new ClientHealthSnapshot
        {
            ClientId = clientId,
            TimestampUtc = snapshot.TimestampUtc,
            CpuLoadPercent = snapshot.CpuLoadPercent,
            AvailableRamMb = snapshot.AvailableRamMb,
            GpuLoadPercent = snapshot.GpuLoadPercent,
            IsUserActive = snapshot.IsUserActive
        };
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        // Release the provider when it holds resources of its own.
        if (_systemHealthProvider is IDisposable disposable)
        {
            // The provider is disposed only when it implements IDisposable. This adapter takes
            // ownership of it, so it must not be shared with other users that outlive the adapter.
            disposable.Dispose();
        }

        GC.SuppressFinalize(this);
    }
}
