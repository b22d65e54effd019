/*
 * Register is 0 and Reconnect is 1, so a default value means Register.
 */
namespace ObneFen.Cloud.Client.Runtime;

public enum ClientRuntimeStartMode
{
    Register = 0,
    Reconnect = 1
}
