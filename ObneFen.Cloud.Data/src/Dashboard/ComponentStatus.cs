using ObneFen.Common.Abstract;
using ObneFen.Common.Values;
using MemoryPack;

namespace ObneFen.Cloud.Data.Dashboard;

/// <summary>
/// Status of a single processing component (Engine or Controller).
/// </summary>
[MemoryPackable]
public partial class ComponentStatus : ModelBase
{
    /// <summary>Component name (e.g., "localhost:9100").</summary>
    [MemoryPackOrder( 0 )]
    public string Name { get; set; } = "";

    /// <summary>Status value: "Healthy", "Degraded", or "Unavailable".</summary>
    [MemoryPackOrder( 1 )]
    public string Status { get; set; } = "Unknown";

    /// <summary>Last health check time (UTC).</summary>
    [MemoryPackOrder( 2 )]
    public DateTime? LastCheckUtc { get; set; }

    /// <summary>Response time in milliseconds.</summary>
    [MemoryPackOrder( 3 )]
    public double? ResponseTimeMs { get; set; }

    /// <summary>Error message if query failed.</summary>
    [MemoryPackOrder( 4 )]
    public string? Error { get; set; }

    /// <summary>
    /// Only another ComponentStatus can match. The tolerance applies to ResponseTimeMs alone, and
    /// the strings and time must match exactly.
    /// </summary>
    public override bool Is( ModelBase? modelBase, double tolerance = TOLERANCE )
    {
        if( modelBase is not ComponentStatus to )
            return false;

        return Name.Is( to.Name )
            && Status.Is( to.Status )
            && LastCheckUtc.Is( to.LastCheckUtc )
            && ResponseTimeMs.Is( to.ResponseTimeMs, tolerance )
            && Error.Is( to.Error );
    }

    /// <summary>
    /// Strings are immutable, and the nullable time and duration are value types, so copying the
    /// fields gives an independent object.
    /// </summary>
    public override ModelBase Clone()
    {
        return new ComponentStatus
        {
            Name           = Name,
            Status         = Status,
            LastCheckUtc   = LastCheckUtc,
            ResponseTimeMs = ResponseTimeMs,
            Error          = Error
        };
    }
}
