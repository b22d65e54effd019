namespace ObneFen.Cloud.Data.Controllers
{
    /// <summary>
    /// Identifies startup repair actions applied before an Engine process can dispatch a Controller.
    /// Repairs implement idempotent self-healing for persisted Controller/blob metadata without deriving identity from storage blob keys.
    /// </summary>
    public enum ControllerStartupRepairIssue
    {
        /// <summary>Pre-blob database metadata was migrated to the normalized persisted blob-reference contract.</summary>
        NormalizedBlobSemantics,

        /// <summary>A required portable archive variant blob was missing.</summary>
        MissingArchiveVariantBlob,

        /// <summary>A required portable archive variant blob was invalid.</summary>
        InvalidArchiveVariant,

        /// <summary>The primary executable archive blob was missing.</summary>
        MissingPrimaryArchiveBlob,

        /// <summary>The primary executable archive blob was invalid.</summary>
        InvalidPrimaryArchive,

        /// <summary>The primary executable archive blob was rebuilt from a valid archive variant.</summary>
        PrimaryArchiveRepairedFromVariant,

        /// <summary>An optional README blob reference became stale.</summary>
        MissingReadmeBlob,

        /// <summary>An optional license blob reference became stale.</summary>
        MissingLicenseBlob,

        /// <summary>An optional icon blob reference became stale.</summary>
        MissingIconBlob,

        /// <summary>An optional source archive blob reference became stale.</summary>
        MissingSourceBlob,

        /// <summary>A suspended Controller had no valid executable archive or valid portable archive variant.</summary>
        SuspendedMissingValidArchive
    }
}
