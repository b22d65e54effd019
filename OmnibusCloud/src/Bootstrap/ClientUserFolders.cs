namespace ObneFen.Cloud.Client.Bootstrap;

/// <summary>
/// Creates the client's per-user folders if they are missing, so startup does not depend on them existing yet.
/// </summary>
internal static class ClientUserFolders
{
    /// <summary>Creates each special folder if it is missing, and leaves it untouched when it is not.</summary>
    public static void EnsureExist()
    {
        // Both roaming and local per-user folders are used later at startup, so each is created
        // independently; a failure in one does not skip the other.
        Ensure(Environment.SpecialFolder.ApplicationData);

        Ensure(Environment.SpecialFolder.LocalApplicationData);
    }

    #region      === METHODS ==============================================================================================

    private static void Ensure(Environment.SpecialFolder folder)
    {
        try
        {
            // The Create option makes the folder as a side effect; the returned path itself is not
            // needed.
            Environment.GetFolderPath(folder, Environment.SpecialFolderOption.Create);
        }
        catch
        {
            // Folder creation is best-effort; the rest of the startup must proceed regardless.
        }
    }

    #endregion
}
