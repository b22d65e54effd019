namespace ObneFen.Cloud.Client.Bootstrap;

/// <summary>
/// What the supervisor hands its child.
/// </summary>
internal static class ClientLaunchSupervisor
{
    /// <summary>The supervisor's process id, under which the child writes its exit intent; the option the
    /// supervisor passes and <see cref="ClientSupervisorWatch"/> reads.</summary>
    public const string EXIT_INTENT_SUPERVISOR_PID_ARG = ClientSupervisorWatch.SUPERVISOR_PID_ARG;
}
