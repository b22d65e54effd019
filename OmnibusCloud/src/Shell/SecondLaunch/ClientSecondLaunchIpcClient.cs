/*
 * Sends an intent from a second launch to the running instance over a local named pipe, as one
 * UTF-8 line containing the enum name.
 */
using System.IO.Pipes;
using System.Text;

namespace ObneFen.Cloud.Client.Shell.SecondLaunch;

internal static class ClientSecondLaunchIpcClient
{
    public static async Task<bool> TrySendAsync(
        ClientSecondLaunchIntent intent,
        CancellationToken cancellationToken)
    {
        // None is never sent, and false tells the caller nothing was delivered.
        if (intent == ClientSecondLaunchIntent.None)
            return false;

        try
        {
            using var client = new NamedPipeClientStream(
                ".",
                ClientSecondLaunchIpcConstants.PIPE_NAME,
                PipeDirection.Out,
                PipeOptions.Asynchronous);

            using var timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // The connect wait ends on either the caller's token or the timeout constant. Both
            // raise OperationCanceledException, which is reported as false.
            timeoutSource.CancelAfter(ClientSecondLaunchIpcConstants.CONNECT_TIMEOUT_MS);

            await client.ConnectAsync(timeoutSource.Token);

            // leaveOpen keeps the writer from closing the pipe. The pipe is still disposed by its
            // own using at the end of the method.
            using var writer = new StreamWriter(client, Encoding.UTF8, leaveOpen: true);

            await writer.WriteLineAsync(intent.ToString());
            await writer.FlushAsync();

            return true;
        }
        catch (OperationCanceledException)
        {
            return false;
        }
        catch (IOException)
        {
            return false;
        }
    }
}
