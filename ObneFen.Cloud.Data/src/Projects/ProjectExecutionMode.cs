namespace ObneFen.Cloud.Data.Projects;

/// <summary>Project/test execution mode without a Project foreign key.</summary>
public enum ProjectExecutionMode
{
    /// <summary>
    /// These numeric values may be stored or sent across the service boundary, so keep them fixed.
    /// </summary>
    Free = 0,
    /// <summary>
    /// Group selection applies only in this mode. Renumbering it would change how stored values are
    /// read.
    /// </summary>
    PredefinedGroups = 1
}
