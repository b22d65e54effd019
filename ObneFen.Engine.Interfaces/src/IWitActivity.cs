using System;

namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Represent an activity triggered by an operator.
/// </summary>
public interface IWitActivity : IWitOperator, ICloneable
{
    /// <summary>
    /// Returns the operator type name used for this activity.
    /// </summary>
    string GetOperatorType();

    /// <summary>
    /// Gets the number of stages consumed by this activity during processing.
    /// </summary>
    int StagesCount { get; }

    /// <summary>
    /// Gets a value indicating whether this activity reports concrete progress values.
    /// </summary>
    bool CanReportProgress { get; }
}
