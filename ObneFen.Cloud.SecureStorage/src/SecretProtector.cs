using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;

namespace ObneFen.Cloud.SecureStorage
{
    /// <summary>
    /// Protects an opaque secret at rest by delegating to the operating system credential store:
    /// Windows Data Protection (DPAPI, current user), the macOS Keychain (login keychain), or the
    /// Linux Secret Service, with <c>libsecret</c> reached directly (no process spawn).
    /// When the platform store is unreachable (a containerised Linux host with no keyring), the
    /// secret degrades to plaintext rather than failing. A value round-trips: protecting then
    /// unprotecting returns the original. The caller chooses the secret's scope—for example an
    /// account and a service.
    /// </summary>
    [ExcludeFromCodeCoverage(Justification = "Delegates to an operating system store; behaviour is exercised per platform on its CI runner.")]
    public static class SecretProtector
    {
        /// <summary>The backend a stored secret is protected by.</summary>
        public const string BACKEND_DPAPI = "dpapi";

        /// <summary>The backend a stored secret is protected by.</summary>
        public const string BACKEND_KEYCHAIN = "keychain";

        /// <summary>The backend a stored secret is protected by.</summary>
        public const string BACKEND_LIBSECRET = "libsecret";

        /// <summary>The backend a stored secret is protected by.</summary>
        public const string BACKEND_PLAINTEXT = "plaintext";

        /// <summary>A marker for a secret held in the macOS Keychain.</summary>
        private const string KEYCHAIN_MARKER = "keychain:v1";

        /// <summary>A marker for a secret held in the Linux Secret Service via libsecret.</summary>
        private const string LIBSECRET_MARKER = "libsecret:v1";

        /// <summary>The prefix a Windows DPAPI-protected value carries, with its base64 ciphertext.</summary>
        private const string DPAPI_PREFIX = "dpapi:";

        /// <summary>True when the value is protected (any OS store marker or the Windows prefix).</summary>
        /// <param name="stored">The stored value.</param>
        /// <returns>True when the value is protected at rest.</returns>
        public static bool IsProtected(string stored)
        {
            // Only the exact marker strings count as store-held; a value that merely contains a
            // marker, or has extra text after it, is treated as plaintext.
            return !string.IsNullOrEmpty(stored)
                && (stored.StartsWith(DPAPI_PREFIX, StringComparison.Ordinal)
                    || stored == KEYCHAIN_MARKER
                    || stored == LIBSECRET_MARKER);
        }

        /// <summary>
        /// The backend that protected a stored value, reconstructed from its own form rather than the
        /// host it is read on.
        /// </summary>
        /// <param name="stored">The stored value.</param>
        /// <returns>One of the <c>BACKEND_*</c> constants.</returns>
        public static string DescribeStored(string stored)
        {
            // The backend is read from the value's own form, so a DPAPI value read on Linux still
            // reports dpapi. Empty input reports plaintext, as does any unmarked text.
            if (string.IsNullOrEmpty(stored))
                return BACKEND_PLAINTEXT;

            if (stored.StartsWith(DPAPI_PREFIX, StringComparison.Ordinal))
                return BACKEND_DPAPI;

            if (stored == KEYCHAIN_MARKER)
                return BACKEND_KEYCHAIN;

            if (stored == LIBSECRET_MARKER)
                return BACKEND_LIBSECRET;

            return BACKEND_PLAINTEXT;
        }

