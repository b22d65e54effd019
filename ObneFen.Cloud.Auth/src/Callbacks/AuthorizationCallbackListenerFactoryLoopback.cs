using ObneFen.Cloud.Auth.Interfaces;

using Serilog;

namespace ObneFen.Cloud.Auth.Callbacks;

/// <summary>
/// Creates loopback HTTP listeners for authorization callbacks.
/// </summary>
public class AuthorizationCallbackListenerFactoryLoopback : IAuthorizationCallbackListenerFactory
{	
	#region Constructors
	
	/// <summary>
	/// Initializes a loopback listener factory.
	/// </summary>
	/// <param name="logger">Logger.</param>
	public AuthorizationCallbackListenerFactoryLoopback(ILogger logger)
	{ m_logger = logger; }
	
	#endregion
	
	#region Methods
	
	/// <summary>
	/// Creates a loopback listener for one authorization attempt.
	/// </summary>
	/// <returns>A loopback listener.</returns>
	public IAuthorizationCallbackListener Create()
	{ return new AuthorizationCallbackListenerLoopback(m_logger); }
	
	#endregion
	
	#region Fields
	
	/// <summary>
	/// Every listener from Create shares this logger. Each call returns a new listener, so one
	/// attempt's state never carries over into the next.
	/// </summary>
	private readonly ILogger m_logger;
	
	#endregion
}
