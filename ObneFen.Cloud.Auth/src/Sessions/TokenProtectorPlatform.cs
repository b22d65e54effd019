/*
 * Stores, loads and deletes one secret per account name in the platform credential store: the
 * macOS keychain through Security and CoreFoundation calls, and the Linux secret service through
 * libsecret and GLib. Each class keys entries by a fixed service or schema name plus the account
 * string, so store, load and delete for one account reach the same entry. The keychain side works
 * on raw bytes and the libsecret side on UTF-8 strings. All libsecret calls share one lazily
 * created schema handle, and any GLib error they return is freed and counted as failure.
 */
using System.Runtime.InteropServices;

namespace ObneFen.Cloud.Auth.Sessions;

// P/Invoke for keychain/libsecret. Every entry point returns null/false on any exception or
// missing lib.
#pragma warning disable CA1416
internal static class TokenProtectorKeychain
{
    /// <summary>
    /// Passed as UTF-8 bytes with an explicit length to every keychain call; with the account bytes
    /// it identifies the entry.
    /// </summary>
    private const string SERVICE = "com.omnibuscloud.auth";
    private const string SECURITY = "/System/Library/Frameworks/Security.framework/Security";
    private const string CORE_FOUNDATION = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";

    [DllImport(SECURITY, EntryPoint = "SecKeychainAddGenericPassword")]
    private static extern int SecKeychainAddGenericPassword(nint keychain, uint serviceNameLength, byte[] serviceName, uint accountNameLength, byte[] accountName, uint passwordLength, byte[] passwordData, out nint itemRef);

    [DllImport(SECURITY, EntryPoint = "SecKeychainFindGenericPassword")]
    private static extern int SecKeychainFindGenericPassword(nint keychainOrArray, uint serviceNameLength, byte[] serviceName, uint accountNameLength, byte[] accountName, out uint passwordLength, out nint passwordData, out nint itemRef);

    [DllImport(SECURITY, EntryPoint = "SecKeychainItemFreeContent")]
    private static extern int SecKeychainItemFreeContent(nint attrList, nint data);

    [DllImport(SECURITY, EntryPoint = "SecKeychainItemDelete")]
    private static extern int SecKeychainItemDelete(nint itemRef);

    [DllImport(CORE_FOUNDATION, EntryPoint = "CFRelease")]
    private static extern void CFRelease(nint cf);