        /// <summary>
        /// Protects a secret via the operating system credential store: DPAPI on Windows, the login
        /// Keychain on macOS, the Linux Secret Service via libsecret. Plaintext when the store is
        /// unreachable on that host. Round-trips with <see cref="Unprotect(string,string)"/>.
        /// </summary>
        /// <param name="token">The value to protect.</param>
        /// <param name="scope">A stable key for this secret within its host (the file path, scope, or session name).</param>
        /// <returns>The protected value (a marker string on macOS and Linux), or the input on store-unreachable hosts.</returns>
        public static string Protect(string token, string scope)
        {
            // An empty or null token stores nothing in any OS store, and it persists as empty.
            if (string.IsNullOrEmpty(token))
                return string.Empty;

            // Windows is tried first and has no plaintext fallback, so a DPAPI failure throws to
            // the caller.
            if (OperatingSystem.IsWindows())
                return DPAPI_PREFIX + Convert.ToBase64String(ProtectWindows(Encoding.UTF8.GetBytes(token)));

            // A failed Keychain store falls through to the plaintext return, because the Linux
            // check is false on macOS.
            if (OperatingSystem.IsMacOS() && SecretProtectorKeychain.TryStore(ScopeAccount(scope), Encoding.UTF8.GetBytes(token)))
                return KEYCHAIN_MARKER;

            // Only the marker is returned; the secret itself lives in the Secret Service under the
            // account derived from the scope.
            if (OperatingSystem.IsLinux() && SecretProtectorLibsecret.TryStore(ScopeAccount(scope), token))
                return LIBSECRET_MARKER;

            // Hosts without a reachable store return the token unchanged, so IsProtected reports
            // false for it.
            return token;
        }

        /// <summary>
        /// Recovers a secret protected by <see cref="Protect(string,string)"/>. The macOS and Linux
        /// markers require the same scope key; Windows DPAPI values ignore the scope. Empty on store
        /// failure, never the input.
        /// </summary>
        /// <param name="stored">The stored value.</param>
        /// <param name="scope">The scope key used to protect it (path, scope, or session name).</param>
        /// <returns>The recovered value, or <see cref="string.Empty"/> on failure.</returns>
        public static string Unprotect(string stored, string scope)
        {
            if (string.IsNullOrEmpty(stored))
                return string.Empty;

            // A Keychain marker read on any host but macOS cannot be resolved and yields empty.
            if (stored == KEYCHAIN_MARKER)
                return OperatingSystem.IsMacOS() && SecretProtectorKeychain.TryLoad(ScopeAccount(scope)) is { } secretBytes
                    ? Encoding.UTF8.GetString(secretBytes)
                    : string.Empty;

            if (stored == LIBSECRET_MARKER)
                return OperatingSystem.IsLinux()
                    ? SecretProtectorLibsecret.TryLoad(ScopeAccount(scope)) ?? string.Empty
                    : string.Empty;

            // Anything left is either a DPAPI value or plaintext, and neither needs the scope.
            return Unprotect(stored);
        }

        /// <summary>Recovers a secret that did not need a scope key (a Windows DPAPI value, or input returned as-is).</summary>
        /// <param name="stored">The stored value.</param>
        /// <returns>The recovered value, or <see cref="string.Empty"/> on failure.</returns>
        public static string Unprotect(string stored)
        {
            if (string.IsNullOrEmpty(stored))
                return string.Empty;

            // A store marker cannot be recovered without the scope it was stored under, which the
            // caller of this overload does not supply; treat it as unrecoverable rather than the marker.
            if (stored == KEYCHAIN_MARKER || stored == LIBSECRET_MARKER)
                return string.Empty;

            // Plaintext passes through unchanged, so a value saved without a store still
            // round-trips.
            if (!stored.StartsWith(DPAPI_PREFIX, StringComparison.Ordinal))
                return stored;

            // DPAPI ciphertext can only be opened on Windows; elsewhere the secret is
            // unrecoverable.
            if (!OperatingSystem.IsWindows())
                return string.Empty;

            // Bad base64 and a DPAPI refusal (for example another user's data) both end in the
            // empty result, never an exception.
            try
            {
                byte[] protectedBytes = Convert.FromBase64String(stored.Substring(DPAPI_PREFIX.Length));
                return Encoding.UTF8.GetString(UnprotectWindows(protectedBytes));
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>Removes a stored secret from the OS store for a scope.</summary>
        /// <param name="scope">The scope key (the file path, scope, or session name).</param>
        public static void Clear(string scope)
        {
            // Windows has nothing to remove because DPAPI ciphertext lives only in the caller's
            // file. Removing that file is the caller's job.
            if (OperatingSystem.IsMacOS())
            {
                SecretProtectorKeychain.TryDelete(ScopeAccount(scope));
                return;
            }

            if (OperatingSystem.IsLinux())
                SecretProtectorLibsecret.TryDelete(ScopeAccount(scope));
        }

        /// <summary>A deterministic keychain account derived from the scope key.</summary>
        /// <param name="scope">The scope key.</param>
        /// <returns>A stable account string.</returns>
        private static string ScopeAccount(string scope)
        {
            // The scope is lowercased first, so scopes that differ only in case share one store
            // item. A null scope throws here. SHA-256 gives 32 bytes, which is 64 hex characters.
            // Only the first 16 are kept (64 bits), and they are lowercased because ToHexString
            // emits uppercase. The account is the fixed prefix followed by those 16 characters.
            return "omnibuscloud:" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(scope.ToLowerInvariant()))).Substring(0, 16).ToLowerInvariant();
        }

