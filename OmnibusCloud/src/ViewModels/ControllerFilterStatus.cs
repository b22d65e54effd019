namespace ObneFen.Cloud.Client.ViewModels;

/// <summary>
/// Filter values of the Controllers page. The values are the command parameters of the
/// window's filter buttons, so Waiting is the "Idle" button and Failed the "Error" button;
/// any other value (e.g. "Stopped") matches every status.
/// </summary>
public static class ControllerFilterStatus
{
    public const string All = "All";
    public const string Ready = "Ready";
    public const string Running = "Running";
    public const string Waiting = "Idle";
    public const string Failed = "Error";
}
