using ObneFen.Cloud.SecureStorage;
using ObneFen.Common.Attributes;
using ObneFen.Common.Values;
using Serilog;

using System;
using System.Text.Json;

namespace ObneFen.Cloud.Auth.Sessions;

/// <summary>
/// A very small per-user session cache:
/// the long-lived refresh token + login metadata, kept
/// as an encrypted record that the next launch transparently picks up.
/// </summary>
/// <remarks>
/// <para>
/// Where a usable platform keystore exists, the record is encrypted by
/// <see cref="SecretStoreFile"/>'s OS-backed protector.
/// </para>
/// <para>
/// When the platform keystore does not return a saved session (for example a locked or
/// session-only keyring), the next session is kept in a session file readable by the
/// owner only (mode 600).
/// </para>
/// </remarks>
public sealed class SessionStore
{
	#region Constructor

	/// <summary>
	/// Creates a session store reading and writing <paramref name="sessionFilePath"/>.
	/// </summary>
	/// <param name="sessionFilePath">Absolute path of the session file.</param>
	/// <param name="logger">Logger for diagnostics.</param>
	public SessionStore(string sessionFilePath, ILogger logger)
	{
		m_store = new SecretStoreFile(sessionFilePath);
		m_logger = logger;
	}

	#endregion

	#region Methods

	/// <summary>
	/// Gets the stored session, or null when nothing usable is stored.
	/// </summary>
	public StoredSession? Load()
	{
		// A missing file is the normal first-launch case, so it returns null without logging a
		// warning.
		if (!m_store.Exists)
			return null;

		// Every load failure, whether I/O, decryption or malformed JSON, becomes "not signed in".
		// A broken record then costs a re-login rather than a crash at startup.
		try
		{
			string stored = m_store.Load();

			// An empty result means the stored record could not be read back, not that the file is
			// absent. Both cases below force a re-login instead of throwing.
			if (string.IsNullOrEmpty(stored))
			{
				// KeystoreLostAtUtc tells a keystore that no longer returns the session apart from
				// a plain decryption failure, so the log can say where the next session will go.
				if (m_store.KeystoreLostAtUtc is { } lostAt)
					m_logger.Warning("The platform keystore did not return the saved session (locked or session-only keyring; first seen {LostAtUtc:O}); " +
						"requiring re-login, the next session will be kept in the user-only session file instead", lostAt);
				else
					m_logger.Warning("Persisted client session could not be decrypted; requiring re-login");

				return null;
			}

			// The source-generated context keeps deserialization free of reflection. The result
			// can still be null if the stored JSON is the literal null.
			return JsonSerializer.Deserialize(stored, SessionJsonContext.Default.StoredSession);
		}
		catch (Exception exception)
		{
			m_logger.Warning(exception, "Failed to load the persisted client session; requiring re-login");
			return null;
		}
	}

	/// <summary>
	/// Encrypts and persists <paramref name="session"/>.
	/// </summary>
	public void Save(StoredSession session)
	{
		// Save reports which backend encrypted the record. That name is only logged, and
		// exceptions from Save reach the caller.
		string backend = m_store.Save(JsonSerializer.Serialize(session, SessionJsonContext.Default.StoredSession));

		// The same keystore-lost flag checked on load decides which message applies. When it is
		// set, the record went to the owner-only file.
		if (m_store.KeystoreLostAtUtc is { } lostAt)
			m_logger.Information("Client session persisted to the session store (encrypted at rest: {Backend}; the platform " +
				"keystore lost a session on {LostAtUtc:O}, so the file is used, mode 600)", backend, lostAt);
		else
			m_logger.Information("Client session persisted to the session store (encrypted at rest: {Backend})", backend);
	}

	/// <summary>
	/// Clears the persisted session if stored.
	/// </summary>
	public void Clear()
	{
		// Clear is called whether or not a session exists, so the message is logged even when
		// nothing was stored.
		m_store.Clear();

		m_logger.Information("Client session store cleared");
	}

	#endregion

	#region Properties

	/// <summary>
	/// Gets the absolute path of the session file.
	/// </summary>
	public string SessionFilePath
	{ get => m_store.FilePath; }

	#endregion

	#region Fields

	private readonly SecretStoreFile m_store;
	private readonly ILogger         m_logger;