    /// <summary>
    /// Returns true only when the add call reports status 0.
    /// </summary>
    public static bool TryStore(string account, byte[] secret)
    {
        try
        {
            // Drop any existing item first — SecKeychainAddGenericPassword returns errSecDuplicateItem otherwise.
            TryDelete(account);
            // Lengths passed below are UTF-8 byte counts, not character counts: an account "né"
            // gives 3 bytes, not 2.
            byte[] service = System.Text.Encoding.UTF8.GetBytes(SERVICE);
            byte[] acct = System.Text.Encoding.UTF8.GetBytes(account);

            int rc = SecKeychainAddGenericPassword(nint.Zero, (uint)service.Length, service, (uint)acct.Length, acct, (uint)secret.Length, secret, out nint itemRef);

            // The add call hands back an item reference; releasing it drops only that handle, and
            // the stored item stays in the keychain.
            if (itemRef != nint.Zero)
            {
                CFRelease(itemRef);
            }

            return rc == 0;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Returns a managed copy of the stored bytes, or null when the find status is nonzero. A
    /// stored zero-length secret yields an empty array, not null, so callers can tell empty from
    /// missing.
    /// </summary>
    public static byte[]? TryLoad(string account)
    {
        try
        {
            byte[] service = System.Text.Encoding.UTF8.GetBytes(SERVICE);
            byte[] acct = System.Text.Encoding.UTF8.GetBytes(account);

            int rc = SecKeychainFindGenericPassword(nint.Zero, (uint)service.Length, service, (uint)acct.Length, acct, out uint length, out nint data, out nint itemRef);

            if (rc != 0)
            {
                return null;
            }

            try
            {
                byte[] result = new byte[length];

                // With length 0 the copy is skipped and the empty array is returned as is.
                if (length > 0)
                {
                    Marshal.Copy(data, result, 0, (int)length);
                }

                return result;
            }
            finally
            {
                // Runs after the copy, even if it throws, so the keychain-owned buffer and item
                // reference are always released; the returned array is managed and stays valid.
                SecKeychainItemFreeContent(nint.Zero, data);

                if (itemRef != nint.Zero)
                {
                    CFRelease(itemRef);
                }
            }
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Looks the item up only to get its reference, then deletes through that reference; a missing
    /// item returns silently.
    /// </summary>
    public static void TryDelete(string account)
    {
        try
        {
            byte[] service = System.Text.Encoding.UTF8.GetBytes(SERVICE);
            byte[] acct = System.Text.Encoding.UTF8.GetBytes(account);

            if (SecKeychainFindGenericPassword(nint.Zero, (uint)service.Length, service, (uint)acct.Length, acct, out _, out nint data, out nint itemRef) != 0)
            {
                return;
            }

            // The find call also returns the secret data, which is unused here but still has to be
            // freed.
            SecKeychainItemFreeContent(nint.Zero, data);

            if (itemRef == nint.Zero)
            {
                return;
            }

            // Deleting removes the item from the keychain; the CFRelease that follows only drops
            // the in-memory reference.
            SecKeychainItemDelete(itemRef);
            CFRelease(itemRef);
        }
        catch
        {
            // ignore
        }
    }
}

/// <summary>
/// Each entry is matched by a single attribute, scope, set to the account string.
/// </summary>
internal static class TokenProtectorLibsecret
{
    private const string SCHEMA_NAME = "com.omnibuscloud.auth";
    private const string ATTRIBUTE_SCOPE = "scope";
    private const string COLLECTION_DEFAULT = "default";
    private const string LABEL = "OmnibusCloud sign-in session";
    private const int SECRET_SCHEMA_NONE = 0;
    private const int SECRET_SCHEMA_ATTRIBUTE_STRING = 0;

    private const string LIBSECRET = "libsecret-1.so.0";
    private const string LIBGLIB = "libglib-2.0.so.0";

    [DllImport(LIBSECRET, EntryPoint = "secret_schema_new", CharSet = CharSet.Ansi)]
    private static extern nint secret_schema_new([MarshalAs(UnmanagedType.LPUTF8Str)] string name, int flags, [MarshalAs(UnmanagedType.LPUTF8Str)] string attribute1, int type1, nint terminator);

    [DllImport(LIBSECRET, EntryPoint = "secret_password_store_sync")]
    [return: MarshalAs(UnmanagedType.I1)]
    private static extern bool secret_password_store_sync(nint schema, [MarshalAs(UnmanagedType.LPUTF8Str)] string? collection, [MarshalAs(UnmanagedType.LPUTF8Str)] string label, [MarshalAs(UnmanagedType.LPUTF8Str)] string password, nint cancellable, out nint error, [MarshalAs(UnmanagedType.LPUTF8Str)] string attribute1, [MarshalAs(UnmanagedType.LPUTF8Str)] string value1, nint terminator);

    [DllImport(LIBSECRET, EntryPoint = "secret_password_lookup_sync")]
    private static extern nint secret_password_lookup_sync(nint schema, nint cancellable, out nint error, [MarshalAs(UnmanagedType.LPUTF8Str)] string attribute1, [MarshalAs(UnmanagedType.LPUTF8Str)] string value1, nint terminator);

    [DllImport(LIBSECRET, EntryPoint = "secret_password_clear_sync")]
    [return: MarshalAs(UnmanagedType.I1)]
    private static extern bool secret_password_clear_sync(nint schema, nint cancellable, out nint error, [MarshalAs(UnmanagedType.LPUTF8Str)] string attribute1, [MarshalAs(UnmanagedType.LPUTF8Str)] string value1, nint terminator);

    [DllImport(LIBSECRET, EntryPoint = "secret_password_free")]
    private static extern void secret_password_free(nint password);

    [DllImport(LIBGLIB, EntryPoint = "g_error_free")]
    private static extern void g_error_free(nint error);

    /// <summary>
    /// FreeError is evaluated before ok, so a returned error is always freed; the result is true
    /// only when the call succeeded and set no error.
    /// </summary>
    public static bool TryStore(string account, string secret)
    {
        try
        {
            // The trailing zero ends the attribute name and value list that libsecret reads as
            // variadic arguments.
            bool ok = secret_password_store_sync(Schema(), COLLECTION_DEFAULT, LABEL, secret, nint.Zero, out nint error, ATTRIBUTE_SCOPE, account, nint.Zero);
            return FreeError(error) && ok;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Returns null when an error is set or when no item matches, which the lookup reports as a
    /// zero pointer with no error.
    /// </summary>
    public static string? TryLoad(string account)
    {
        try
        {
            nint password = secret_password_lookup_sync(Schema(), nint.Zero, out nint error, ATTRIBUTE_SCOPE, account, nint.Zero);

            if (!FreeError(error) || password == nint.Zero)
            {
                return null;
            }

            try
            {
                // Copies into a managed string before the finally block frees the native buffer.
                return Marshal.PtrToStringUTF8(password);
            }
            finally
            {
                secret_password_free(password);
            }
        }
        catch
        {
            return null;
        }
    }

    public static void TryDelete(string account)
    {
        try
        {
            // The clear result is ignored; only its error object is released.
            secret_password_clear_sync(Schema(), nint.Zero, out nint error, ATTRIBUTE_SCOPE, account, nint.Zero);
            FreeError(error);
        }
        catch
        {
            // ignore
        }
    }

    private static readonly object m_lock = new();
    /// <summary>
    /// Created on first use and then reused for the rest of the process, never freed.
    /// </summary>
    private static nint m_schema = nint.Zero;

    private static nint Schema()
    {
        // The lock keeps concurrent first calls from each creating a schema.
        lock (m_lock)
        {
            if (m_schema == nint.Zero)
            {
                m_schema = secret_schema_new(SCHEMA_NAME, SECRET_SCHEMA_NONE, ATTRIBUTE_SCOPE, SECRET_SCHEMA_ATTRIBUTE_STRING, nint.Zero);
            }

            return m_schema;
        }
    }

    /// <summary>
    /// Returns true when no error was set; otherwise frees the GLib error and returns false. The
    /// catch keeps a failed free from escaping to callers.
    /// </summary>
    private static bool FreeError(nint error)
    {
        if (error == nint.Zero)
        {
            return true;
        }

        try { g_error_free(error); } catch { }

        return false;
    }
}
#pragma warning restore CA1416
