namespace ObneFen.Cloud.Data.Controllers
{
    /// <summary>
    /// Describes what startup repair changed for a Controller.
    /// Suspension remains valid when validated source/blob material cannot make the Controller distributable.
    /// </summary>
    public enum ControllerStartupRepairDisposition
    {
        /// <summary>
        /// None is 0, so an unset disposition reads as None.
        /// </summary>
        None,
        Repaired,
        Suspended
    }
}
