using System;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Rating;

/// <summary>
/// The benchmark rating of one client node.
/// </summary>
public class ClientReferenceRating :
    ModelBase
{
    #region Properties

    /// <summary>Identifier of the rated client node.</summary>
    public Guid ClientId { get; set; }

    /// <summary>CPU reference score; <c>null</c> when its model has no benchmark row.</summary>
    public double? CpuScore { get; set; }

    /// <summary>GPU reference score; <c>null</c> when no GPU matched a benchmark row.</summary>
    public double? GpuScore { get; set; }

    /// <summary>How strongly the CPU model matched its benchmark row.</summary>
    public MatchConfidence CpuConfidence { get; set; }

    /// <summary>Weakest match strength among the resolved GPU models.</summary>
    public MatchConfidence GpuConfidence { get; set; }

    /// <summary>Model name the rating was derived from, for display.</summary>
    public string CpuModelRated { get; set; }

    /// <summary>Model names the GPU rating was derived from.</summary>
    public string GpuModelsRated { get; set; }

    /// <summary>
    /// Whether every hardware component of the node was recognised.
    /// </summary>
    public bool IsComplete { get; set; }

    /// <summary>When the rating was computed (UTC).</summary>
    public DateTime ResolvedAtUtc { get; set; }

    #endregion

    #region Methods

    /// <inheritdoc />
    public override bool Is( ModelBase modelBase, double tolerance = TOLERANCE )
    {
        // Any other type, or a null argument, compares unequal.
        if (modelBase is not ClientReferenceRating other)
        {
            return false;
        }

        return ClientId.Is(other.ClientId)
            && CpuScore.Is(other.CpuScore, tolerance)
            && GpuScore.Is(other.GpuScore, tolerance)
            && CpuConfidence.Is(other.CpuConfidence)
            && GpuConfidence.Is(other.GpuConfidence)
            && CpuModelRated.Is(other.CpuModelRated)
            && GpuModelsRated.Is(other.GpuModelsRated)
            && IsComplete.Is(other.IsComplete)
            && ResolvedAtUtc.Is(other.ResolvedAtUtc);
    }

    /// <inheritdoc />
    public override ModelBase Clone() => new ClientReferenceRating
    {
        ClientId        = ClientId,
        CpuScore        = CpuScore,
        GpuScore        = GpuScore,
        CpuConfidence   = CpuConfidence,
        GpuConfidence   = GpuConfidence,
        CpuModelRated   = CpuModelRated,
        GpuModelsRated  = GpuModelsRated,
        IsComplete      = IsComplete,
        ResolvedAtUtc   = ResolvedAtUtc,
    };

    #endregion
}
