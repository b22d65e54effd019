using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ObneFen.Cloud.SecureStorage
{
    /// <summary>
    /// A single protected-secret envelope persisted to one file: the secret is protected through
    /// <see cref="SecretProtector"/> (the OS credential store: DPAPI, macOS Keychain, or libsecret),
    /// wrapped in a small JSON envelope, and the file is permissioned owner-only on Unix. Reading
    /// degrades to null rather than throwing on a corrupt or unprotectable file.
    /// </summary>
    [ExcludeFromCodeCoverage(Justification = "Filesystem round-trip relies on OS-protected storage; behaviour is exercised per platform on its CI runner.")]
    public sealed class SecretStoreFile
    {
        private readonly string m_path;

        /// <summary>The suffix of the loss marker written beside the file.</summary>
        public const string KEYSTORE_LOSS_MARKER_SUFFIX = ".keystore-lost";

        /// <summary>Creates a store bound to one file path.</summary>
        /// <param name="path">The file to store the secret in.</param>
        public SecretStoreFile(string path)
        {
            // Whitespace-only paths are rejected because the path is both the file location and
            // the store scope key.
            if (string.IsNullOrWhiteSpace(path))
                throw new ArgumentException("A store path is required.", nameof(path));

            m_path = path;
        }

        /// <summary>The bound file path.</summary>
        public string FilePath => m_path;

        /// <summary>True when the file exists on disk.</summary>
        public bool Exists => File.Exists(m_path);

        /// <summary>Reads and unprotects the stored secret.</summary>
        /// <returns>The secret, or null when absent or unreadable.</returns>
        public string Load()
        {
            if (!File.Exists(m_path))
                return null;

            try
            {
                byte[] bytes = File.ReadAllBytes(m_path);
                SecretEnvelope envelope = JsonSerializer.Deserialize(bytes, SecretStoreJsonContext.Default.SecretEnvelope);

                // Missing or empty payload, including a JSON null document, reads as no secret.
                // Saving an empty secret therefore also loads as null.
                if (string.IsNullOrEmpty(envelope?.Payload))
                    return null;

                // The file path is the scope key. Moving or renaming the file orphans the Keychain
                // or libsecret item stored under the old path.
                string secret = SecretProtector.Unprotect(envelope.Payload, m_path);

                if (!string.IsNullOrEmpty(secret))
                    return secret;

                // The payload is unrecoverable on this host. When the record is one of THIS platform's own
                // keystore markers, the OS store holding the secret is gone: record that once rather than
                // silently treating it as a merely logged-out session. A foreign marker means this host
                // simply cannot read it, which is expected.
                if (IsThisPlatformKeystoreMarker(envelope.Payload))
                    RecordKeystoreLoss();

                return null;
            }
            catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
            {
                // Exceptions outside these three types propagate to the caller.
                return null;
            }
        }

        /// <summary>
        /// The backend that protected the stored secret, or null when there is none or the file cannot
        /// be read. This names the store, never the bytes.
        /// </summary>
        /// <returns>One of the <c>BACKEND_*</c> names, or null.</returns>
        public string DescribeBackend()
        {
            if (!File.Exists(m_path))
                return null;

            try
            {
                SecretEnvelope envelope = JsonSerializer.Deserialize(File.ReadAllBytes(m_path), SecretStoreJsonContext.Default.SecretEnvelope);

                // A null payload gives null, while an empty payload reports plaintext even though
                // Load returns null for it.
                return envelope?.Payload == null ? null : SecretProtector.DescribeStored(envelope.Payload);
            }
            catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
            {
                return null;
            }
        }

        /// <summary>Deletes the recorded keystore-loss marker.</summary>
        public void ForgetKeystoreLoss()
        {
            // Once the marker is gone, Save protects through the OS store again.
            if (File.Exists(KeystoreLossMarkerPath))
                File.Delete(KeystoreLossMarkerPath);
        }

        /// <summary>When this platform last lost the OS store holding the secret, or null.</summary>
        public DateTime? KeystoreLostAtUtc
        {
            get
            {
                try
                {
                    // An unparseable marker yields DateTime.MinValue rather than null, so a
                    // damaged marker still counts as a loss. RoundtripKind keeps the UTC kind
                    // written with the "O" format.
                    return File.Exists(KeystoreLossMarkerPath)
                        ? (DateTime.TryParse(File.ReadAllText(KeystoreLossMarkerPath).Trim(), null, System.Globalization.DateTimeStyles.RoundtripKind, out DateTime at) ? at : DateTime.MinValue)
                        : null;
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    return null;
                }
            }
        }

        /// <summary>Protects and writes a secret, owner-permissioned on Unix.</summary>
        /// <param name="secret">The secret to store.</param>
        /// <returns>The backend that protected it.</returns>
        public string Save(string secret)
        {
            // GetFullPath ensures a bare file name still has a directory, because GetDirectoryName
            // would return empty for it. WriteAllBytes does not create parent directories.
            DirectoryInfo directory = Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(m_path))!);

            // While the keystore is known lost, protecting again would overwrite the still-recoverable
            // record in the OS store, so the secret is stored in the clear instead; the loss marker
            // remains the authority.
            string payload = KeystoreLostAtUtc.HasValue ? secret : SecretProtector.Protect(secret, m_path);

            // Load does not read the Protected flag; recovery depends only on the payload's form.
            SecretEnvelope envelope = new SecretEnvelope
            {
                Protected = SecretProtector.IsProtected(payload),
                Payload = payload,
            };

            File.WriteAllBytes(m_path, JsonSerializer.SerializeToUtf8Bytes(envelope, SecretStoreJsonContext.Default.SecretEnvelope));

            // The containing directory is set to owner-only 0700 and the file to 0600. Modes are
            // applied after the write.
            if (!OperatingSystem.IsWindows())
            {
                directory.UnixFileMode = UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute;
                File.SetUnixFileMode(m_path, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            }

            // The backend is read from the payload, so a store fallback or a known loss reports
            // plaintext.
            return SecretProtector.DescribeStored(payload);
        }

        /// <summary>Removes the protected secret from its store and deletes the file.</summary>
        public void Clear()
        {
            // The store item is removed even when the file is already gone, since the account
            // comes from the path alone.
            SecretProtector.Clear(m_path);

            if (File.Exists(m_path))
                File.Delete(m_path);
        }

        /// <summary>
        /// True when the record carries the keystore marker of the OS store this platform uses.
        /// </summary>
        /// <param name="payload">The stored payload.</param>
        /// <returns>True for this platform's own marker.</returns>
        private static bool IsThisPlatformKeystoreMarker(string payload)
        {
            string backend = SecretProtector.DescribeStored(payload);
            return (backend == SecretProtector.BACKEND_LIBSECRET && OperatingSystem.IsLinux()) || (backend == SecretProtector.BACKEND_KEYCHAIN && OperatingSystem.IsMacOS());
        }

        private string KeystoreLossMarkerPath => m_path + KEYSTORE_LOSS_MARKER_SUFFIX;

        /// <summary>Records, once, that this platform lost the keystore.</summary>
        private void RecordKeystoreLoss()
        {
            try
            {
                // Only the first loss time is kept; later losses leave the marker untouched.
                if (File.Exists(KeystoreLossMarkerPath))
                    return;

                File.WriteAllText(KeystoreLossMarkerPath, DateTime.UtcNow.ToString("O"));

                if (!OperatingSystem.IsWindows())
                    File.SetUnixFileMode(KeystoreLossMarkerPath, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // An unwritable marker is a lost hint, not an error worth surfacing.
            }
        }
    }
}
