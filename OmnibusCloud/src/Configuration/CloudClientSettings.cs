/*
 * Holds the cloud client's typed configuration values as auto-properties on a SettingsContainer
 * built over an ISettingsManager. Each property carries a Setting attribute that pairs a section
 * name with a scope. Most use SpecificUser scope, but the four brand properties,
 * ShowAuthAdvancedOptions and UpdateFeedUrl use System scope. No property has an initializer, so
 * until something assigns it, each holds null, false or zero.
 */
using ObneFen.Cloud.Auth;
using ObneFen.Common.Settings.Aspects;
using ObneFen.Common.Settings.Configuration;
using ObneFen.Common.Settings.Interfaces;

namespace ObneFen.Cloud.Client.Configuration;


/// <summary>
/// Settings container for the cloud client application.
/// Provides typed configuration properties backed by the settings persistence layer.
/// </summary>
public class CloudClientSettings : SettingsContainer
{
	//////////////////////////////////////////////////////////////////////
	// /CONSTRUCT ////////////////////////////////////////////////////////
	//////////////////////////////////////////////////////////////////////

	public CloudClientSettings(ISettingsManager manager)
		: base(manager)
	{
	}


	//////////////////////////////////////////////////////////////////////
	// /PROPERTIES ///////////////////////////////////////////////////////
	//////////////////////////////////////////////////////////////////////

	// Connection ---------------------------------------------------------

	[Setting("Connection", SettingsScope.SpecificUser)]
	public virtual string? ServerUrl { get; set; }

	/// <summary>
	/// Shares the Connection section with ServerUrl. Being nullable, it stays null when nothing has
	/// been stored.
	/// </summary>
	[Setting("Connection", SettingsScope.SpecificUser)]
	public virtual string? IdentityUrl { get; set; }

	/// <summary>
	/// Its attribute puts it in the General section, not in Connection, even though it sits under
	/// the Connection heading.
	/// </summary>
	[Setting("General", SettingsScope.SpecificUser)]
	public virtual string? ClientName { get; set; }

	[Setting("General", SettingsScope.SpecificUser)]
	public virtual bool StartWithUserSession { get; set; }

	// Authentication -----------------------------------------------------

	[Setting("Authentication", SettingsScope.SpecificUser)]
	public virtual SessionPolicy SessionPolicy { get; set; }

	/// <summary>
	/// Nullable like the other strings, so callers must handle null before using it.
	/// </summary>
	[Setting("Authentication", SettingsScope.SpecificUser)]
	public virtual string? OidcClientId { get; set; }

	// Schedule -----------------------------------------------------------

	[Setting("Schedule", SettingsScope.SpecificUser)]
	public virtual string? ScheduleData { get; set; }

	// Advanced -----------------------------------------------------------

	[Setting("Advanced", SettingsScope.SpecificUser)]
	public virtual int HeartbeatIntervalSeconds { get; set; }

	/// <summary>
	/// This is an int with no initializer, so it reads zero until it is set.
	/// </summary>
	[Setting("Advanced", SettingsScope.SpecificUser)]
	public virtual int HealthReportIntervalSeconds { get; set; }

	/// <summary>
	/// This is a long rather than an int, so it can hold values above int's maximum.
	/// </summary>
	[Setting("Advanced", SettingsScope.SpecificUser)]
	public virtual long BlobChunkedTransferThresholdBytes { get; set; }

	[Setting("Advanced", SettingsScope.SpecificUser)]
	public virtual long BlobDownloadChunkBytes { get; set; }

	// Controllers --------------------------------------------------------

	[Setting("Controllers", SettingsScope.SpecificUser)]
	public virtual int ControllerCheckIntervalMinutes { get; set; }

	/// <summary>
	/// Both paths in the Controllers section are nullable strings, so an unset value comes back as
	/// null, not as an empty string.
	/// </summary>
	[Setting("Controllers", SettingsScope.SpecificUser)]
	public virtual string? ControllerStoragePath { get; set; }

	[Setting("Controllers", SettingsScope.SpecificUser)]
	public virtual string? ActivityTempDirectory { get; set; }

	// UI -----------------------------------------------------------------

	[Setting("UI", SettingsScope.System)]
	public virtual bool ShowAuthAdvancedOptions { get; set; }

	/// <summary>
	/// The brand strings share the UI section and System scope, so they are not stored per user.
	/// </summary>
	[Setting("UI", SettingsScope.System)]
	public virtual string? BrandName { get; set; }

	[Setting("UI", SettingsScope.System)]
	public virtual string? BrandTagline { get; set; }

	[Setting("UI", SettingsScope.System)]
	public virtual string? BrandSubtitle { get; set; }

	[Setting("UI", SettingsScope.System)]
	public virtual string? BrandLogoPath { get; set; }

	// Update -------------------------------------------------------------

	[Setting("Update", SettingsScope.SpecificUser)]
	public virtual bool AutoCheckForUpdates { get; set; }

	/// <summary>
	/// An int with a default of zero unless it is assigned.
	/// </summary>
	[Setting("Update", SettingsScope.SpecificUser)]
	public virtual int UpdateCheckIntervalHours { get; set; }

	[Setting("Update", SettingsScope.SpecificUser)]
	public virtual bool AutoUpdateOnConnectFailure { get; set; }

	/// <summary>
	/// Unlike the other properties in the Update section, this one uses System scope rather than
	/// SpecificUser.
	/// </summary>
	[Setting("Update", SettingsScope.System)]
	public virtual string? UpdateFeedUrl { get; set; }

	// Permissions --------------------------------------------------------

	[Setting("Permissions", SettingsScope.SpecificUser)]
	public virtual bool AllowLocalFilesystemAccess { get; set; }
}
