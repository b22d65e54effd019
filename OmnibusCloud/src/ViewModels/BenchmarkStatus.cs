namespace ObneFen.Cloud.Client.ViewModels;

/// <summary>
/// Status of the per-category benchmark scores in the About tab.
/// </summary>
public enum BenchmarkStatus
{
    /// <summary>
    /// NotApplicable means no score applies to the category.
    /// </summary>
    NotApplicable,
    Pending,
    WaitingForWindow,
    Running,
    Failed,
    Completed
}
