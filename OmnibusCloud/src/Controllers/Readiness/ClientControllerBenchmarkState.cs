/*
 * Stages a controller benchmark can report; NotApplicable is the default value.
 */
namespace ObneFen.Cloud.Client.Controllers.Readiness;

public enum ClientControllerBenchmarkState
{
    NotApplicable,
    Pending,
    WaitingForWindow,
    Running,
    Completed,
    Failed
}