        /// <summary>Protects bytes with DPAPI under the current user.</summary>
        /// <param name="data">The bytes to protect.</param>
        /// <returns>The protected bytes.</returns>
        [SupportedOSPlatform("windows")]
        private static byte[] ProtectWindows(byte[] data)
        {
            // With no extra entropy and CurrentUser scope, only the same Windows user account can
            // unprotect the bytes.
            return ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser);
        }

        /// <summary>Recovers a DPAPI-protected value under the current user.</summary>
        /// <param name="data">The protected bytes.</param>
        /// <returns>The recovered bytes.</returns>
        [SupportedOSPlatform("windows")]
        private static byte[] UnprotectWindows(byte[] data)
        {
            return ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser);
        }
    }

    /// <summary>
    /// Linux Secret Service access by direct P/Invoke into <c>libsecret</c>/<c>libglib</c>. Every
    /// method degrades to null/false when libsecret or the Secret Service is absent so
    /// <see cref="SecretProtector"/> can fall back to plaintext rather than fail.
    /// </summary>
    [ExcludeFromCodeCoverage(Justification = "Delegates to libsecret/libglib; behaviour is exercised on the Linux CI runner.")]
    internal static class SecretProtectorLibsecret
    {
        /// <summary>The shared schema name, distinct from other apps'.</summary>
        private const string SCHEMA_NAME = "com.omnibuscloud.auth";

        /// <summary>The single attribute that scopes each secret.</summary>
        private const string ATTRIBUTE_SCOPE = "scope";

        /// <summary>The default collection.</summary>
        private const string COLLECTION_DEFAULT = "default";

        /// <summary>The item label shown in keyring managers.</summary>
        private const string LABEL = "OmnibusCloud sign-in session";

        /// <summary>The <c>SECRET_SCHEMA_NONE</c> flags value.</summary>
        private const int SECRET_SCHEMA_NONE = 0;

        /// <summary>The <c>SECRET_SCHEMA_ATTRIBUTE_STRING</c> attribute type.</summary>
        private const int SECRET_SCHEMA_ATTRIBUTE_STRING = 0;

        /// <summary>
        /// Versioned sonames are named because the unversioned .so link usually ships only with
        /// development packages.
        /// </summary>
        private const string LIBSECRET = "libsecret-1.so.0";

        private const string LIBGLIB = "libglib-2.0.so.0";

        private static readonly object m_lock = new object();

        private static IntPtr m_schema = IntPtr.Zero;

        /// <summary>Stores a secret in the Secret Service under the scope attribute.</summary>
        /// <param name="account">The scope key.</param>
        /// <param name="secret">The secret to store.</param>
        /// <returns>True when the store succeeded.</returns>
        public static bool TryStore(string account, string secret)
        {
            try
            {
                // The trailing IntPtr.Zero ends the variadic attribute/value list that libsecret
                // expects; there is exactly one pair, the scope.
                bool storeResult = secret_password_store_sync(Schema(), COLLECTION_DEFAULT, LABEL, secret, IntPtr.Zero, out IntPtr storeError, ATTRIBUTE_SCOPE, account, IntPtr.Zero);
                // FreeError is evaluated first so the GError is always freed. With the operands
                // swapped, a false storeResult would short-circuit and leak it.
                return FreeError(storeError) && storeResult;
            }
            catch
            {
                // This also catches DllNotFoundException and EntryPointNotFoundException when
                // libsecret is not installed.
                return false;
            }
        }

        /// <summary>Recovers a secret from the Secret Service by its scope attribute.</summary>
        /// <param name="account">The scope key.</param>
        /// <returns>The recovered secret, or null when absent or unreachable.</returns>
        public static string TryLoad(string account)
        {
            try
            {
                // Without an error, a zero pointer means no item exists for this account.
                IntPtr value = secret_password_lookup_sync(Schema(), IntPtr.Zero, out IntPtr error, ATTRIBUTE_SCOPE, account, IntPtr.Zero);

                if (!FreeError(error) || value == IntPtr.Zero)
                    return null;

                try
                {
                    // The string is copied into managed memory before the finally releases the
                    // native buffer.
                    return Marshal.PtrToStringUTF8(value);
                }
                finally
                {
                    secret_password_free(value);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>Removes a secret from the Secret Service by its scope attribute.</summary>
        /// <param name="account">The scope key.</param>
        public static void TryDelete(string account)
        {
            try
            {
                // The clear result is ignored. A missing item and a removed item look the same to
                // callers.
                _ = secret_password_clear_sync(Schema(), IntPtr.Zero, out IntPtr error, ATTRIBUTE_SCOPE, account, IntPtr.Zero);
                _ = FreeError(error);
            }
            catch
            {
                // Absent or locked keyring: nothing stored.
            }
        }

        [DllImport(LIBSECRET, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern IntPtr secret_schema_new(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string name, int flags,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string attribute1, int type1,
            IntPtr terminator);

        [DllImport(LIBSECRET, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool secret_password_store_sync(
            IntPtr schema,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string collection,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string label,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string password,
            IntPtr cancellable, out IntPtr error,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string attribute1,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string value1,
            IntPtr terminator);

        [DllImport(LIBSECRET, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr secret_password_lookup_sync(
            IntPtr schema, IntPtr cancellable, out IntPtr error,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string attribute1,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string value1,
            IntPtr terminator);

        [DllImport(LIBSECRET, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool secret_password_clear_sync(
            IntPtr schema, IntPtr cancellable, out IntPtr error,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string attribute1,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string value1,
            IntPtr terminator);

        [DllImport(LIBSECRET, CallingConvention = CallingConvention.Cdecl)]
        private static extern void secret_password_free(IntPtr password);

        [DllImport(LIBGLIB, CallingConvention = CallingConvention.Cdecl)]
        private static extern void g_error_free(IntPtr error);

        /// <summary>
        /// The schema is created once per process under the lock and never freed. If creation
        /// throws, m_schema stays zero and the next call retries.
        /// </summary>
        private static IntPtr Schema()
        {
            lock (m_lock)
            {
                if (m_schema == IntPtr.Zero)
                    m_schema = secret_schema_new(SCHEMA_NAME, SECRET_SCHEMA_NONE, ATTRIBUTE_SCOPE, SECRET_SCHEMA_ATTRIBUTE_STRING, IntPtr.Zero);

                return m_schema;
            }
        }

        /// <summary>
        /// Returns true only when no GError was set. Any error is freed here so callers need not
        /// free it themselves.
        /// </summary>
        private static bool FreeError(IntPtr error)
        {
            if (error == IntPtr.Zero)
                return true;

            try
            {
                g_error_free(error);
            }
            catch
            {
                // Nothing to do late in the sequence.
            }

            return false;
        }
    }
}
