/*
 * Runs two recurring jobs over the cloud connection, a heartbeat and a health report, each on its
 * own ScheduledTask that skips ticks while the connection is down. Start stops any running pair
 * before building new ones, so calling it again restarts both. Errors a job lets escape are logged
 * by ScheduledTask, and the next tick tries again.
 */
namespace ObneFen.Cloud.Client.Runtime;

internal sealed class PeriodicReportingCoordinator(
    Communication.ConnectionService connection,
    Interfaces.IHealthReporter healthReporter,
    Configuration.CloudClientSettings settings,
    Serilog.ILogger logger,
    Func<Guid> clientIdAccessor)
{
    private readonly Communication.ConnectionService mConnection  = connection;
    private readonly Interfaces.IHealthReporter      mHealthReporter = healthReporter;
    private readonly Configuration.CloudClientSettings mSettings   = settings;
    private readonly Serilog.ILogger                  mLogger      = logger;
    private readonly Func<Guid>                       mClientIdAccessor = clientIdAccessor;

    private ScheduledTask? mHeartbeat;
    private ScheduledTask? mHealth;

    public void Start(CancellationToken token)
    {
        Stop();

        // Caps the first heartbeat delay at five seconds: a 60-second interval starts after 5 s, a
        // 3-second one after 3 s.
        var heartbeatInitialDelay = TimeSpan.FromSeconds(Math.Min(mSettings.HeartbeatIntervalSeconds, 5));

        mHeartbeat = new ScheduledTask(
            name:       "Heartbeat",
            action:     SendHeartbeatAsync,
            interval:   TimeSpan.FromSeconds(mSettings.HeartbeatIntervalSeconds),
            logger:     mLogger,
            canExecute: () => mConnection.IsConnected);

        mHeartbeat.Start(heartbeatInitialDelay, token);

        mHealth = new ScheduledTask(
            name:       "Health",
            action:     SendHealthAsync,
            interval:   TimeSpan.FromSeconds(mSettings.HealthReportIntervalSeconds),
            logger:     mLogger,
            canExecute: () => mConnection.IsConnected);

        // With no initial delay given, the first health report comes after one full health
        // interval.
        mHealth.Start(token);
    }

    public void Stop()
    {
        // Nulling both fields afterwards makes a second Stop call do nothing.
        mHeartbeat?.Stop();
        mHealth?.Stop();

        mHeartbeat = null;
        mHealth    = null;
    }

    private async Task SendHeartbeatAsync()
    {
        // Floors the value sent to the connection at 30 seconds: a setting of 10 sends 30, a
        // setting of 60 sends 60.
        var interval = TimeSpan.FromSeconds(
            Math.Max(mSettings.HeartbeatIntervalSeconds, 30));

        try
        {
            await mConnection.SendHeartbeatAsync(interval);
        }
        catch (Exception ex) when (ex is TimeoutException
                                    or IOException
                                    or System.Net.WebSockets.WebSocketException
                                    or ObjectDisposedException)
        {
            // Transient — heartbeat traffic isn't critical-path; the next
            // tick will retry. Logged at Debug to keep noise minimal.
            mLogger.Debug(ex, "Heartbeat skipped — connection transiently unavailable");
        }
    }

    /// <summary>
    /// Drops the token so the method matches the action signature ScheduledTask expects.
    /// </summary>
    private async Task SendHeartbeatAsync(CancellationToken cancellationToken)
    {
        await SendHeartbeatAsync();
    }

    private async Task SendHealthAsync(CancellationToken cancellationToken)
    {
        // The client id is read again on every tick.
        var snapshot = await mHealthReporter.CollectAsync(mClientIdAccessor());
        await mConnection.SendHealthAsync(snapshot);
    }
}
