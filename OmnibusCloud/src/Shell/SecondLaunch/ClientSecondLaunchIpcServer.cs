/*
 * Listens on the second-launch named pipe for the lifetime of the object and passes each parsed
 * intent to the supplied handler. Listening starts in the constructor and runs until Dispose
 * cancels its token. Only one pipe instance exists at a time, so connections are served one after
 * another.
 */
using System.IO.Pipes;
using System.Text;

namespace ObneFen.Cloud.Client.Shell.SecondLaunch;

internal sealed class ClientSecondLaunchIpcServer : IDisposable
{
    private readonly Func<ClientSecondLaunchIntent, Task> handler;
    private readonly CancellationTokenSource cancellationTokenSource;
    private readonly Task listeningTask;

    public ClientSecondLaunchIpcServer(Func<ClientSecondLaunchIntent, Task> handler)
    {
        this.handler = handler;
        cancellationTokenSource = new CancellationTokenSource();
        // The loop starts immediately, so the handler must be ready before construction finishes.
        listeningTask = ListenAsync(cancellationTokenSource.Token);
    }

    public void Dispose()
    {
        // A second Dispose call returns early. The token source is disposed only on the first
        // call.
        if (cancellationTokenSource.IsCancellationRequested)
            return;

        cancellationTokenSource.Cancel();

        try
        {
            // Waits at most 500 ms for the loop to stop. Exceptions from the ended task, including
            // cancellation, are discarded.
            listeningTask.Wait(TimeSpan.FromMilliseconds(500));
        }
        catch (Exception)
        {
        }
        finally
        {
            cancellationTokenSource.Dispose();
        }
    }

    private async Task ListenAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            // A fresh server stream is created for each connection and disposed when the iteration
            // ends.
            using var server = new NamedPipeServerStream(
                ClientSecondLaunchIpcConstants.PIPE_NAME,
                PipeDirection.In,
                maxNumberOfServerInstances: 1,
                PipeTransmissionMode.Byte,
                PipeOptions.Asynchronous);

            // Cancellation throws here, which ends the loop and completes the task as canceled.
            await server.WaitForConnectionAsync(cancellationToken);

            using var reader = new StreamReader(server, Encoding.UTF8, detectEncodingFromByteOrderMarks: false, leaveOpen: true);

            // Only the first line is read. A client that closes without writing gives null, which
            // fails parsing and is skipped.
            var intentText = await reader.ReadLineAsync(cancellationToken);

            if (!Enum.TryParse(intentText, ignoreCase: true, out ClientSecondLaunchIntent intent))
                continue;

            if (intent == ClientSecondLaunchIntent.None)
                continue;

            // The handler is awaited before the next connection is accepted, so intents are
            // handled one at a time.
            await handler(intent);
        }
    }
}
