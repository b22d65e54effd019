/*
 * Outcome of runtime startup: started, or authentication is still required.
 */
namespace ObneFen.Cloud.Client.Runtime;

public enum ClientRuntimeStartupResult
{
    Started,
    AuthenticationRequired
}
