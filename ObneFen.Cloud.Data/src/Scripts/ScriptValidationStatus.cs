/*
 * Validation states of a script; Draft is the zero value, so an unset status reads as Draft.
 */
namespace ObneFen.Cloud.Data.Scripts
{
    public enum ScriptValidationStatus
    {
        Draft,
        CompilationFailed,
        PendingValidation,
        Approved,
        Rejected,
        Withdrawn,
        Suspended
    }
}
