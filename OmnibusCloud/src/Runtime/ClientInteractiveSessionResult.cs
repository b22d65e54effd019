/*
 * Outcome of an interactive session start: started, or authentication not completed.
 */
namespace ObneFen.Cloud.Client.Runtime;

public enum ClientInteractiveSessionResult
{
    Started,
    AuthenticationNotCompleted
}
