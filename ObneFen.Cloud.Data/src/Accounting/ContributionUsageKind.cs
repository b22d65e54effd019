namespace ObneFen.Cloud.Data.Accounting
{
    /// <summary>
    /// Identifies how a contributed artifact is exposed or executed through Node Server.
    /// </summary>
    public enum ContributionUsageKind
    {
        /// <summary>
        /// Script is 0 and the default, and inserting a member before Controller shifts its value.
        /// </summary>
        Script,
        Controller
    }
}
