/*
 * Lists the review states a controller can hold, from PendingValidation, the default, through
 * Suspended.
 */
namespace ObneFen.Cloud.Data.Controllers
{
    public enum ControllerValidationStatus
    {
        PendingValidation,
        Approved,
        Rejected,
        Withdrawn,
        Suspended
    }
}