	#endregion
}

/// <summary>
/// The session persisted between launches:
/// an OpenID Connect refresh token,
/// the token endpoint it belongs to and the time of the last interactive login.
/// </summary>
/// <remarks>
/// Extends <see cref="ObneFen.Common.Abstract.ModelBase"/> —
/// exposing <c>Clone()</c> and a value
/// <c>Is(...)</c> alongside the inherited <c>ToString()</c> —
/// while callers read the <see cref="RefreshToken"/>
/// and <see cref="TokenEndpoint"/> members directly.
/// </remarks>
public sealed class StoredSession : ObneFen.Common.Abstract.ModelBase
{
	/// <summary>
	/// Gets or sets the OpenID Connect refresh token.
	/// </summary>
	public string RefreshToken { get; set; } = string.Empty;

	/// <summary>
	/// Gets or sets the token endpoint the refresh token belongs to (audit / sanity check).
	/// </summary>
	[ToString]
	public string TokenEndpoint { get; set; } = string.Empty;

	/// <summary>
	/// Gets or sets the UTC time of the last interactive login (ISO 8601, round-trip).
	/// </summary>
	[ToString]
	public string LastLoginUtc { get; set; } = string.Empty;

	/// <inheritdoc/>
	public override StoredSession Clone()
	{
		// Every member is a string, so copying the references yields a fully independent clone.
		return new()
		{
			RefreshToken  = RefreshToken,
			TokenEndpoint = TokenEndpoint,
			LastLoginUtc  = LastLoginUtc,
		};
	}

	/// <inheritdoc/>
	public override bool Is(ObneFen.Common.Abstract.ModelBase modelBase, double tolerance = TOLERANCE)
	{
		// Any other ModelBase subtype never equals a StoredSession, whatever its values.
		if (modelBase is not StoredSession other)
			return false;

		// The tolerance parameter goes unused because all three members are compared as strings.
		return
			RefreshToken.Is(other.RefreshToken) &&
			TokenEndpoint.Is(other.TokenEndpoint) &&
			LastLoginUtc.Is(other.LastLoginUtc);
	}
}

/// <summary>
/// Protects low-sensitivity secrets at rest:
/// OS keychain if available,
/// user-only permissions otherwise.
/// </summary>
/// <remarks>
/// A facade over <see cref="SecretProtector"/> in
/// <c>ObneFen.Cloud.SecureStorage</c>.
/// </remarks>
public static class TokenProtector
{	
	/// <summary>
	/// These are the backend names the protector can report for a stored value. Only plaintext
	/// means no OS keystore was involved.
	/// </summary>
	public const string BACKEND_DPAPI     = SecretProtector.BACKEND_DPAPI;
	public const string BACKEND_KEYCHAIN  = SecretProtector.BACKEND_KEYCHAIN;
	public const string BACKEND_LIBSECRET = SecretProtector.BACKEND_LIBSECRET;
	public const string BACKEND_PLAINTEXT = SecretProtector.BACKEND_PLAINTEXT;

	/// <summary>
	/// Gets whether <paramref name="stored"/> is a protected (non-plaintext) value.
	/// </summary>
	public static bool IsProtected(string stored)
	    => SecretProtector.IsProtected(stored);

	/// <summary>
	/// Gets the human-readable at-rest description of <paramref name="stored"/>.
	/// </summary>
	public static string DescribeStored(string stored)
		=> SecretProtector.DescribeStored(stored);

	/// <summary>
	/// Protects a token for local storage:
	/// OS keychain when available, user-only permissions otherwise.
	/// </summary>
	/// <param name="token">Token to protect.</param>
	/// <param name="scope">Logical scope.</param>
	public static string Protect(string token, string scope)
		=> SecretProtector.Protect(token, scope);

	/// <summary>
	/// Restores a previously protected token.
	/// </summary>
	public static string Unprotect(string stored, string scope)
		=> SecretProtector.Unprotect(stored, scope);

	/// <summary>
	/// Restores a previously protected token.
	/// </summary>
	public static string Unprotect(string stored)
		=> SecretProtector.Unprotect(stored);

	/// <summary>
	/// Removes a stored token.
	/// </summary>
	public static void Clear(string scope)
		=> SecretProtector.Clear(scope);
}
