/*
 * Keeps one secret per account as a generic password in the default macOS keychain, calling
 * Security.framework directly through P/Invoke under a fixed service name. Storing first removes
 * any existing item for the account, then adds the new bytes, while loading and deleting look the
 * item up by service and account. Each public method swallows exceptions, reporting failure as
 * false, null or nothing.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace ObneFen.Cloud.SecureStorage;

/// <summary>
/// Direct Security.framework access for the macOS data-protection secret.
/// </summary>
internal static class SecretProtectorKeychain
{
  private const string SERVICE = "com.omnibuscloud.auth";
  private const string SECURITY = "/System/Library/Frameworks/Security.framework/Security";
  private const string CORE_FOUNDATION = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";

  [DllImport(SECURITY, EntryPoint = "SecKeychainAddGenericPassword")]
  private static extern int SecKeychainAddGenericPassword(
    nint keychain,
    uint serviceNameLength,
    byte[] serviceName,
    uint accountNameLength,
    byte[] accountName,
    uint passwordLength,
    byte[] passwordData,
    out nint itemRef);

  [DllImport(SECURITY, EntryPoint = "SecKeychainFindGenericPassword")]
  private static extern int SecKeychainFindGenericPassword(
    nint keychainOrArray,
    uint serviceNameLength,
    byte[] serviceName,
    uint accountNameLength,
    byte[] accountName,
    out uint passwordLength,
    out nint passwordData,
    out nint itemRef);

  [DllImport(SECURITY, EntryPoint = "SecKeychainItemFreeContent")]
  private static extern int SecKeychainItemFreeContent(nint attrList, nint data);

  [DllImport(SECURITY, EntryPoint = "SecKeychainItemDelete")]
  private static extern int SecKeychainItemDelete(nint itemRef);

  [DllImport(CORE_FOUNDATION, EntryPoint = "CFRelease")]
  private static extern void CFRelease(nint cf);

  public static bool TryStore(string account, byte[] secret)
  {
    try
    {
      // Clears any existing item first, because adding a generic password that already exists for
      // the same service and account fails rather than replacing it.
      TryDelete(account);

      var service = Encoding.UTF8.GetBytes(SERVICE);
      var acct = Encoding.UTF8.GetBytes(account);
      // A zero keychain handle targets the default keychain, and status 0 means success.
      var status = SecKeychainAddGenericPassword(nint.Zero, (uint)service.Length, service, (uint)acct.Length, acct, (uint)secret.Length, secret, out var itemRef);
      if (itemRef != nint.Zero)
      {
        CFRelease(itemRef);
      }

      return status == 0;
    }
    catch
    {
      return false;
    }
  }

  public static byte[]? TryLoad(string account)
  {
    try
    {
      var service = Encoding.UTF8.GetBytes(SERVICE);
      var acct = Encoding.UTF8.GetBytes(account);
      var status = SecKeychainFindGenericPassword(nint.Zero, (uint)service.Length, service, (uint)acct.Length, acct, out var length, out var passwordData, out var itemRef);
      if (status != 0)
      {
        return null;
      }

      try
      {
        // A found but empty secret yields an empty array, so callers can tell it apart from null,
        // which means not found or failed.
        var result = new byte[(int)length];
        if (length > 0)
        {
          Marshal.Copy(passwordData, result, 0, (int)length);
        }

        return result;
      }
      finally
      {
        // The password buffer belongs to Security.framework and goes back through
        // SecKeychainItemFreeContent, inside finally so it is freed even if the copy throws.
        SecKeychainItemFreeContent(nint.Zero, passwordData);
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

  public static void TryDelete(string account)
  {
    try
    {
      var service = Encoding.UTF8.GetBytes(SERVICE);
      var acct = Encoding.UTF8.GetBytes(account);
      // Only the item reference is needed, though the returned password data must still be freed.
      var status = SecKeychainFindGenericPassword(nint.Zero, (uint)service.Length, service, (uint)acct.Length, acct, out _, out var passwordData, out var itemRef);
      if (status != 0)
      {
        return;
      }

      SecKeychainItemFreeContent(nint.Zero, passwordData);
      if (itemRef == nint.Zero)
      {
        return;
      }

      // The delete status is ignored, so a failed removal looks the same to callers as a missing
      // item.
      SecKeychainItemDelete(itemRef);
      CFRelease(itemRef);
    }
    catch
    {
      // Best-effort removal.
    }
  }
}
