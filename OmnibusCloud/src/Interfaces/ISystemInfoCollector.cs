using System.Threading.Tasks;
using ObneFen.Engine.Data.Capabilities;

namespace ObneFen.Cloud.Client.Interfaces;

/// <summary>
/// Assembles the <see cref="WitCapabilities"/> envelope advertised to the Controller.
///
/// Separated from the Engine's <c>ISystemMetricsCollector</c> on purpose: the
/// Engine collects runtime metrics and passes them in as the
/// <see cref="ObneFen.Engine.Data.Capabilities.CapabilitySystem.Metrics"/>
/// argument of <see cref="CapabilityAssembler.Assemble"/>; the Client collects
/// everything else (hardware, OS, installed frameworks, networks, storage).
/// </summary>
public interface ISystemInfoCollector
{
    /// <summary>
    /// Runtime metrics are left out here; the Engine supplies them when the capabilities are
    /// assembled.
    /// </summary>
    Task<WitCapabilities> CollectAsync();
}
