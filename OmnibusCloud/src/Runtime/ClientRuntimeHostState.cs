/*
 * States the Client runtime host can report, with Created as the default value.
 */
namespace ObneFen.Cloud.Client.Runtime;

public enum ClientRuntimeHostState
{
    Created,
    RestoringSession,
    AuthenticationRequired,
    InteractiveLoginInProgress,
    AuthenticatedReady,
    StartingRuntime,
    Active,
    Stopping,
    Stopped,
    Faulted
}
