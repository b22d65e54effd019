using System;
using System.Threading.Tasks;
using ObneFen.Cloud.Data.Client;

namespace ObneFen.Cloud.Client.Interfaces;

/// <summary>
/// Collects host health facts (OS metrics, disk, network, version) that
/// cannot be sourced from the Engine — they describe the machine and the
/// Client process itself.
///
/// Payload for <c>UpdateClientHealthAsync</c>. Capability facts are NOT
/// included here: the Client sends those separately through
/// <c>UpdateClientCapabilitiesAsync</c> when they change.
/// </summary>
public interface IHealthReporter
{
    /// <param name="clientId">
    /// Controller-assigned identity this Client last registered with.
    /// Echoed back in the snapshot so the controller can ignore reports
    /// whose identity does not match its current records.
    /// </param>
    Task<ClientHealthSnapshot> CollectAsync(Guid clientId);
}
