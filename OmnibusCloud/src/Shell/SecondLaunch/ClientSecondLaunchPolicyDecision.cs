/*
 * Result of the second-launch policy: whether this process is a duplicate, its intent, shell
 * action names, and a user message.
 */
namespace ObneFen.Cloud.Client.Shell.SecondLaunch;

internal sealed class ClientSecondLaunchPolicyDecision
{
    public bool IsDuplicateInstance { get; set; }
    public ClientSecondLaunchIntent Intent { get; set; }
    /// <summary>
    /// Empty by default, so a non-duplicate decision carries no actions.
    /// </summary>
    public string[] ShellActions { get; set; } = [];
    public string Message { get; set; } = string.Empty;
}
