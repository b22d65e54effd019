using ObneFen.Cloud.Auth.Interfaces;

using Serilog;

using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ObneFen.Cloud.Auth.Callbacks;

/// <summary>
/// Loopback HTTP listener for one authorization callback: listens on 127.0.0.1 on a free port,
/// returns the code and state the browser brings back and answers it with a plain page.
/// </summary>
public sealed class AuthorizationCallbackListenerLoopback : IAuthorizationCallbackListener
{
	#region Constructors

	/// <summary>
	/// Initializes a loopback listener.
	/// </summary>
	/// <param name="logger">Logger.</param>
	public AuthorizationCallbackListenerLoopback(ILogger logger)
	{ m_logger = logger; }

	#endregion

	#region Methods

	/// <inheritdoc/>
	public string Start()
	{
		// The free port is found by binding port 0 and releasing it, so another process can take
		// it in between; a few attempts cover that race.
		for (int attempt = 1; ; attempt++)
		{
			string prefix = $"http://127.0.0.1:{FindFreePort()}/";
			HttpListener listener = new();
			listener.Prefixes.Add(prefix);

			try
			{
				listener.Start();
				m_listener = listener;
				m_logger.Debug("Authorization callback listener started on {Prefix}", prefix);
				return prefix;
			}
			catch (HttpListenerException) when (attempt < MAX_START_ATTEMPTS)
			{
				listener.Close();
			}
		}
	}

	/// <inheritdoc/>
	public async Task<AuthorizationCallback> WaitForCallbackAsync(CancellationToken cancellationToken)
	{
		HttpListener listener = m_listener ?? throw new InvalidOperationException("The listener was not started.");

		// Stopping the listener is the only way to end a pending GetContextAsync.
		using CancellationTokenRegistration registration = cancellationToken.Register(listener.Stop);

		while (true)
		{
			HttpListenerContext context;

			try
			{
				context = await listener.GetContextAsync().ConfigureAwait(false);
			}
			catch (Exception) when (cancellationToken.IsCancellationRequested)
			{
				throw new OperationCanceledException(cancellationToken);
			}

			System.Collections.Specialized.NameValueCollection query = context.Request.QueryString;

			// Requests without a code or an error (a favicon, a probe) are not the callback; the
			// wait goes on.
			if (query["code"] is null && query["error"] is null)
			{
				Answer(context, HttpStatusCode.NotFound, "Not found.");
				continue;
			}

			AuthorizationCallback callback = new(query["code"], query["state"], query["error"]);

			Answer(context, HttpStatusCode.OK, callback.Error is null
				? "Sign-in complete. You can close this window and return to the application."
				: "Sign-in was not completed. You can close this window and return to the application.");

			m_logger.Debug("Authorization callback received (error: {Error})", callback.Error);
			return callback;
		}
	}

	/// <inheritdoc/>
	public void Dispose()
	{ m_listener?.Close(); }

	private static void Answer(HttpListenerContext context, HttpStatusCode status, string text)
	{
		byte[] body = Encoding.UTF8.GetBytes(text);

		try
		{
			context.Response.StatusCode = (int)status;
			context.Response.ContentType = "text/plain; charset=utf-8";
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body);
			context.Response.Close();
		}
		catch (Exception)
		{
			// A browser that went away before the answer does not change the callback's result.
		}
	}

	private static int FindFreePort()
	{
		TcpListener probe = new(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	#endregion

	#region Fields

	private const int MAX_START_ATTEMPTS = 5;

	private readonly ILogger m_logger;
	private HttpListener?    m_listener;

	#endregion
}
