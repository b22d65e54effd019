/*
 * Copies a saved session from an older settings file into the session store, but only while no
 * session file exists yet. It parses the settings JSON, scans its array of name/value entries for
 * the refresh token, token endpoint and last login, unprotects the token, and saves the three as
 * one StoredSession when both token and endpoint are present. Every failure, including malformed
 * JSON, is logged as a warning and swallowed.
 */
using System.Text.Json;
using ObneFen.Cloud.Auth.Sessions;

namespace ObneFen.Cloud.Client.Bootstrap;

/// <summary>
/// Migration helpers for the client-side <see cref="SessionStore"/>.
/// </summary>
public static class SessionStoreExtensions
{
    /// <summary>
    /// Moves a session saved in the legacy settings file into the session store, unless a
    /// session file already exists. Never throws.
    /// </summary>
    public static void MigrateFromLegacySettings(
        this SessionStore sessionStore,
        string legacySettingsFilePath,
        Serilog.ILogger logger)
    {
        try
        {
            // An existing session file wins, so the legacy values are never read once one is
            // present.
            if (File.Exists(sessionStore.SessionFilePath))
            {
                return; // new session file already authoritative
            }

            if (!File.Exists(legacySettingsFilePath))
            {
                return;
            }

            string json = File.ReadAllText(legacySettingsFilePath);

            using JsonDocument document = JsonDocument.Parse(json);

            // A missing settings property, or one that is not an array, ends the migration
            // quietly; unparsable JSON throws and lands in the catch below.
            if (!document.RootElement.TryGetProperty(ClientPersistedValueNames.Settings, out JsonElement valuesElement)
                || valuesElement.ValueKind != JsonValueKind.Array)
            {
                return;
            }

            string refreshToken = string.Empty, tokenEndpoint = string.Empty, lastLoginUtc = string.Empty;

            foreach (JsonElement entry in valuesElement.EnumerateArray())
            {
                string? name = entry.TryGetProperty(nameof(PersistedValue.Name), out JsonElement n) ? n.GetString() : null;

                string value = entry.TryGetProperty(nameof(PersistedValue.Value), out JsonElement v)
                    ? v.GetString() ?? string.Empty
                    : string.Empty;

                // Unknown names are skipped, a repeated name keeps its last entry, and an entry
                // without a Value reads as empty.
                switch (name)
                {
                    case ClientPersistedValueNames.RefreshToken: refreshToken = TokenProtector.Unprotect(value); break;
                    case ClientPersistedValueNames.TokenEndpoint: tokenEndpoint = value; break;
                    case ClientPersistedValueNames.LastLogin: lastLoginUtc = value; break;
                }
            }

            // A token without an endpoint, or the reverse, cannot be used, so nothing is saved;
            // the last login alone may stay empty.
            if (string.IsNullOrWhiteSpace(refreshToken) || string.IsNullOrWhiteSpace(tokenEndpoint))
            {
                return;
            }

            sessionStore.Save(new StoredSession
            {
                RefreshToken = refreshToken,
                TokenEndpoint = tokenEndpoint,
                LastLoginUtc = lastLoginUtc
            });

            logger.Information("Migrated the client session from the legacy settings file");
        }
        catch (Exception e)
        {
            logger.Warning(e, "Legacy client session migration skipped");
        }
    }
}
