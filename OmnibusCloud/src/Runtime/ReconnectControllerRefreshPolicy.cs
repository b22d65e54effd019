using ClientReconnection = ObneFen.Communication.Client.Reconnection;

namespace ObneFen.Cloud.Client.Runtime;

/// <summary>
/// Implements the "refresh static data right after each fresh login"
/// rule.
///
/// <para>
/// Tracks two state-machine observations: the controller **leaving**
/// <c>Connected</c> when the connection drops (<c>Reconnecting</c>,
/// <c>Failed</c> or <c>AwaitingRetry</c>), and its **returning** to
/// <c>Connected</c>. The first transition back to
/// <c>Connected</c> counts as a fresh login and triggers one refresh
/// cycle.
/// </para>
/// </summary>
internal sealed class ReconnectControllerRefreshPolicy
{
    /// <summary>
    /// Set by any state that means the connection dropped; cleared only by the first Connected that
    /// follows.
    /// </summary>
    private bool mConnectionWasLost;

    public ReconnectControllerRefreshPolicy() { }

    /// <summary>
    /// Returns <c>true</c> when this observation represents a true fresh
    /// login (the controller transitioned back to <c>Connected</c> from
    /// a state where the connection was lost). Calling repeatedly while
    /// <c>Connected</c> never double-fires.
    /// </summary>
    public bool ShouldRefreshOn(ClientReconnection.ReconnectionState state)
    {
        switch (state)
        {
            case ClientReconnection.ReconnectionState.Connected:
            {
                // Connected without a prior loss, such as the initial login or repeated
                // observations, does not refresh.
                if (!mConnectionWasLost)
                {
                    return false;
                }

                // Clearing before returning makes the refresh fire once per loss, even if
                // Connected is observed again.
                mConnectionWasLost = false;
                return true;
            }

            case ClientReconnection.ReconnectionState.Reconnecting:
            case ClientReconnection.ReconnectionState.Failed:
            case ClientReconnection.ReconnectionState.AwaitingRetry:
                mConnectionWasLost = true;
                return false;

            // Other states leave the flag untouched, so a pending loss survives them until
            // Connected arrives.
            default:
                return false;
        }
    }

    public bool ConnectionWasLost => mConnectionWasLost;
}
